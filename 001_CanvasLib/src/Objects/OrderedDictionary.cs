using System.Linq;

namespace CanvasLib
{
    /// <summary>
    /// Ordered dictionary with typed values by position; saved column settings come in this form.
    /// </summary>
    public class OrderedDictionary<TKey, TValue> : System.Collections.Specialized.OrderedDictionary
    {
        public new TValue this[int index]
        {
            get { return (TValue)base[index]; }
            set { base[index] = value; }
        }

        public TKey KeyOfIndex(int index)
        {
            return (TKey)Keys.Cast<object>().ElementAt(index);
        }
    }
}
