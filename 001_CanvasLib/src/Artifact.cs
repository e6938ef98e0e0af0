/*
 * Shows an icon for a given subtype on a canvas next to a connection point, with a small connector
 * image between the icon and that point. The constructor decodes both bitmaps once. Each draw call
 * places them around a pivot, and getRect reads back where the icon was last placed.
 */
using CanvasLib.Controls.ScriptBar;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static CanvasLib.EShapeTypes;

namespace CanvasLib
{
    public class Artifact
    {
        /// <summary>
        /// Reads the Canvas.Left/Top values that draw sets, so the X and Y are NaN until draw has
        /// run once.
        /// </summary>
        public Rect getRect()
        {
           return new Rect() { X = Canvas.GetLeft(img), Y = Canvas.GetTop(img), Width = img.Width, Height = img.Height };
        }
        protected Image img = new Image();
        protected Image img_link = new Image();
        public SubType xtype;
        public enum ConnectionDirection { UP, DOWN }
        public Artifact(SubType type)
        {
            xtype = type;

            string base64 = GetTypeInfo(type).Icon_base64String;

            byte[] binaryData = Convert.FromBase64String(base64);
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(binaryData, 0, binaryData.Length))
            {
                BitmapImage bi3 = new BitmapImage();
                bi3.BeginInit();
                bi3.StreamSource = stream;
                // OnLoad makes the bitmap read all its data during EndInit, so the stream can be
                // disposed when the using block ends.
                bi3.CacheOption = BitmapCacheOption.OnLoad;
                bi3.EndInit();
                img.Source = bi3;
                // The icon keeps its native pixel size, which draw uses to centre it horizontally
                // on the pivot.
                img.Width = bi3.PixelWidth;
                img.Height = bi3.PixelHeight;

                ToolTipService.SetToolTip(img, GetTypeInfo(xtype).Title);
            }




            base64 = "iVBORw0KGgoAAAANSUhEUgAAAAcAAAAICAYAAAA1BOUGAAAAGUlEQVR42mNgIAH8ZyAX/CdLBzrGqYCwnQAn6wr2W1VkMQAAAABJRU5ErkJggg==";

            binaryData = Convert.FromBase64String(base64);
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(binaryData, 0, binaryData.Length))
            {
                BitmapImage bi3 = new BitmapImage();
                bi3.BeginInit();
                bi3.StreamSource = stream;
                bi3.CacheOption = BitmapCacheOption.OnLoad;
                bi3.EndInit();
                img_link.Source = bi3;
            }




        }

        public void draw(Canvas ctx, Point pivot, ConnectionDirection dir)
        {

         


            // DOWN puts the icon's bottom 8 px above the pivot and UP puts its top 8 px below it,
            // which leaves the gap for the connector.
            Canvas.SetLeft(img, pivot.X - img.Width / 2);
            if (dir== ConnectionDirection.DOWN)
                Canvas.SetTop(img, pivot.Y - img.Height - 8);
            else
                Canvas.SetTop(img, pivot.Y + 8);
            DrawHelper.AddToCanvas(ctx, img);

            // The same Image is reused on every draw, so the flip from an earlier UP draw must be
            // cleared before a DOWN draw.
            img_link.RenderTransform = null;
            Canvas.SetLeft(img_link, pivot.X - 3);
            if (dir == ConnectionDirection.DOWN)
                Canvas.SetTop(img_link, pivot.Y - 8);
            else
            {
 
                // ScaleY = -1 mirrors the connector about its top edge, so for UP it is drawn
                // upward from pivot.Y + 8 toward the pivot.
                ScaleTransform s = new ScaleTransform();
                s.ScaleY = -1;
                img_link.RenderTransform = s;
                Canvas.SetTop(img_link, pivot.Y + 8);
            }
            DrawHelper.AddToCanvas(ctx, img_link);

        }
    }
}
