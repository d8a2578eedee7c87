using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using postpromaker.Effects;

namespace postpromaker.CinemaEffect
{
    public class CinemaEffect : IEffect
    {
        public string EffectName => "Cinema";
        /// <summary>
        /// This returns null because the work is done on pixels in ApplyEffect.
        /// </summary>
        public Effect WpfEffect => null;
        public ImageSource ApplyEffect(BitmapSource originalBitmap)
        {
            if (originalBitmap == null)
                throw new ArgumentNullException(nameof(originalBitmap));

            // Create a writable Bgra32 copy of the original. The loops below read 4 bytes per
            // pixel in B, G, R, A order, so any other format is converted first.
            WriteableBitmap wb;
            if (originalBitmap.Format == PixelFormats.Bgra32)
            {
                wb = new WriteableBitmap(originalBitmap);
            }
            else
            {
                wb = new WriteableBitmap(new FormatConvertedBitmap(originalBitmap, PixelFormats.Bgra32, null, 0));
            }
            int width = wb.PixelWidth;
            int height = wb.PixelHeight;
            // Bgra32 is 4 bytes per pixel; CopyPixels packs the rows with no padding.
            int stride = width * 4;
            byte[] pixels = new byte[height * stride];
            wb.CopyPixels(pixels, stride, 0);

            // Apply Levels adjustment
            // Input black point: 10, input white point: 240
            double inBlack = 10.0;
            double inWhite = 240.0;
            // Values at or below 10 become 0 and values at or above 240 become 255. For example,
            // 125 maps to 115/230*255 = 127.5, which rounds to 128.
            double range = inWhite - inBlack;

            // The same mapping is applied to each of the three colour bytes. Byte 3 (alpha) is
            // never touched.
            for (int i = 0; i < pixels.Length; i += 4)
            {
                byte b = pixels[i + 0];
                byte g = pixels[i + 1];
                byte r = pixels[i + 2];
                // Preserve alpha

                pixels[i + 0] = ApplyLevels(b, inBlack, inWhite, range);
                pixels[i + 1] = ApplyLevels(g, inBlack, inWhite, range);
                pixels[i + 2] = ApplyLevels(r, inBlack, inWhite, range);
            }

            // Apply an overlay blend for the "Cinema" look.
            // Blend color: RGB (0, 0, 100) (pixels are stored in BGRA order)
            // Opacity: 20%
            byte blendR = 0, blendG = 0, blendB = 100;
            double opacity = 0.20;

            // Levels must run first, because the overlay here reads the already stretched values.
            for (int i = 0; i < pixels.Length; i += 4)
            {
                byte b = pixels[i + 0];
                byte g = pixels[i + 1];
                byte r = pixels[i + 2];
                // Preserve alpha

                pixels[i + 0] = ApplyOverlay(b, blendB, opacity);
                pixels[i + 1] = ApplyOverlay(g, blendG, opacity);
                pixels[i + 2] = ApplyOverlay(r, blendR, opacity);
            }

            // Write modified pixels back to the bitmap
            wb.WritePixels(new Int32Rect(0, 0, width, height), pixels, stride, 0);

            return wb;
        }

        // Adjust a single channel using a levels mapping.
        private byte ApplyLevels(byte value, double blackPoint, double whitePoint, double range)
        {
            // Returning early keeps the remap below within 0..255, so the byte cast cannot wrap.
            if (value < blackPoint)
                return 0;
            if (value > whitePoint)
                return 255;
            // Linear remap
            return (byte)Math.Round(((value - blackPoint) / range) * 255.0);
        }

        // A simple overlay blend.
        // The overlay blend mode is defined as:
        //   if (base normalized <= 0.5) -> 2 * base * blend
        //   else -> 1 - 2 * (1 - base) * (1 - blend)
        private byte ApplyOverlay(byte baseColor, byte blendColor, double opacity)
        {
            double a = baseColor / 255.0;
            double b = blendColor / 255.0;
            double blended;
            // With a blend of 0, a dark base stays at 0 and a light base becomes 2a-1. For
            // example, a base of 200 gives 0.569, and mixing that at 20% yields 189.
            if (a <= 0.5)
                blended = 2 * a * b;
            else
                blended = 1 - 2 * (1 - a) * (1 - b);
            // Now mix the original color with the blended color by the given opacity.
            double result = a * (1 - opacity) + blended * opacity;
            // The result stays between a and the blended value, both within 0..1, so it always
            // fits in a byte.
            return (byte)Math.Round(result * 255.0);
        }

        public UserControl EffectControl { get; } = new UserControl();
    }
}
