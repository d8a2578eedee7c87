using System;
using System.Windows.Controls.Primitives;
using postpromaker.Effects;

namespace postpromaker
{
    /// <summary>
    /// Carries the chosen effect and the button clicked for it, whose IsChecked tells whether the
    /// style was turned on or off.
    /// </summary>
    public class EffectSelectedEventArgs : EventArgs
    {
        public IEffect Effect { get; }
        public ToggleButton Button { get; }

        public EffectSelectedEventArgs(IEffect effect, ToggleButton button)
        {
            Effect = effect;
            Button = button;
        }
    }
}
