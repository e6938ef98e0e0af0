/*
 * Two read-only item types for autocomplete lists, with values set only by their constructors. The
 * first pairs a name with an optional tag. The second is a batch record whose ToString shows the
 * batch and whose tooltip adds the date and counts. It also carries a header brush.
 */
using System.Windows.Media;

namespace SolmeNex.Controls
{
    public sealed class IWSAutocompleatBoxItem
    {
        public string Name { get; private set; }

        public string Tag { get; private set; }

        public override string ToString()
        {
            return Name;
        }

        public IWSAutocompleatBoxItem(string name, string tag = null)
        {
            this.Name = name;
            this.Tag = tag;
        }
    }

    public sealed class IWSAutocompleatGridBoxItem
    {
        public string Batch { get; private set; }
        public string Date { get; private set; }
        public string Successed { get; private set; }
        public string Failed { get; private set; }

        public string Tooltip
        {
            get
            {
                // Null parts concatenate as empty text, e.g. batch "B1", date "d", counts "5" and
                // "2" give "B1 : d (5/2)".
                return Batch + " : " + Date + " (" + Successed + "/" + Failed + ")";
            }
        }

        public override string ToString()
        {
            return Batch;
        }
        public Brush HeaderBackground { get; private set; } = Brushes.White;

        public IWSAutocompleatGridBoxItem(string batch, string data, string success, string failed, Brush background = null)
        {
            Batch = batch;
            Date = data;
            Successed = success;
            Failed = failed;
            // A null brush leaves the white default from the property initializer in place.
            if (background != null)
                HeaderBackground = background;
        }
    }
}
