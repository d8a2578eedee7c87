using System.Windows;
using System.Windows.Controls;

namespace postpromaker
{
    /// <summary>
    /// Lógica de interacción para panel_inferior.xaml
    /// </summary>
    public partial class panel_inferior : UserControl
    {
        /// <summary>
        /// The control holds only an empty grid and has no behaviour of its own.
        /// </summary>
        public panel_inferior()
        {
            InitializeComponent();
        }
    }
}
