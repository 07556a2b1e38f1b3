namespace Thorlabs.PMGUI.SharedResources
{
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	/// <summary>
	/// This class provides extensions to replace the transparency of a bitmap.
	/// </summary>
	public static class BitmapExtension
	{
		/// <summary>
		/// Replaces the transparency of a bitmap.
		/// </summary>
		/// <param name="bitmap">Bitmap from which to replace the transparent portions.</param>
		/// <param name="color">Color to replace the transparency with.</param>
		/// <returns>Returns the resulting bitmap.</returns>
		public static BitmapSource ReplaceTransparency(this BitmapSource bitmap, Color color)
		{
			Rect rect = new Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);
			DrawingVisual drawingVisual = new DrawingVisual();
			DrawingContext drawingContext = drawingVisual.RenderOpen();

			// The fill is drawn before the image so that transparent pixels blend onto the color.
			// Reversing the two draws would cover the image.
			drawingContext.DrawRectangle(new SolidColorBrush(color), null, rect);
			drawingContext.DrawImage(bitmap, rect);
			drawingContext.Close();

			// The output keeps the source's pixel size at 96 DPI, and the image is stretched to
			// fill that rectangle whatever its own DPI.
			RenderTargetBitmap resizedImage = new RenderTargetBitmap(bitmap.PixelWidth, bitmap.PixelHeight, 96, 96, PixelFormats.Pbgra32);
			resizedImage.Render(drawingVisual);

			return resizedImage;
		}
	}
}
