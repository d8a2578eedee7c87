using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace postpromaker
{
    /// <summary>
    /// Lógica de interacción para panel_imagenes.xaml
    /// </summary>
    public partial class PanelImagenes : UserControl
    {
        public event RoutedEventHandler? CloseClick;
        public event RoutedEventHandler? ShowSuscripcionPanelClick;

        public PanelImagenes()
        {
            InitializeComponent();
        }

        public bool IsImagePanelVisible => this.Visibility == Visibility.Visible;

        /// <summary>
        /// The left image keeps the original as loaded. The right one, RightImagePanel, starts as
        /// the same image and shows the style preview beside it.
        /// </summary>
        public void SetImageSource(ImageSource image, string fileName, long fileSize)
        {
            LeftImagePanel.Source = image;
            RightImagePanel.Source = image;
            RightImagePanel.Effect = null;
            FileInfoTextBlock.Text = $"{fileName} ({fileSize / 1024.0:0.#} KB)";
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseClick?.Invoke(this, e);
        }

        private void SuscripcionButton_Click(object sender, RoutedEventArgs e)
        {
            ShowSuscripcionPanelClick?.Invoke(this, e);
        }
    }
}
