using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace postpromaker
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();

            // The values are the program assembly's attributes, set in postpromaker.csproj.
            Assembly assembly = Assembly.GetExecutingAssembly();
            ProgramTitle.Text = assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
            ProgramVersion.Text = assembly.GetName().Version?.ToString();
            ProgramAuthor.Text = assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;
            ProgramCopyright.Text = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
        }

        // Cierra la ventana hacia afuera si el clic es en el fondo
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The handler sits on the Window, so a left press bubbling up from any child closes
            // it.
            this.Close();
        }
    }
}
