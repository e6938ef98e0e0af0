using CodeBoxControl;
using CodeBoxControl.Decorations;

namespace SolmeNex.Controls
{
    /// <summary>
    /// Code box for a workflow expression; in EJM mode the text is coloured as an EJM expression.
    /// </summary>
    public class EJMExprControl : CodeBox
    {
        bool _ejmMode;

        public bool EjmMode
        {
            get { return _ejmMode; }
            set
            {
                _ejmMode = value;
                DecorationScheme = value ? DecorationSchemes.EagleMC : null;
            }
        }
    }
}
