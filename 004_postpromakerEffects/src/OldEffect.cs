/*
 * Produces an aged-photo version of an image by running pixel operations on the CPU rather than a
 * shader. ApplyEffect first converts the input to Bgra32, then passes it through three stages in
 * order: a levels stretch, a half-strength sepia tint, and random grain. Each stage copies its
 * input into a new WriteableBitmap, locks it, and copies the back buffer into a managed byte
 * array. It then edits the array and copies it back, so earlier images are never changed.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace postpromaker.Effects
{
    public class OldEffect : IEffect
    {
        public string EffectName => "Old";

        public UserControl EffectControl
        {
            // Each get builds a new, empty control.
            get { return new UserControl(); }
        }

        public ImageSource ApplyEffect(BitmapSource originalImage)
        {
            // A null input returns a 1x1 Bgra32 bitmap instead of throwing, so callers still get
            // an ImageSource.
            if (originalImage == null)
                return new WriteableBitmap(1, 1, 96, 96, PixelFormats.Bgra32, null);

            // 1. 確保輸入圖片是 Bgra32 格式
            WriteableBitmap bgraImage;
            // Converting to Bgra32 matters because every later loop reads each pixel as four bytes
            // in B, G, R, A order.
            if (originalImage.Format == PixelFormats.Bgra32)
            {
                bgraImage = new WriteableBitmap(originalImage);
            }
            else
            {
                bgraImage = new WriteableBitmap(new FormatConvertedBitmap(originalImage, PixelFormats.Bgra32, null, 0));
            }

            // 2. 應用色階
            WriteableBitmap levelAdjustedImage = ApplyLevels(bgraImage);

            // 3. 應用復古開羅化
            WriteableBitmap sepiaImage = ApplySepia(levelAdjustedImage, 0.5);

            // 4. 加入晶粒感
            return AddGrainyNoise(sepiaImage, 0.1);
        }

        public Effect WpfEffect
        {
            // Null means no shader effect is attached, so the whole look comes from ApplyEffect.
            get { return null; }
        }

        private WriteableBitmap ApplyLevels(BitmapSource source)
        {
            WriteableBitmap bitmap = new WriteableBitmap(source);
            bitmap.Lock();

            // The buffer is sized as packed rows of width times 4 bytes, so the loop below walks
            // it as one run of pixels, four bytes at a time.
            byte[] pixels = new byte[bitmap.PixelWidth * 4 * bitmap.PixelHeight];
            Marshal.Copy(bitmap.BackBuffer, pixels, 0, pixels.Length);

            // 黑端修改為 10，白端修改為 240
            double blackPoint = 10;
            double whitePoint = 240;
            double range = whitePoint - blackPoint;

            // Only B, G and R are remapped, so the alpha byte at i + 3 keeps its value.
            for (int i = 0; i < pixels.Length; i += 4)
            {
                byte b = pixels[i];
                byte g = pixels[i + 1];
                byte r = pixels[i + 2];

                pixels[i] = AdjustLevel(b, blackPoint, whitePoint, range);
                pixels[i + 1] = AdjustLevel(g, blackPoint, whitePoint, range);
                pixels[i + 2] = AdjustLevel(r, blackPoint, whitePoint, range);
            }

            Marshal.Copy(pixels, 0, bitmap.BackBuffer, pixels.Length);
            bitmap.Unlock();

            return bitmap;
        }

        private byte AdjustLevel(byte value, double blackPoint, double whitePoint, double range)
        {
            // Values below 10 clip to 0 and values above 240 clip to 255, and the middle is
            // stretched over 0..255. For example, 56 gives (56 - 10) / 230 * 255 = 51.
            if (value < blackPoint)
                return 0;
            else if (value > whitePoint)
                return 255;
            else
                return (byte)Math.Round(((value - blackPoint) / range) * 255.0);
        }

        private WriteableBitmap ApplySepia(BitmapSource source, double saturationFactor)
        {
            WriteableBitmap bitmap = new WriteableBitmap(source);
            bitmap.Lock();

            int stride = bitmap.PixelWidth * 4;
            byte[] pixels = new byte[stride * bitmap.PixelHeight];
            Marshal.Copy(bitmap.BackBuffer, pixels, 0, pixels.Length);

            for (int y = 0; y < bitmap.PixelHeight; y++)
            {
                for (int x = 0; x < bitmap.PixelWidth; x++)
                {
                    int index = y * stride + x * 4;
                    byte b = pixels[index];
                    byte g = pixels[index + 1];
                    byte r = pixels[index + 2];

                    // Luminance uses the 0.299/0.587/0.114 weights, so the original hue is dropped
                    // before tinting.
                    double l = r * 0.299 + g * 0.587 + b * 0.114;

                    double rSepia = l * 1.07;
                    double gSepia = l * 0.74;
                    double bSepia = l * 0.43;

                    // With factor 0.5, red becomes l * 1.035, green l * 0.87 and blue l * 0.715.
                    // At l = 250, red reaches 258.75, so the Min clamp below is needed.
                    double finalR = rSepia * saturationFactor + l * (1 - saturationFactor);
                    double finalG = gSepia * saturationFactor + l * (1 - saturationFactor);
                    double finalB = bSepia * saturationFactor + l * (1 - saturationFactor);

                    pixels[index] = (byte)Math.Min(finalB, 255);
                    pixels[index + 1] = (byte)Math.Min(finalG, 255);
                    pixels[index + 2] = (byte)Math.Min(finalR, 255);
                }
            }

            Marshal.Copy(pixels, 0, bitmap.BackBuffer, pixels.Length);
            bitmap.Unlock();

            return bitmap;
        }

        private WriteableBitmap AddGrainyNoise(BitmapSource source, double intensity)
        {
            WriteableBitmap bitmap = new WriteableBitmap(source);
            bitmap.Lock();

            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;
            int stride = bitmap.PixelWidth * 4;

            byte[] pixels = new byte[stride * bitmap.PixelHeight];
            Marshal.Copy(bitmap.BackBuffer, pixels, 0, pixels.Length);

            // A new unseeded Random on each call makes the grain differ from run to run.
            Random random = new Random();

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = y * stride + x * 4;
                    // With intensity 0.1, about one pixel in ten gets noise.
                    if (random.NextDouble() < intensity)
                    {
                        // The upper bound is exclusive, so offsets run from -20 to 20. The same
                        // offset is applied to B, G and R, which gives colorless grain.
                        int noiseValue = random.Next(-20, 21);
                        for (int i = 0; i < 3; i++)
                        {
                            int newValue = pixels[index + i] + noiseValue;
                            // The clamp keeps 250 + 20 at 255 and 5 - 20 at 0 before the cast to
                            // byte.
                            pixels[index + i] = (byte)Math.Max(0, Math.Min(255, newValue));
                        }
                    }
                }
            }

            Marshal.Copy(pixels, 0, bitmap.BackBuffer, pixels.Length);
            // This is the bitmap that is shown, so the changed back buffer is marked for display.
            bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
            bitmap.Unlock();

            return bitmap;
        }
    }
}
