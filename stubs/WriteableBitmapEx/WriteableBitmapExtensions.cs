// Stand-in for WriteableBitmapEx (no registry serves it): the drawing extensions of WriteableBitmap that
// the project calls (Clear, DrawLineAa, FillEllipse), in the library's namespace. They write the pixels of
// 32-bit BGRA bitmaps (Bgra32, Bgr32, or premultiplied Pbgra32) through the back buffer.

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Drawing on a WriteableBitmap.
    /// </summary>
    public static class WriteableBitmapExtensions
    {
        /// <summary>
        /// Fills the whole bitmap with the color.
        /// </summary>
        public static unsafe void Clear(this WriteableBitmap bmp, Color color)
        {
            bool premultiplied = CheckFormat(bmp);
            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;

            bmp.Lock();
            try
            {
                byte* buffer = (byte*)bmp.BackBuffer;
                int stride = bmp.BackBufferStride;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        SetPixel(buffer + (y * stride) + (x * 4), color, premultiplied);
                    }
                }

                bmp.AddDirtyRect(new Int32Rect(0, 0, width, height));
            }
            finally
            {
                bmp.Unlock();
            }
        }

        /// <summary>
        /// Draws an antialiased line from (x1, y1) to (x2, y2), strokeThickness pixels wide with round
        /// ends, blended over the pixels below it.
        /// </summary>
        public static unsafe void DrawLineAa(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color, int strokeThickness = 1)
        {
            bool premultiplied = CheckFormat(bmp);
            double half = strokeThickness / 2.0;
            int reach = (int)Math.Ceiling(half + 1.0);

            int left = Math.Max(0, Math.Min(x1, x2) - reach);
            int right = Math.Min(bmp.PixelWidth - 1, Math.Max(x1, x2) + reach);
            int top = Math.Max(0, Math.Min(y1, y2) - reach);
            int bottom = Math.Min(bmp.PixelHeight - 1, Math.Max(y1, y2) + reach);
            if (left > right || top > bottom)
            {
                return;
            }

            double dx = x2 - x1;
            double dy = y2 - y1;
            double lengthSquared = (dx * dx) + (dy * dy);

            bmp.Lock();
            try
            {
                byte* buffer = (byte*)bmp.BackBuffer;
                int stride = bmp.BackBufferStride;
                for (int y = top; y <= bottom; y++)
                {
                    // On each row only the pixels within reach of the line's crossing can be covered.
                    int from = left;
                    int to = right;
                    if (dy != 0)
                    {
                        double crossing = x1 + ((y - y1) * dx / dy);
                        double span = reach * Math.Sqrt(lengthSquared) / Math.Abs(dy);
                        from = Math.Max(left, (int)Math.Floor(crossing - span));
                        to = Math.Min(right, (int)Math.Ceiling(crossing + span));
                    }

                    for (int x = from; x <= to; x++)
                    {
                        double t = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, (((x - x1) * dx) + ((y - y1) * dy)) / lengthSquared));
                        double ex = x - (x1 + (t * dx));
                        double ey = y - (y1 + (t * dy));
                        double coverage = Math.Min(1.0, half + 0.5 - Math.Sqrt((ex * ex) + (ey * ey)));
                        if (coverage > 0)
                        {
                            BlendPixel(buffer + (y * stride) + (x * 4), color, coverage, premultiplied);
                        }
                    }
                }

                bmp.AddDirtyRect(new Int32Rect(left, top, right - left + 1, bottom - top + 1));
            }
            finally
            {
                bmp.Unlock();
            }
        }

        /// <summary>
        /// Fills the ellipse inside the box from (x1, y1) to (x2, y2) with the color.
        /// </summary>
        public static unsafe void FillEllipse(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color)
        {
            bool premultiplied = CheckFormat(bmp);
            int xr = Math.Abs(x2 - x1) / 2;
            int yr = Math.Abs(y2 - y1) / 2;
            int xc = Math.Min(x1, x2) + xr;
            int yc = Math.Min(y1, y2) + yr;

            int top = Math.Max(0, yc - yr);
            int bottom = Math.Min(bmp.PixelHeight - 1, yc + yr);
            int left = Math.Max(0, xc - xr);
            int right = Math.Min(bmp.PixelWidth - 1, xc + xr);
            if (left > right || top > bottom)
            {
                return;
            }

            bmp.Lock();
            try
            {
                byte* buffer = (byte*)bmp.BackBuffer;
                int stride = bmp.BackBufferStride;
                for (int y = top; y <= bottom; y++)
                {
                    int dy = y - yc;
                    int halfWidth = yr == 0 ? xr : (int)Math.Floor(xr * Math.Sqrt(1.0 - ((double)dy * dy / ((double)yr * yr))));
                    int from = Math.Max(left, xc - halfWidth);
                    int to = Math.Min(right, xc + halfWidth);
                    for (int x = from; x <= to; x++)
                    {
                        SetPixel(buffer + (y * stride) + (x * 4), color, premultiplied);
                    }
                }

                bmp.AddDirtyRect(new Int32Rect(left, top, right - left + 1, bottom - top + 1));
            }
            finally
            {
                bmp.Unlock();
            }
        }

        /// <summary>
        /// Only 32-bit BGRA layouts are drawn; returns whether the color channels are premultiplied.
        /// </summary>
        private static bool CheckFormat(WriteableBitmap bmp)
        {
            if (bmp.Format != PixelFormats.Bgra32 && bmp.Format != PixelFormats.Pbgra32 && bmp.Format != PixelFormats.Bgr32)
            {
                throw new NotSupportedException("Pixel format " + bmp.Format + " is not supported.");
            }

            return bmp.Format == PixelFormats.Pbgra32;
        }

        private static unsafe void SetPixel(byte* pixel, Color color, bool premultiplied)
        {
            int alpha = premultiplied ? color.A : 255;
            pixel[0] = (byte)(color.B * alpha / 255);
            pixel[1] = (byte)(color.G * alpha / 255);
            pixel[2] = (byte)(color.R * alpha / 255);
            pixel[3] = color.A;
        }

        /// <summary>
        /// Lays the color, weighted by coverage (0 to 1), over the pixel ("source over").
        /// </summary>
        private static unsafe void BlendPixel(byte* pixel, Color color, double coverage, bool premultiplied)
        {
            double sourceAlpha = color.A / 255.0 * coverage;
            double destinationAlpha = pixel[3] / 255.0;
            double outAlpha = sourceAlpha + (destinationAlpha * (1 - sourceAlpha));
            pixel[0] = Mix(color.B, pixel[0], sourceAlpha, destinationAlpha, outAlpha, premultiplied);
            pixel[1] = Mix(color.G, pixel[1], sourceAlpha, destinationAlpha, outAlpha, premultiplied);
            pixel[2] = Mix(color.R, pixel[2], sourceAlpha, destinationAlpha, outAlpha, premultiplied);
            pixel[3] = (byte)Math.Round(outAlpha * 255.0);
        }

        private static byte Mix(byte source, byte destination, double sourceAlpha, double destinationAlpha, double outAlpha, bool premultiplied)
        {
            double value = premultiplied
                ? (source * sourceAlpha) + (destination * (1 - sourceAlpha))
                : outAlpha == 0 ? 0 : ((source * sourceAlpha) + (destination * destinationAlpha * (1 - sourceAlpha))) / outAlpha;
            return (byte)Math.Round(Math.Min(255.0, value));
        }
    }
}
