/*
 * Describes an effect: its name, a UserControl, a WPF Effect and a method producing an image from
 * a bitmap.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace postpromaker.Effects
{
    public interface IEffect
    {
        string EffectName { get; }
        UserControl EffectControl { get; }
        ImageSource ApplyEffect(BitmapSource originalImage);
        Effect WpfEffect { get; }
    }
}
