/*
 * Requires one method, MostrarImagen, which accepts a WPF Image control.
 */
using System.Windows.Controls;

namespace postpromaker.Effects
{
    public interface IStyleControl
    {
        void MostrarImagen(Image image);
    }
}
