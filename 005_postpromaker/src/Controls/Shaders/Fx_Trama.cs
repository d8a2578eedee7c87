using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace postpromaker.Controls.Shaders
{
    // Clase que se encargará de producir el efecto de trama luminosa. Output resultado sin blur.
    public static class Fx_Trama
    {
        /// <summary>
        /// Screen blend, 1-(1-a)(1-b), per channel; the result is never darker than either input.
        /// </summary>
        public static BitmapSource ApplyLightenBlendEffect(BitmapSource baseBitmap, BitmapSource blendBitmap)
        {
            if (baseBitmap == null || blendBitmap == null)
            {
                // Unlike the other effects, this returns null on a missing input, so callers must
                // check.
                return null;
            }

            // The loop below reads 4 bytes per pixel in B, G, R, A order, so any other format is
            // converted first.
            if (baseBitmap.Format != PixelFormats.Bgra32)
            {
                baseBitmap = new FormatConvertedBitmap(baseBitmap, PixelFormats.Bgra32, null, 0);
            }
            if (blendBitmap.Format != PixelFormats.Bgra32)
            {
                blendBitmap = new FormatConvertedBitmap(blendBitmap, PixelFormats.Bgra32, null, 0);
            }

            // Convertir las imágenes a arreglos de bytes
            int width = baseBitmap.PixelWidth;
            int height = baseBitmap.PixelHeight;
            // The size comes from the base image only; the blend image is read with the same
            // stride and height.
            int stride = width * 4; // 4 bytes por píxel

            byte[] baseBitmapData = new byte[height * stride];
            baseBitmap.CopyPixels(baseBitmapData, stride, 0);

            byte[] effectBitmapData = new byte[height * stride];
            blendBitmap.CopyPixels(effectBitmapData, stride, 0);

            byte[] resultBitmapData = new byte[height * stride];

            // Aplicar el efecto píxel por píxel
            for (int i = 0; i < resultBitmapData.Length; i += 4)
            {
                // Calcular valores normalizados (0-1) para cada canal
                double baseR = baseBitmapData[i + 2] / 255.0;
                double baseG = baseBitmapData[i + 1] / 255.0;
                double baseB = baseBitmapData[i + 0] / 255.0;

                double effectR = effectBitmapData[i + 2] / 255.0;
                double effectG = effectBitmapData[i + 1] / 255.0;
                double effectB = effectBitmapData[i + 0] / 255.0;

                // Aplicar la mezcla de trama
                double newB = 1 - (1 - baseB) * (1 - effectB);
                double newG = 1 - (1 - baseG) * (1 - effectG);
                double newR = 1 - (1 - baseR) * (1 - effectR);

                // Guardar valores en el resultado
                resultBitmapData[i + 2] = (byte)(newR * 255);
                resultBitmapData[i + 1] = (byte)(newG * 255);
                resultBitmapData[i + 0] = (byte)(newB * 255);
                // Alpha is taken from the base untouched; the blend image's alpha is ignored.
                resultBitmapData[i + 3] = baseBitmapData[i + 3]; // Mantener el canal alpha de la base
            }

            // Crear un WriteableBitmap con los datos del resultado
            var result = new WriteableBitmap(width, height, 
                96, 96, PixelFormats.Bgra32, null);
            result.WritePixels(new System.Windows.Int32Rect(0, 0, width, height), resultBitmapData, stride, 0);

            return result; // Retornar el efecto final
        }
    }
}
