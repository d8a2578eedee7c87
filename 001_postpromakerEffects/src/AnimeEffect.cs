using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using postpromaker.Effects;

namespace postpromaker.Effects
{
    public class AnimeEffect : IEffect
    {
        public string EffectName => "Anime";
        /// <summary>
        /// A new empty control is created on every access.
        /// </summary>
        public UserControl EffectControl => new UserControl(); // No user controls, return an empty control

        public ImageSource ApplyEffect(BitmapSource originalImage)
        {
            if (originalImage == null)
            {
                // An empty 1x1 transparent bitmap is returned so callers always get an image back.
                return new WriteableBitmap(1, 1, 96, 96, PixelFormats.Bgra32, null);
            }

            // Convert to a writable format
            WriteableBitmap writableImage;
            if (originalImage.Format == PixelFormats.Bgra32)
            {
                writableImage = new WriteableBitmap(originalImage);
            }
            else
            {
                writableImage = new WriteableBitmap(new FormatConvertedBitmap(originalImage, PixelFormats.Bgra32, null, 0));
            }

            // Create a copy of the image to blur
            WriteableBitmap blurredImage = new WriteableBitmap(writableImage);

            // Apply blur effect to the copied image
            blurredImage = ApplyFastBlur(blurredImage, 20);

            // Blend the original image and the blurred image with screen mode
            return BlendImages(writableImage, blurredImage, 0.5);
        }

        public Effect? WpfEffect => null; // No WPF shader effect

        /// <summary>
        /// Applies a fast blur by averaging neighboring pixels without convolution.
        /// </summary>
        private WriteableBitmap ApplyFastBlur(WriteableBitmap source, int radius)
        {
            WriteableBitmap blurred = new WriteableBitmap(source);
            int width = blurred.PixelWidth;
            int height = blurred.PixelHeight;
            // Rows are assumed tightly packed at 4 bytes per pixel, which holds for Bgra32; a
            // 100-pixel-wide image gives a 400-byte stride.
            int stride = width * 4;

            byte[] pixels = new byte[stride * height];
            blurred.Lock();
            System.Runtime.InteropServices.Marshal.Copy(blurred.BackBuffer, pixels, 0, pixels.Length);
            blurred.Unlock();

            // First blur horizontally
            pixels = BlurPass(pixels, width, height, stride, radius, true);
            // Then blur vertically
            pixels = BlurPass(pixels, width, height, stride, radius, false);

            // Write back to image
            blurred.Lock();
            System.Runtime.InteropServices.Marshal.Copy(pixels, 0, blurred.BackBuffer, pixels.Length);
            blurred.Unlock();

            return blurred;
        }

        private byte[] BlurPass(byte[] pixels, int width, int height, int stride, int radius, bool horizontal)
        {
            // A fresh buffer keeps the pass from reading values it has already blurred in the same
            // row or column.
            byte[] output = new byte[pixels.Length];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    double bSum = 0, gSum = 0, rSum = 0;
                    int count = 0;

                    // Neighbours outside the image are skipped rather than clamped, so edge pixels
                    // average fewer samples; with radius 20, a corner pixel averages 21 instead of
                    // 41.
                    for (int offset = -radius; offset <= radius; offset++)
                    {
                        int nx = horizontal ? x + offset : x;
                        int ny = horizontal ? y : y + offset;

                        if (nx >= 0 && nx < width && ny >= 0 && ny < height)
                        {
                            int index = ny * stride + nx * 4;
                            bSum += pixels[index];
                            gSum += pixels[index + 1];
                            rSum += pixels[index + 2];
                            count++;
                        }
                    }

                    int id = y * stride + x * 4;
                    // Count is at least 1, because the centre pixel is always inside the image, so
                    // this never divides by zero.
                    output[id] = (byte)(bSum / count);
                    output[id + 1] = (byte)(gSum / count);
                    output[id + 2] = (byte)(rSum / count);
                    output[id + 3] = pixels[id + 3]; // Keep alpha
                }
            }

            return output;
        }

        private WriteableBitmap BlendImages(WriteableBitmap baseImage, WriteableBitmap blendImage, double opacity)
        {
            WriteableBitmap result = new WriteableBitmap(baseImage);
            result.Lock();

            int width = result.PixelWidth;
            int height = result.PixelHeight;
            int stride = result.PixelWidth * 4;

            // Get pixel data for both images
            byte[] baseData = new byte[stride * height];
            System.Runtime.InteropServices.Marshal.Copy(baseImage.BackBuffer, baseData, 0, baseData.Length);

            byte[] blendData = new byte[stride * height];
            System.Runtime.InteropServices.Marshal.Copy(blendImage.BackBuffer, blendData, 0, blendData.Length);

            byte[] resultData = new byte[stride * height];

            // Apply screen blend mode with opacity
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = y * stride + x * 4;

                    for (int i = 0; i < 3; i++) // Process RGB channels
                    {
                        double baseVal = baseData[index + i] / 255.0;
                        double blendVal = blendData[index + i] / 255.0;

                        // Screen blend mode formula
                        double blended = 1 - (1 - baseVal) * (1 - blendVal);

                        // Apply blend opacity
                        double finalValue = blended * opacity + baseVal * (1.0 - opacity);
                        resultData[index + i] = (byte)Math.Max(0, Math.Min(255, finalValue * 255));
                    }

                    // Alpha is forced to fully opaque, so transparency in the source is dropped.
                    resultData[index + 3] = 255;
                }
            }

            // Write back processed pixels
            System.Runtime.InteropServices.Marshal.Copy(resultData, 0, result.BackBuffer, resultData.Length);
            // This is the bitmap that is shown, so the changed back buffer is marked for display.
            result.AddDirtyRect(new System.Windows.Int32Rect(0, 0, width, height));

            result.Unlock();
            return result;
        }
    }
}
