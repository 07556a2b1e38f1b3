using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Colors = System.Windows.Media.Colors;
using FontFamily = System.Windows.Media.FontFamily;

namespace Thorlabs.PMGUI.SharedResources
{
    /// <summary>
    /// This class serves as a dynamically generated image
    /// using WriteableBitmap.
    /// </summary>
    public class CustomImage : Image
    {
        /// <summary>
        /// Fixed 1024 by 1024 Bgra32 surface at 96 DPI. Every coordinate passed to the draw methods
        /// is in these bitmap pixels, and the Image control only scales the result.
        /// </summary>
        private WriteableBitmap writeableBitmap;

        /// <summary>
        /// Bytes per pixel.
        /// </summary>
        private int _bytesPerPixel;

        //pixel data to store int BGRA format
        private byte[] ColorData;

        //pixel update area
        private Int32Rect rect;

        /// <summary>
        /// Initializes a new instance of <see cref="CustomImage"/>
        /// </summary>
        public CustomImage()
        {
            //create graphics engine
            writeableBitmap = new WriteableBitmap(maxSize, maxSize, 96, 96, PixelFormats.Bgra32, null);

            //initialize the image source with the writeable bitmap
            Source = writeableBitmap;

            //define the updating area to whole image
            rect = new Int32Rect(0, 0, maxSize, maxSize);

            //calculate the size of a pixel in byte
            _bytesPerPixel = (writeableBitmap.Format.BitsPerPixel + 7) / 8;

            //initialize raw buffer to store color raw data with specified stride
            ColorData = new byte[maxSize*maxSize* _bytesPerPixel];

            //fill image with black
            var c = Convert.ToByte(0);

            for (var i = 0; i < maxSize * maxSize * _bytesPerPixel; i++)
            {
                ColorData[i] = c;
            }

            // Same orange as the current line. The leading alpha byte alone sets the fade, and
            // 0x9C here is fainter than 0xC2 below.
            lastColor = (Color)ColorConverter.ConvertFromString("#9CFF8C00");
            fastLastColor = (Color)ColorConverter.ConvertFromString("#C2FF8C00");

            // Stride is the byte length of one row: 1024 × 4 = 4096.
            writeableBitmap.WritePixels(rect, ColorData, maxSize * _bytesPerPixel, 0);
        }

        /// <summary>
        /// Draw line
        /// </summary>
        /// <param name="x1">x1</param>
        /// <param name="y1">y1</param>
        /// <param name="x2">x2</param>
        /// <param name="y2">y2</param>
        public void DrawLine(int x1, int y1, int x2, int y2)
        {
            // A six-digit color parses as fully opaque, and width 3 keeps the newest segment
            // bolder than the faded ones.
            writeableBitmap.DrawLineAa(x1, y1, x2, y2, (Color)ColorConverter.ConvertFromString("#FF8C00"), 3);
        }

        private Color lastColor;

        /// <summary>
        /// Draw worse color line
        /// </summary>
        /// <param name="x1">x1</param>
        /// <param name="y1">y1</param>
        /// <param name="x2">x2</param>
        /// <param name="y2">y2</param>
        public void DrawLastLine(int x1, int y1, int x2, int y2)
        {
            writeableBitmap.DrawLineAa(x1, y1, x2, y2, lastColor);
        }

        private Color fastLastColor;

        /// <summary>
        /// Draw worse color line
        /// </summary>
        /// <param name="x1">x1</param>
        /// <param name="y1">y1</param>
        /// <param name="x2">x2</param>
        /// <param name="y2">y2</param>
        public void DrawBeforeLastLine(int x1, int y1, int x2, int y2)
        {
            writeableBitmap.DrawLineAa(x1, y1, x2, y2, fastLastColor);
        }

        /// <summary>
        /// Draw worse color line
        /// </summary>
        /// <param name="x1">x1</param>
        /// <param name="y1">y1</param>
        /// <param name="x2">x2</param>
        /// <param name="y2">y2</param>
        public void DrawBeforeBforeLastLine(int x1, int y1, int x2, int y2)
        {
            // Same color as the segment before the last, but drawn at width 1.
            writeableBitmap.DrawLineAa(x1, y1, x2, y2, fastLastColor, 1);
        }

        /// <summary>
        /// Draw circle to actual point
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void DrawActualPoint(int x, int y)
        {
            var add = 8;

            var x1 = x - add;
            var y1 = y - add;
            var x2 = x + add;
            var y2 = y + add;

            // Draw only when the whole 16-pixel box fits, which keeps x and y within 9 to 1015;
            // nearer points get no marker rather than a clipped one.
            if (x1 > 0 && y1 > 0 && x2 < maxSize && y2 < maxSize)
            {
                writeableBitmap.FillEllipse(x1, y1, x2, y2, (Color)ColorConverter.ConvertFromString("#FF8C00"));
            }
        }

        /// <summary>
        /// Clear image
        /// </summary>
        public void Clear(string color, bool zoomIn)
        {
            //fill image with the given color
            writeableBitmap.Clear((Color)ColorConverter.ConvertFromString(color));

            // The centre disc, 168 pixels across around (512, 512), is drawn only at normal zoom;
            // a zoomed view shows just the fill color.
            if (!zoomIn)
            {
                //draw circle in the middle
                var midle = maxSize / 2;
                var circle = 84;
                writeableBitmap.FillEllipse(midle - circle, midle - circle, midle + circle, midle + circle, (Color)ColorConverter.ConvertFromString("#003966"));
            }
        }

        /// <summary>
        /// Image width in pixels.
        /// </summary>
        private const int maxSize = 1024;
    }
}
