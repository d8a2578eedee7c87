/*
 * Gives a bitmap a soft, grainy look. The input is converted to Bgra32, and a box-blurred copy is
 * screen-blended over it at 20% opacity. A gray noise field is then soft-light blended on top at
 * 50% opacity. Every stage copies pixels out of a WriteableBitmap back buffer into a managed byte
 * array, changes them there, and copies them into a new bitmap, so no stage changes the bitmap it
 * is given. The effect supplies no settings UI and no WPF shader, only the pixel result of
 * ApplyEffect.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging; // Required for WriteableBitmap and encoders
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using System.Runtime.InteropServices; // Required for Marshal class
using System.Windows;

namespace postpromaker.Effects
{
    public class Anime80sEffect : IEffect
    {
        public string EffectName => "Anime80s";

        public UserControl EffectControl
        {
            // Each get builds a new, empty control, so there are no settings to keep between
            // calls.
            get { return new UserControl(); }
        }
        public ImageSource ApplyEffect(BitmapSource originalImage)
        {
            if (originalImage == null)
            {
                // Return a transparent 1x1 image if the input is null
                return new WriteableBitmap(1, 1, 96, 96, PixelFormats.Bgra32, null);
            }

            // Prepare Bgra32 original image
            WriteableBitmap originalWriteableBitmap;
            // Converting first lets every later stage treat a pixel as four bytes in blue, green,
            // red, alpha order.
            if (originalImage.Format == PixelFormats.Bgra32)
            {
                originalWriteableBitmap = new WriteableBitmap(originalImage);
            }
            else
            {
                originalWriteableBitmap = new WriteableBitmap(new FormatConvertedBitmap(originalImage, PixelFormats.Bgra32, null, 0));
            }

            // Prepare Soft light blur image
            WriteableBitmap softLightWriteableBitmap = new WriteableBitmap(originalWriteableBitmap);
            // A radius of 15 makes each pass average up to 31 samples per pixel.
            softLightWriteableBitmap = ApplyFastBlur(softLightWriteableBitmap, 15);

            // Prepare noise image
            WriteableBitmap noiseWriteableBitmap = GenerateCoarseNoise(originalWriteableBitmap.PixelWidth, originalWriteableBitmap.PixelHeight, 30);

            // Blend soft light blur image with original
            WriteableBitmap withSoftLight = BlendImages(originalWriteableBitmap, softLightWriteableBitmap, 0.2);

            // Blend noise image
            return BlendWithSoftLight(withSoftLight, noiseWriteableBitmap, 0.5);
        }

        /// <summary>
        /// Null means no GPU effect is attached, and the visible result comes only from
        /// ApplyEffect.
        /// </summary>
        public Effect WpfEffect => null;

        private WriteableBitmap ApplyFastBlur(WriteableBitmap source, int radius)
        {
            // Create a copy to blur, keeping the original untouched
            WriteableBitmap blurred = new WriteableBitmap(source);

            int width = blurred.PixelWidth;
            int height = blurred.PixelHeight;
            // Computing stride as width times 4 assumes rows in the back buffer carry no padding;
            // the blend and noise methods make the same assumption.
            int stride = width * 4; // BGRA32: 4 bytes per pixel
            byte[] pixels = new byte[stride * height];

            // Read the pixels from the copy's back buffer
            blurred.Lock();
            // The back buffer is only read while the bitmap is locked, so the bytes are copied out
            // before the blur passes run.
            Marshal.Copy(blurred.BackBuffer, pixels, 0, pixels.Length);
            blurred.Unlock();

            // Horizontal blur pass
            pixels = BlurPass(pixels, width, height, stride, radius, true);

            // Vertical blur pass
            pixels = BlurPass(pixels, width, height, stride, radius, false);

            // Apply blurred pixels back to the blurred WriteableBitmap
            blurred.Lock();
            // The blurred bytes replace the copy's contents, and the bitmap handed in stays
            // unchanged.
            Marshal.Copy(pixels, 0, blurred.BackBuffer, pixels.Length);
            blurred.Unlock();

            return blurred;
        }

        /// <summary>
        /// Runs one direction of a separable box blur, and two calls approximate a square box
        /// average. Each pixel is summed again from scratch, with no running total, so the cost
        /// grows with the radius.
        /// </summary>
        private byte[] BlurPass(byte[] pixels, int width, int height, int stride, int radius, bool horizontal)
        {
            byte[] result = new byte[pixels.Length];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    double sumR = 0, sumG = 0, sumB = 0;
                    int count = 0;

                    // Near an edge, samples outside the image are skipped and count shrinks, so
                    // only in-range pixels are averaged. For example, at x = 0 with radius 15,
                    // offsets 0 to 15 give 16 samples when the image is at least 16 wide. Offset 0
                    // is always in range, so count is never zero.
                    for (int offset = -radius; offset <= radius; offset++)
                    {
                        int sampleX = horizontal ? x + offset : x;
                        int sampleY = horizontal ? y : y + offset;

                        // Skip samples outside the image
                        if (sampleX >= 0 && sampleX < width && sampleY >= 0 && sampleY < height)
                        {
                            int index = (sampleY * stride) + (sampleX * 4);
                            sumB += pixels[index];       // Blue
                            sumG += pixels[index + 1];   // Green
                            sumR += pixels[index + 2];   // Red
                            count++;
                        }
                    }

                    int resultIndex = (y * stride) + (x * 4);
                    result[resultIndex] = (byte)(sumB / count);       // Blue
                    result[resultIndex + 1] = (byte)(sumG / count);   // Green
                    result[resultIndex + 2] = (byte)(sumR / count);   // Red
                    // Only the color channels are averaged, and each pixel keeps its own alpha.
                    result[resultIndex + 3] = pixels[resultIndex + 3]; // Preserve original alpha
                }
            }

            return result;
        }

        /// <summary>
        /// Screen blend mixed with the base by opacity. Screen never makes a channel darker than
        /// the base. With base 0.5, blend 0.5 and opacity 0.2, screen gives 0.75, and the mix gives
        /// 0.75 × 0.2 + 0.5 × 0.8 = 0.55, which becomes byte 140.
        /// </summary>
        private WriteableBitmap BlendImages(WriteableBitmap baseImage, WriteableBitmap blendImage, double opacity)
        {
            WriteableBitmap blended = new WriteableBitmap(baseImage);
            blended.Lock();

            int width = baseImage.PixelWidth;
            int height = baseImage.PixelHeight;
            int stride = baseImage.PixelWidth * 4;
            byte[] basePixels = new byte[stride * height];
            // Both buffers are read with the base image's stride and height, so the blend image
            // must be the same size.
            Marshal.Copy(baseImage.BackBuffer, basePixels, 0, basePixels.Length);

            byte[] blendPixels = new byte[stride * height];
            Marshal.Copy(blendImage.BackBuffer, blendPixels, 0, blendPixels.Length);

            byte[] resultPixels = new byte[stride * height];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = (y * stride) + (x * 4);
                    for (int i = 0; i < 3; i++)  // BGR channels
                    {
                        double baseChannel = basePixels[index + i] / 255.0;
                        double blendChannel = blendPixels[index + i] / 255.0;

                        // Screen blend mode
                        double blendedColor = (1 - (1 - baseChannel) * (1 - blendChannel)) * opacity + baseChannel * (1 - opacity);
                        // The value is clamped to 0–255 and then truncated toward zero by the byte
                        // cast.
                        resultPixels[index + i] = (byte)Math.Max(0, Math.Min(255, blendedColor * 255.0));
                    }
                    // Alpha is forced to fully opaque whatever the inputs held.
                    resultPixels[index + 3] = 255; // Alpha channel
                }
            }

            Marshal.Copy(resultPixels, 0, blended.BackBuffer, resultPixels.Length);
            blended.Unlock();
            return blended;
        }

        /// <summary>
        /// Makes gray noise, with the same value in B, G and R, centered on 128. Each call seeds a
        /// new Random, so the grain differs between runs.
        /// </summary>
        private WriteableBitmap GenerateCoarseNoise(int width, int height, int noiseStrength)
        {
            WriteableBitmap noiseBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
            noiseBitmap.Lock();

            int stride = width * 4;
            byte[] noisePixels = new byte[stride * height];
            Random random = new Random();

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = (y * stride) + (x * 4);

                    // The upper bound of Next is exclusive, so adding 1 makes the range symmetric.
                    // With strength 30 the values span 98 to 158, inside 0–255, and the clamp does
                    // not change them.
                    int noiseValue = random.Next(-noiseStrength, noiseStrength + 1);
                    byte noiseColor = (byte)(Math.Max(0, Math.Min(255, 128 + noiseValue)));

                    noisePixels[index] = noiseColor;     // Blue
                    noisePixels[index + 1] = noiseColor; // Green
                    noisePixels[index + 2] = noiseColor; // Red
                    noisePixels[index + 3] = 255;        // Alpha
                }
            }

            Marshal.Copy(noisePixels, 0, noiseBitmap.BackBuffer, noisePixels.Length);
            noiseBitmap.Unlock();

            return noiseBitmap;
        }
        
        // Soft Light blending function
        private WriteableBitmap BlendWithSoftLight(WriteableBitmap baseImage, WriteableBitmap blendImage, double opacity)
        {
            // Soft light darkens where the blend channel is below 0.5 and lightens where it is
            // above. Noise centered on 128 (about 0.502) leaves mid-gray areas nearly unchanged.
            WriteableBitmap blended = new WriteableBitmap(baseImage);
            blended.Lock();

            int width = baseImage.PixelWidth;
            int height = baseImage.PixelHeight;
            int stride = baseImage.PixelWidth * 4;

            byte[] basePixels = new byte[stride * height];
            Marshal.Copy(baseImage.BackBuffer, basePixels, 0, basePixels.Length);

            byte[] blendPixels = new byte[stride * height];
            Marshal.Copy(blendImage.BackBuffer, blendPixels, 0, blendPixels.Length);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = (y * stride) + (x * 4);
                    for (int i = 0; i < 3; i++) // Blue, Green, Red
                    {
                        double baseChannel = basePixels[index + i] / 255.0;
                        double blendChannel = blendPixels[index + i] / 255.0;

                        double resultChannel;

                        // Example: base 0.5 and noise 98 (about 0.384) give 0.5 − 0.231 × 0.25 ≈
                        // 0.442. At opacity 0.5 that becomes about 0.471, or byte 120.
                        if (blendChannel < 0.5)
                        {
                            resultChannel = baseChannel - (1 - 2 * blendChannel) * baseChannel * (1 - baseChannel);
                        }
                        else
                        {
                            // In the lighter branch, the base moves toward the value
                            // SoftLightBlendComponent returns, scaled by how far the blend channel
                            // is above 0.5.
                            resultChannel = baseChannel + (2 * blendChannel - 1) * (SoftLightBlendComponent(baseChannel) - baseChannel);
                        }

                        double blendedValue = resultChannel * opacity + baseChannel * (1 - opacity);
                        // Results are written back into basePixels in place. Each byte is read
                        // before it is overwritten and no other pixel reads it, so this is sound.
                        // Alpha bytes are never touched, so the base alpha carries through.
                        basePixels[index + i] = (byte)Math.Max(0, Math.Min(255, blendedValue * 255));
                    }
                }
            }

            Marshal.Copy(basePixels, 0, blended.BackBuffer, basePixels.Length);
            // This is the bitmap that is shown, so the changed back buffer is marked for display.
            blended.AddDirtyRect(new Int32Rect(0, 0, width, height));
            blended.Unlock();
            return blended;
        }

        // Helper for Soft Light blend mode
        private double SoftLightBlendComponent(double Cb)
        {
            // The polynomial and the square root meet at 0.25, where both give 0.5. This keeps the
            // curve continuous as the base channel crosses that point.
            if (Cb <= 0.25)
                return ((16 * Cb - 12) * Cb + 4) * Cb;
            else
                return Math.Sqrt(Cb);
        }
    }
}
