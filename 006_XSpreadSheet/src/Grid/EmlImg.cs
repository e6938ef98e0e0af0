/*
 * Loads four small icons from Base64 PNG text into shared BitmapImage fields. The static
 * constructor does this once, before any field is first read. Each image is decoded through a
 * memory stream inside BeginInit/EndInit with OnLoad caching, then frozen. Frozen images can be
 * read from any thread and shared by any number of Image controls.
 */
namespace XSpreadSheet.Grid
{
    using System.Windows;
    using System.Windows.Automation.Provider;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    public static class EmlImg
    {
        /// <summary>
        /// Public static and not readonly, so these are assigned once in the static constructor but
        /// any code may still replace them.
        /// </summary>
        public static BitmapImage OptionalItem;
        public static BitmapImage OptionalItemRemove;
        public static BitmapImage MultiOccurItem;
        public static BitmapImage MultiOccurItemRemove;

        /// <summary>
        /// Runs once per application domain before the first access to any member. If it throws,
        /// for example on bad Base64 text, the type stays unusable and every later access raises
        /// TypeInitializationException.
        /// </summary>
        static EmlImg()
        {
            #region iconOptional

            // All four images are created before any stream is read; each is then filled by the
            // same decode, init and freeze sequence below.
            OptionalItem = new BitmapImage();
            OptionalItemRemove = new BitmapImage();
            MultiOccurItem = new BitmapImage();
            MultiOccurItemRemove = new BitmapImage();

            string binaryData = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAMAAAAoLQ9TAAAAhFBMVEX//////wByuzwjIyN7yUCL1lPX9MJ+s1UUFBRvtTyau4Gc222u6YEhISHd9svp+N7u+uVvtDuavIJ2vTp1s0ex5Yu16Y6EtlGGtWSj3Xeo2ip8yUGHtmV9s1W52x692yLC2yiPt3GQuHPf9s6Ss3nu9weVtnzv+ujy+Qb1+gT9/gF2wj6wGqkcAAAAAXRSTlMAQObYZgAAAHBJREFUeF6NzzUSA0EMBVFraJnNzHj/+1nTtaEDvyr9oDNN/lGG+oI6lIR50z7QNjOCL1ajwhPcJrrFcYQPnrLWJRgj6q03GEKXiXrp7TPCFCIHXcIuUYtjEhGWW4BwOgOEa96P8jshrWwFa9Mfr34Bka4MnANRcUUAAAAASUVORK5CYII=";
            // FromBase64String throws FormatException if the text is not valid Base64.
            var bytes = System.Convert.FromBase64String(binaryData);
            // The stream can be disposed at the end of this block because OnLoad caching makes
            // EndInit read the whole stream into memory at once. With the default caching, the
            // image would try to read the stream later, after it had been closed.
            using (var stream = new System.IO.MemoryStream(bytes, 0, bytes.Length))
            {
                // StreamSource and CacheOption must be set between BeginInit and EndInit; changing
                // them after EndInit throws.
                OptionalItem.BeginInit();
                OptionalItem.StreamSource = stream;
                OptionalItem.CacheOption = BitmapCacheOption.OnLoad;
                OptionalItem.EndInit();
                // Freezing makes the image immutable and usable across threads. Any later attempt
                // to change a property of it throws.
                OptionalItem.Freeze();
            }
            // The binaryData and bytes locals are reused for each icon, and each gets a fresh
            // stream.
            binaryData = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAMAAAAoLQ9TAAAAjVBMVEX///+fVCPDAwtzxFZ2yTh6sEiEtWFr3EBxzUGDkzhmmTNn50N7wD9/0kGUkktp1lyJwXSPuHCQtnBXZU2ZZjOZmTNZqSOj3nmnxJGy3JK0HBW76JtcbE/ENCPJ8arMAADT9Lv2/fD///+z+J+RuXJazjcuLS9ZaE1mzDN1zmlnyUfU9byt1I/8//ozMzNKO3q6AAAAAXRSTlMAQObYZgAAAIpJREFUeF6NzjUCw0AMRFFLy2ZmDuP9j5e1nDJFXjHFr8b5ZZwfZB73UC3ri6xLRSHorEO3CShwzpVXFJpbFHylBAzcU0r7FLSBFtscAIymcM1xwhYRJzhRKO8CJjSbkoIrWBQOYcQYcykIKeVNhtISFKpjkqRxnNrdj9XN86upKZyz/kL67O384QP09QxU/Jp2IAAAAABJRU5ErkJggg==";
            bytes = System.Convert.FromBase64String(binaryData);
            using (var stream = new System.IO.MemoryStream(bytes, 0, bytes.Length))
            {
                OptionalItemRemove.BeginInit();
                OptionalItemRemove.StreamSource = stream;
                OptionalItemRemove.CacheOption = BitmapCacheOption.OnLoad;
                OptionalItemRemove.EndInit();
                OptionalItemRemove.Freeze();
            }
            binaryData = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAABmJLR0QA/wD/AP+gvaeTAAAACXBIWXMAAAsTAAALEwEAmpwYAAAAB3RJTUUH4gUVEBUFY4aJHwAAAUVJREFUOMvFkz1Lw1AUhp97U9NETS1ScFGEbhZcnHXoYhcnZ3+HqzjqbxEnlzpUULu6CEpRKiJUhFYbRSVNc69D25S0iV0Ez3Q577nP+eAc+G8Tg8fxy75emSliShuJERusCOiob24/z9he2BMAqYGYxmE+tciUTCMSAJoAX3kY3enQFwJuWlWe3x9Iy6G4mr0E4Lq9Hvo89cWb3xgHtD9auLxGMu7kqwAc3ZsjlehxgO+pxEF1vCBRCwHdPmAz/0gp/xQJOtg4B6BcX+K0vhwPCDwNQqCTk6EDCDqAjmnB1LOgoVIrUKkVADjcKgOwe1IKP5hJLVhkhksxYjaZkSHGAGw5hxBRxMXdWk8zspOHaEsHIWREvKoX+xqTAUbXwrIsEOL35dca3/fHbyGXy2nHcZBSolT8TkjZK8V1XZrNpviTa/wBrdZjP2eX+ekAAAAASUVORK5CYII=";
            bytes = System.Convert.FromBase64String(binaryData);
            using (var stream = new System.IO.MemoryStream(bytes, 0, bytes.Length))
            {
                MultiOccurItem.BeginInit();
                MultiOccurItem.StreamSource = stream;
                MultiOccurItem.CacheOption = BitmapCacheOption.OnLoad;
                MultiOccurItem.EndInit();
                MultiOccurItem.Freeze();
            }
            binaryData = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAABmJLR0QA/wD/AP+gvaeTAAAACXBIWXMAAAsTAAALEwEAmpwYAAAAB3RJTUUH4gUVESEh5W30DgAAAQdJREFUOMvFk8FKw0AQhr/d1CapRkECXqT3gPgOvoK3HvRVxFfRu6/gyRcQ0d6EHhQhVaOopJvd8aCNh2xaCYJzWmaHj///mYH/LjV/nD0cS7a6R1/HaALvsMMycx/cvJ2zv3WkAHrzz5CEzd42KzpEtQAEi3ElQTWoezXgenrB/cstoR4slFy6d57MXRPw/Dql4PFXvgVpAkzpOoVYA6pvwM7JhN3TiXf48mDI1eHQD7ClgFKIXSDdgp0B4rHQlzUQGI8yxqOsFdJ3LRYi1n+WYmmIHkCsN1BKdQ8x1glK6e6AoIqIogiWqRDBGNO8hTRNJUkStNY4598Jrb8UFkVBnufqT67xE2lmUitVDVyCAAAAAElFTkSuQmCC";
            bytes = System.Convert.FromBase64String(binaryData);
            using (var stream = new System.IO.MemoryStream(bytes, 0, bytes.Length))
            {
                MultiOccurItemRemove.BeginInit();
                MultiOccurItemRemove.StreamSource = stream;
                MultiOccurItemRemove.CacheOption = BitmapCacheOption.OnLoad;
                MultiOccurItemRemove.EndInit();
                MultiOccurItemRemove.Freeze();
            }

            //Image
            LinearGradientBrush blueBrush = new LinearGradientBrush(
            new GradientStopCollection() {
                    new GradientStop(Color.FromArgb(255, 232, 249, 220), 0.0),
                    new GradientStop(Color.FromArgb(255, 113, 184, 60), 0.5),
                    new GradientStop(Color.FromArgb(255, 137, 166, 116), 1.0) },
            new Point(0.5, 0),
            new Point(0.5, 1));

            DrawingGroup drawingGroup = new DrawingGroup();
            drawingGroup.Children.Add(
                new GeometryDrawing() { Geometry = Geometry.Parse("m 89.398499,86.656372 38.000001,0 0,37.999998 -38.000001,0 z"), Brush = blueBrush });

            drawingGroup.Children.Add(
                new GeometryDrawing() { Geometry = Geometry.Parse("m 123.00787,106.31081 -10.6411,9.70639 0,-7.65334 -16.974111,0.10805 c -1.48777,-1.84666 -1.19949,-3.41185 0.17678,-4.7544 l 16.797331,0 0,-8.10405 z"), Brush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 50)) });

            Image img = new Image()
            {
                Source = new DrawingImage(drawingGroup),
                Stretch = Stretch.Uniform,
                Width = 17,
                Height = 17,
                IsHitTestVisible = true
            };
           
            #endregion



        }
       
    }
}
