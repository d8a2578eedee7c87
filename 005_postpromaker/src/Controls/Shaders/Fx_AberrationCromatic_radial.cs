using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace postpromaker.Controls.Shaders
{
    /// <summary>
    /// Shifts the red and blue channels sideways in opposite directions by an amount that grows
    /// with distance from the centre, leaving green and alpha in place.
    /// </summary>
    public static class Fx_AberrationCromatic_Radial
    {
        public static BitmapSource ApplyRadialAberration(BitmapSource originalImage, double percentage)
        {
            // Validar que originalImage no sea null
            if (originalImage == null)
            {
                // A null input yields a 1x1 transparent bitmap rather than null, so callers always
                // get a drawable result.
                return new WriteableBitmap(1, 1, 96, 96, PixelFormats.Bgra32, null);
            }

            if (percentage == 0)
            {
                // Zero means no effect, so the same instance is returned with no copy made.
                return originalImage;
            }

            // The loop below reads 4 bytes per pixel in B, G, R, A order, so any other format is
            // converted first.
            if (originalImage.Format != PixelFormats.Bgra32)
            {
                originalImage = new FormatConvertedBitmap(originalImage, PixelFormats.Bgra32, null, 0);
            }

            // Ajustar la intensidad para que sea más sutil a porcentajes bajos
            int smallestDimension = Math.Min(originalImage.PixelWidth, originalImage.PixelHeight);
            // The 1.5 power keeps low values subtle: 50% gives about 0.354 of full strength, 100%
            // gives 1.
            double factorIntensidad = Math.Pow(percentage / 100, 1.5); // Escala exponencial para un control más suave

            // Reducir el desplazamiento máximo al 4% de la dimensión más pequeña (ultra sutil)
            double maxShift = smallestDimension * 0.04 * factorIntensidad;

            // Ajustar a un mínimo de 1 píxel
            maxShift = Math.Max(1, maxShift);

            int width = originalImage.PixelWidth;
            int height = originalImage.PixelHeight;
            // Bgra32 is 4 bytes per pixel; CopyPixels packs the rows with no padding.
            int stride = width * 4; // 4 bytes por píxel (BGRA)

            // Inicializar arreglo de píxeles de origen
            byte[] pixelesOrigen = new byte[height * stride];
            originalImage.CopyPixels(pixelesOrigen, stride, 0);

            // Inicializar arreglo de píxeles de destino
            byte[] pixelesDestino = new byte[height * stride];

            // Centro de la imagen para aplicar efecto radial
            double centerX = width / 2.0;
            double centerY = height / 2.0;

            // Distancia máxima desde cualquier punto hasta el centro (esquina)
            double maxDistance = Math.Sqrt(Math.Pow(width - centerX, 2) + Math.Pow(height - centerY, 2));

            // Recorrer cada píxel para aplicar el efecto
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Índice para el píxel actual
                    int indiceActual = (y * stride) + (x * 4);

                    // Calcular la distancia desde el centro para aplicar mayor aberración en los bordes
                    int shift = (int)(Math.Sqrt(Math.Pow(x - centerX, 2) + Math.Pow(y - centerY, 2)) / maxDistance * maxShift);

                    // Aplicar aberración radial (desplazar más en los bordes)
                    int rXDesplazado = x - shift;
                    // Red samples from the left and blue from the right. Example: a 1000x800 image
                    // at 100% has maxShift 32, so a corner pixel moves up to 32 px each way and
                    // the centre pixel does not move.
                    int bXDesplazado = x + shift;

                    // Asegurar que estamos dentro de los límites (sin envoltura para evitar artefactos)
                    rXDesplazado = Math.Max(0, Math.Min(width - 1, rXDesplazado));
                    // Clamping repeats the edge column instead of wrapping, which would pull in
                    // colour from the opposite side.
                    bXDesplazado = Math.Max(0, Math.Min(width - 1, bXDesplazado));

                    // Índices para los canales desplazados
                    int rIndiceDesplazado = (y * stride) + (rXDesplazado * 4);
                    int bIndiceDesplazado = (y * stride) + (bXDesplazado * 4);

                    // Actualizar los arreglos de píxeles directamente sin crear referencias intermedias
                    pixelesDestino[indiceActual] = pixelesOrigen[bIndiceDesplazado];         // Canal B
                    // Reads always come from the untouched source array, so shifted pixels never
                    // feed into later ones.
                    pixelesDestino[indiceActual + 1] = pixelesOrigen[indiceActual + 1];      // Canal G (sin cambios)
                    pixelesDestino[indiceActual + 2] = pixelesOrigen[rIndiceDesplazado + 2]; // Canal R
                    pixelesDestino[indiceActual + 3] = pixelesOrigen[indiceActual + 3];      // Canal Alpha (sin cambios)
                }
            }

            // Crear bitmap resultado
            WriteableBitmap result = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
            result.WritePixels(new Int32Rect(0, 0, width, height), pixelesDestino, stride, 0);

            return result;
        }
    }
}
