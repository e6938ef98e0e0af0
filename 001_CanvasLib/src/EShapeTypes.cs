/*
 * Turns a shape's base64-encoded icon into a WPF BitmapImage and returns null when that string is
 * null or empty. When overlay icons are present, the base icon and each overlay are decoded into
 * GDI+ bitmaps, and every overlay is drawn onto the base inside its Orientation rectangle. The
 * composite is then re-encoded as PNG bytes. Either those bytes or the raw decoded bytes are
 * finally loaded into a BitmapImage.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using EShapeType = System.String;

namespace CanvasLib
{
public static partial class EShapeTypes
{
        public static BitmapImage GetTypeIcon(EShapeTypeInfo shapeInfo)
    {
        byte[] imageBytes;

        string stringBase64 = shapeInfo.Icon_base64String;
        if (!string.IsNullOrEmpty(stringBase64))
        {
            //Проверяем есть ли надстройки иконки. Если есть, объединяем оба изображения и кладем результат в вывдной массив
            if (shapeInfo.extraIcons != null)
            {
                byte[] iconBase64 = Convert.FromBase64String(shapeInfo.Icon_base64String);

                System.Drawing.Image iconIMG;
                using (var ms = new MemoryStream(iconBase64, 0, iconBase64.Length))
                using (var srcIMG = System.Drawing.Image.FromStream(ms))
                {
                    // The decoded image is copied into a new Bitmap because an image from
                    // Image.FromStream needs its stream kept open, and this stream is disposed
                    // when the using block ends.
                    iconIMG = new System.Drawing.Bitmap(srcIMG);

                }

                //инициализируем работу с рисованием на холсте icon.png
                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(iconIMG);

                //перебираем все доп.иконки
                foreach (var extraIcon in shapeInfo.extraIcons)
                {

                    // Each overlay string is decoded separately, so one malformed overlay throws
                    // FormatException and no icon is returned.
                    byte[] extraIconBase64 = Convert.FromBase64String(extraIcon.Icon_base64String);
                    BitmapImage stencilBitmapImage = new BitmapImage();
                    System.Drawing.Image extraIconIMG;
                    using (var ms = new MemoryStream(extraIconBase64, 0, extraIconBase64.Length))
                    using (var srcIMG = System.Drawing.Image.FromStream(ms))
                    {
                        extraIconIMG = new System.Drawing.Bitmap(srcIMG);
                    }

                    //выполняем рисование на холсте icon.png 
                    if (extraIconIMG != null)
                    {
                        // A fractional coordinate is rounded to the nearest integer, with ties
                        // going to even: 10.5 gives 10 and 11.5 gives 12.
                        int left = Convert.ToInt32(extraIcon.Orientation.Left);
                        int top = Convert.ToInt32(extraIcon.Orientation.Top);
                        int width = Convert.ToInt32(extraIcon.Orientation.Width);
                        int height = Convert.ToInt32(extraIcon.Orientation.Height);

                        //левый_маргин
                        //верхний_маргин
                        //ширина
                        //высота
                        g.DrawImage(extraIconIMG, new System.Drawing.Rectangle(new System.Drawing.Point(left, top),
                            new System.Drawing.Size(width, height))); //Рисуем на мастер изображении
                    }


                }

                //процедура конвертации объекта System.Drawing.Image в массив байтов для основной иконки
                using (var ms = new MemoryStream())
                {
                    // PNG keeps the alpha channel of the composite, and BitmapImage needs encoded
                    // bytes rather than a GDI+ object.
                    iconIMG.Save(ms, ImageFormat.Png);

                    imageBytes = ms.ToArray();
                }

                g.Dispose();
            } else
            {
                // Without overlays the decoded bytes are used as they are, with no re-encoding.
                imageBytes = Convert.FromBase64String(stringBase64);
            }
            
           
            //Конвертируем массив в Image
            using (var ms = new MemoryStream(imageBytes, 0, imageBytes.Length))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = ms;
                // OnLoad makes EndInit read the whole stream, so the image stays usable after the
                // MemoryStream is disposed on return.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                return image;

            }

        }
        else
            return null;
    }
}
}
