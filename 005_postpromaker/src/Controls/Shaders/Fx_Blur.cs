/*
 * Blurs a bitmap by placing it in a WPF Image with a Gaussian BlurEffect, laying that out at the
 * bitmap's pixel size and rendering it into a 96 DPI Pbgra32 RenderTargetBitmap. The radius scales
 * with the square of the percentage times the smaller image side.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace postpromaker.Controls.Shaders
{
    public static class Fx_Blur
    {
        public static BitmapSource ApplyBlur(BitmapSource originalImage, double percentage)
        {
            if (originalImage == null)
            {
                // A null input yields a blank 1×1 bitmap.
                return new WriteableBitmap(1, 1, 96, 96, PixelFormats.Bgra32, null);
            }

            // A percentage of 50 gives a factor of 0.25, so an 800×600 image gets radius 150.
            double factor = Math.Pow(percentage / 100, 2);
            double blurRadius = Math.Min(originalImage.PixelWidth, originalImage.PixelHeight) * factor;

            // Aumentar ligeramente el radio de desenfoque para imágenes grandes
            if (Math.Min(originalImage.PixelWidth, originalImage.PixelHeight) > 1000)
            {
                blurRadius *= 1.1;
            }

            // The radius is at least 1, so a percentage of 0 still gives a slight blur.
            blurRadius = Math.Max(1, blurRadius);

            var image = new System.Windows.Controls.Image
            {
                Source = originalImage,
                Effect = new System.Windows.Media.Effects.BlurEffect
                {
                    Radius = blurRadius,
                    KernelType = System.Windows.Media.Effects.KernelType.Gaussian
                }
            };

            var renderBitmap = new RenderTargetBitmap(
                originalImage.PixelWidth, originalImage.PixelHeight,
                96, 96, PixelFormats.Pbgra32);
            image.Measure(new System.Windows.Size(originalImage.PixelWidth, originalImage.PixelHeight));
            image.Arrange(new System.Windows.Rect(0, 0, originalImage.PixelWidth, originalImage.PixelHeight));

            renderBitmap.Render(image);
            return renderBitmap;
        }
    }
}
