/*
 * Drives a login overlay that switches between a welcome view and a form area. The form area's
 * DataTemplate is chosen by putting a LoginViewModel or a RegisterViewModel into
 * FormContentControl. Because the form's controls come from that template, the handlers look them
 * up by name in the visual tree instead of through fields, and they get null when the template is
 * not built yet. Login checks the input locally, awaits LoginConexion.LoginAsync, and on success
 * saves the credentials and raises LoginSuccessful when a user name came back. It then closes
 * through the close button's handler, so CloseClick fires.
 */
using Microsoft.VisualBasic;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using static System.Net.Mime.MediaTypeNames;

namespace postpromaker
{
    /// <summary>
    /// Lógica de interacción para panel_login.xaml
    /// </summary>
    public partial class PanelLogin : UserControl
    {
        /// <summary>
        /// Raised after the panel has collapsed itself, whether it was closed by the button, by
        /// continuing as guest or after a successful login.
        /// </summary>
        public event RoutedEventHandler CloseClick;
        /// <summary>
        /// Carries the user data from the login result; it is not raised when the login succeeds
        /// but that data is null or has an empty name.
        /// </summary>
        public event Action<UserData> LoginSuccessful;
        public PanelLogin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the control itself visible as well as the welcome part, so it can be called while
        /// the whole panel is collapsed.
        /// </summary>
        public void ShowWelcome()
        {
            this.Visibility = Visibility.Visible;
            WelcomePanel.Visibility = Visibility.Visible;
            FormPanel.Visibility = Visibility.Collapsed;
        }

        public void ShowLogin()
        {
            this.Visibility = Visibility.Visible;
            WelcomePanel.Visibility = Visibility.Collapsed;
            FormPanel.Visibility = Visibility.Visible;
            FormContentControl.Content = new LoginViewModel();
            SetFocusOnFirstInput();
        }

        public void ShowRegister()
        {
            this.Visibility = Visibility.Visible;
            WelcomePanel.Visibility = Visibility.Collapsed;
            FormPanel.Visibility = Visibility.Visible;
            FormContentControl.Content = new RegisterViewModel();
            SetFocusOnFirstInput();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            CloseClick?.Invoke(this, e);
        }

        /// <summary>
        /// Same as ShowLogin except for the panel's own visibility, which needs no change while its
        /// buttons are being clicked.
        /// </summary>
        private void Login_Click(object sender, RoutedEventArgs e)
        {
            WelcomePanel.Visibility = Visibility.Collapsed;
            FormPanel.Visibility = Visibility.Visible;
            FormContentControl.Content = new LoginViewModel();
            SetFocusOnFirstInput();
        }

        private async void HandleLogin_Click(object sender, RoutedEventArgs e)
        {
            // Looked up on every click because the controls live in the template; any of the three
            // may be null.
            var emailLoginTextBox = FindVisualChild<TextBox>(this.FormContentControl, "EmailLoginTextBox");
            var passwordLoginBox = FindVisualChild<PasswordBox>(this.FormContentControl, "PasswordLoginBox");
            var errorTextBlock = FindVisualChild<TextBlock>(this.FormContentControl, "LoginErrorTextBlock");

            if (errorTextBlock != null)
            {
                errorTextBlock.Text = string.Empty;
                errorTextBlock.Visibility = Visibility.Collapsed;
            }

            // A missing control counts as empty input, so it fails the check below.
            string email = emailLoginTextBox?.Text ?? string.Empty;
            string password = passwordLoginBox?.Password ?? string.Empty;

            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                if (errorTextBlock != null)
                {
                    errorTextBlock.Text = "Por favor, introduce tu email y contraseña.";
                    errorTextBlock.Visibility = Visibility.Visible;

                }
                return;
            }
            // Rejects, before any network call, an address that does not end with the required
            // domain, compared ignoring case.
            if (!email.EndsWith("@zalriria.example", StringComparison.OrdinalIgnoreCase))
            {
                if (errorTextBlock != null)
                {
                    errorTextBlock.Text = "Email o Contraña incorrectos, El email debe ser TuEmail@zalriria.example.";
                    errorTextBlock.Visibility = Visibility.Visible;

                }
                return;
            }

            // The button stays disabled while the request is awaited, so repeated clicks cannot
            // start a second login, and it is enabled again before the result is examined.
            Button loginButton = sender as Button;
            if (loginButton != null) loginButton.IsEnabled = false;

            var result = await LoginConexion.LoginAsync(email, password);

            if (loginButton != null) loginButton.IsEnabled = true;

            if (result.Success)
            {
                // Credentials are saved on any successful result, even when LoginSuccessful is
                // then not raised.
                CredentialManager.SaveCredentials(email, password);
                if (result.UserData != null && !string.IsNullOrEmpty(result.UserData.Name))
                {
                    LoginSuccessful?.Invoke(result.UserData);
                }
                this.CloseButton_Click(this, new RoutedEventArgs());
            }
            else
            {
                if (errorTextBlock != null)
                {
                    errorTextBlock.Text = "El correo o la contraseña son incorrectos.";
                    errorTextBlock.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// No focus call here; SetFocusOnFirstInput would do nothing for the registration form
        /// anyway.
        /// </summary>
        private void Register_Click(object sender, RoutedEventArgs e)
        {
            WelcomePanel.Visibility = Visibility.Collapsed;
            FormPanel.Visibility = Visibility.Visible;
            FormContentControl.Content = new RegisterViewModel();
        }

        /// <summary>
        /// The form's content is left in place; the next Login or Register click replaces it.
        /// </summary>
        private void BackToWelcome_Click(object sender, RoutedEventArgs e)
        {
            FormPanel.Visibility = Visibility.Collapsed;
            WelcomePanel.Visibility = Visibility.Visible;
        }

        private void ContinueAsGuest_Click(object sender, RoutedEventArgs e)
        {
            this.CloseButton_Click(this, new RoutedEventArgs());
        }
        private void SetFocusOnFirstInput()
        {
            // Deferred to ContextIdle so the new content's template is in the visual tree by the
            // time the search runs; a direct search right after setting Content could find no text
            // box.
            this.Dispatcher.BeginInvoke(new Action(() => {
                if (this.FormContentControl.Content is LoginViewModel)
                {
                    var emailBox = FindVisualChild<TextBox>(this.FormContentControl, "EmailLoginTextBox");
                    if (emailBox != null)
                    {
                        emailBox.Focus();
                    }
                }
            }
            ), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        { 
            // Opens the link through the shell so the default browser handles it, and marks the
            // event handled so it is not processed further.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        /// <summary>
        /// Searches the visual tree below parent, depth first, for the element of type T with the
        /// given name. Returns null when there is none, for example before the template is applied.
        /// </summary>
        private static T? FindVisualChild<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            // Each child is checked and then searched fully before its next sibling, so with
            // duplicate names the first match in that order is returned.
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is T element && element.Name == name)
                {
                    return element;
                }
                T? found = FindVisualChild<T>(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Content of FormContentControl that selects the login form's DataTemplate.
    /// </summary>
    public class LoginViewModel
    {
    }

    /// <summary>
    /// Content of FormContentControl that selects the registration form's DataTemplate.
    /// </summary>
    public class RegisterViewModel
    {
    }
}
