// Stand-in for the outside Aga.Controls tree list library: the model a TreeList shows.
using System.Collections;

namespace Aga.Controls.Tree
{
    public interface ITreeModel
    {
        /// <summary>The children of a node's item; a null parent asks for the top-level items.</summary>
        IEnumerable GetChildren(object parent);

        bool HasChildren(object parent);
    }
}
