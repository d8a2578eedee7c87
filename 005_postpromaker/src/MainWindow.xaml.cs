/*
 * Main window of a WPF image editor. A picture is opened from a dialog, the Open command, a click
 * on the drop area or a file drop, and kept unchanged in _originalBitmap. Effect plugins are read
 * from DLLs in a Styles folder beside the executable, with one toggle button per effect. Checking
 * a toggle applies that single effect to the right-hand image, always starting from the original.
 * Saving re-renders the original with the chosen effect and encodes it as PNG or JPEG, but only
 * after a login and a positive subscription check; login comes from saved credentials at startup
 * or from the login panel, and both paths end in OnLoginSuccessful.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using postpromaker.Effects;

namespace postpromaker
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set true only in OnLoginSuccessful and reset by logout; saving refuses to run while it
        /// is false.
        /// </summary>
        private bool _isUserLoggedIn = false;
        /// <summary>
        /// True only when the subscription check reported both a successful request and a paid
        /// state; this is the second gate on saving.
        /// </summary>
        private bool _isSubscriptionActive = false;
        /// <summary>
        /// Emptied on logout and each time styles are fetched for a user.
        /// </summary>
        private List<PaidStyle> _purchasedStyles = new List<PaidStyle>();
        /// <summary>
        /// The unmodified, frozen picture; null means no image is open. Handlers use it to choose
        /// between the drop area and the image panel, and every effect is applied to it afresh, so
        /// effects never stack.
        /// </summary>
        private BitmapSource _originalBitmap;
        /// <summary>
        /// Toggle whose effect is currently shown, or null; its Tag holds the IEffect that saving
        /// re-applies, and it is unchecked when another toggle is chosen so only one is active.
        /// </summary>
        private ToggleButton _lastSelectedEffectButton;
        /// <summary>
        /// Path of the open image, set together with _originalBitmap and cleared with it.
        /// </summary>
        private string _currentFilePath;
        /// <summary>
        /// User passed to the last OnLoginSuccessful; its Id is handed to the subscription panel.
        /// </summary>
        private UserData _currentUserData;

        public MainWindow()
        {
            // Must run first, because the named elements used below are created by it.
            InitializeComponent();

            // Declared outside the try so the error message can show the attempted path; it is
            // still null if the failure happens before the path is built.
            string? iconPath = null;

            try
            {
                // The path is built from the assembly's location rather than the working
                // directory, so the icon is found whatever folder the program was started from.
                string? exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                if (string.IsNullOrEmpty(exeDir))
                {
                    throw new InvalidOperationException("No se pudo determinar el directorio del ensamblado.");
                }

                iconPath = Path.Combine(exeDir, "Data", "Icons", "icono.ico");

                if (File.Exists(iconPath))
                {
                    Icon = new BitmapImage(new Uri(iconPath, UriKind.Absolute));
                }
                else
                {
                    // A missing file is thrown so that the same catch reports it; either failure
                    // only shows a message, and the window carries on without an icon.
                    throw new FileNotFoundException("El archivo de icono no fue encontrado en la ruta especificada.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al cargar el icono.\nLa ruta que se intentó usar es:\n{iconPath}\n\nDetalles del error: {ex.Message}", "Error de Icono", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Binding the standard commands lets their usual key gestures (Ctrl+O, Ctrl+S) reach
            // the menu handlers.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, (sender, e) => MainMenu_AbrirClick(sender, e)));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, (sender, e) => MainMenu_GuardarClick(sender, e)));
            ImageDisplayPanel.CloseClick += ImageDisplayPanel_CloseClick;
            ImageDisplayPanel.ShowSuscripcionPanelClick += PanelImagenes_ShowSuscripcionPanelClick;
            SuscripcionPanel.Closed += SuscripcionPanel_Closed;
            // The window starts in the no-image state, with both effect panels showing their
            // placeholders.
            UpdateEffectsPanelVisibility(false);

            LoginPanel.LoginSuccessful += OnLoginSuccessful;

            // Not awaited (async void), so the constructor returns and the window can appear while
            // the autologin request is still running.
            CheckForSavedCredentials();
        }

        /// <summary>
        /// Opening the subscription panel collapses the image panel, so closing it brings back
        /// whichever view matches whether an image is open.
        /// </summary>
        private void SuscripcionPanel_Closed(object? sender, EventArgs? e)
        {
            if (_originalBitmap == null)
            {
                DragAndDropBorder.Visibility = Visibility.Visible;
                ImageDisplayPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                ImageDisplayPanel.Visibility = Visibility.Visible;
                DragAndDropBorder.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Replays saved credentials. On success it takes the same path as a manual login. On
        /// failure it wipes the credentials, so the next start does not retry them, and shows the
        /// login form. With nothing saved it shows the welcome screen.
        /// </summary>
        private async void CheckForSavedCredentials()
        {
            var credentials = CredentialManager.LoadCredentials();
            if (credentials != null)
            {
                LoginResponse? response = await LoginConexion.LoginAsync(credentials.Value.Username, credentials.Value.Password);
                // Both a success flag and non-null user data are required to count as logged in.
                if (response.Success && response.UserData != null)
                {
                    OnLoginSuccessful(response.UserData);
                }
                else
                {
                    CredentialManager.ClearCredentials();
                    MessageBox.Show("El inicio de sesión automático ha fallado. Por favor, ingresa tus credenciales.", "Error de Autologin", MessageBoxButton.OK, MessageBoxImage.Error);
                    LoginPanel.ShowLogin();
                }
            }
            else
            {
                LoginPanel.ShowWelcome();
            }
        }

        /// <summary>
        /// Clears the login and subscription flags, the purchases and the saved credentials, so the
        /// next start shows the welcome screen. _originalBitmap is kept, so the restore below still
        /// resets the right image to it. The effect buttons stay in their panel while it is hidden.
        /// </summary>
        private void MainMenu_LogoutClick(object sender, RoutedEventArgs e)
        {
            _isUserLoggedIn = false;
            _isSubscriptionActive = false;
            _purchasedStyles.Clear();

            CredentialManager.ClearCredentials();

            ImageDisplayPanel.Visibility = Visibility.Collapsed;
            DragAndDropBorder.Visibility = Visibility.Visible;

            UpdateEffectsPanelVisibility(false);
            RestoreOriginalImageAndEffects();

            // Null checks guard named elements before changing them.
            if (UserNameTextBlock != null)
            {
                UserNameTextBlock.Text = "Invitado";
            }
            if (UserAvatarEllipse != null)
            {
                UserAvatarEllipse.Fill = new SolidColorBrush(Colors.Black);
            }

            LoginPanel.ShowWelcome();
        }

        /// <summary>
        /// Shared end point of autologin and manual login; it records the user, hides the login
        /// panel, fills in name and avatar, then loads account-dependent data.
        /// </summary>
        private async void OnLoginSuccessful(UserData userData)
        {
            _currentUserData = userData;

            _isUserLoggedIn = true;
            LoginPanel.Visibility = Visibility.Collapsed;

            if (UserNameTextBlock != null)
            {
                UserNameTextBlock.Text = userData.Name;
            }

            if (UserAvatarEllipse != null && !string.IsNullOrEmpty(userData.Avatar))
            {
                try
                {
                    // Invoke runs the delegate on the window's UI thread and waits for it; if the
                    // caller is already on that thread, the delegate runs directly.
                    this.Dispatcher.Invoke(() =>
                    {
                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        // The avatar must be an absolute URI. A malformed string makes the Uri
                        // constructor throw UriFormatException, which leaves Invoke and lands in
                        // the catch below, giving a gray avatar.
                        bitmapImage.UriSource = new Uri(userData.Avatar, UriKind.Absolute);
                        bitmapImage.EndInit();

                        ImageBrush brush = new ImageBrush();
                        brush.ImageSource = bitmapImage;
                        UserAvatarEllipse.Fill = brush;
                    });
                }
                catch (UriFormatException)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        UserAvatarEllipse.Fill = new SolidColorBrush(Colors.Gray);
                    });
                }
            }
            else
            {
                // With no avatar string, the avatar is shown as plain gray.
                this.Dispatcher.Invoke(() =>
                {
                    UserAvatarEllipse.Fill = new SolidColorBrush(Colors.Gray);
                });
            }

            // The subscription check is awaited first, so its flag is set before effects load. A
            // user with an empty Id gets no subscription check and no effect buttons.
            if (!string.IsNullOrEmpty(userData.Id))
            {
                await CheckPaymentStatus(userData.Id);
                GetPurchasedStyles(userData.Id);
                LoadEffects();
            }
        }

        /// <summary>
        /// Any failed request counts as no subscription, just like an unpaid one; the notice
        /// appears on every login without one, autologin included.
        /// </summary>
        private async Task CheckPaymentStatus(string userId)
        {
            var response = await PaymentConexion.CheckSubscriptionAsync(userId);
            _isSubscriptionActive = response.Success && response.IsPaid;
            if (!_isSubscriptionActive)
            {
                MessageBox.Show("No tienes una suscripción activa. Para guardar los cambios, por favor, adquiere una.", "Suscripción Requerida", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            UpdateProFeaturesUI(_isSubscriptionActive);
        }

        /// <summary>
        /// Resets the purchased-style list for the given user; any exception is reported as a
        /// connection error and the list is left empty.
        /// </summary>
        private void GetPurchasedStyles(string userId)
        {
            try
            {
                _purchasedStyles.Clear();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al obtener los estilos comprados: {ex.Message}", "Error de Conexión", MessageBoxButton.OK, MessageBoxImage.Error);
                _purchasedStyles.Clear();
            }
        }

        private void UpdateProFeaturesUI(bool isPaid)
        {
        }

        /// <summary>
        /// Collapses the image panel (SuscripcionPanel_Closed brings it back) and passes the
        /// current user Id, which is null when nobody is logged in. The save handler also calls
        /// this directly.
        /// </summary>
        private void PanelImagenes_ShowSuscripcionPanelClick(object? sender, RoutedEventArgs? e)
        {
            if (ImageDisplayPanel != null)
            {
                ImageDisplayPanel.Visibility = Visibility.Collapsed;
            }
            if (SuscripcionPanel != null)
            {
                SuscripcionPanel.UserId = _currentUserData?.Id;
                SuscripcionPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Rebuilds the effect list from scratch. It runs after every successful login, so the
        /// panel is cleared first to avoid duplicate buttons. Each exported, concrete class
        /// implementing IEffect becomes one toggle.
        /// </summary>
        private void LoadEffects()
        {
            EstilosContentPanel.Children.Clear();

            string? exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The null-forgiving operator assumes the assembly directory is known, as the
            // constructor also required.
            string stylesFolder = Path.Combine(exeDir!, "Styles");

            if (!Directory.Exists(stylesFolder))
            {
                EstilosPlaceholderText.Text = "Carpeta de estilos no encontrada.";
                EstilosPlaceholderText.Visibility = Visibility.Visible;
                EstilosContentPanel.Visibility = Visibility.Collapsed;
                return;
            }

            // Only DLLs directly inside Styles are scanned, not subfolders.
            var dllFiles = Directory.GetFiles(stylesFolder, "*.dll");
            if (dllFiles.Length == 0)
            {
                EstilosPlaceholderText.Text = "No hay efectos en la carpeta.";
                EstilosPlaceholderText.Visibility = Visibility.Visible;
                EstilosContentPanel.Visibility = Visibility.Collapsed;
                return;
            }

            // Each DLL has its own try, so a bad file is reported and the rest still load; buttons
            // already added from a DLL that fails partway through stay in the panel.
            foreach (var dll in dllFiles)
            {
                try
                {
                    // Loading the same path again after a later login reuses the loaded assembly,
                    // but new effect instances are still created below.
                    var assembly = Assembly.LoadFrom(dll);
                    var types = assembly.GetExportedTypes();
                    foreach (var type in types)
                    {
                        if (typeof(IEffect).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
                        {
                            // Requires a public parameterless constructor; without one, the
                            // exception is caught for the whole DLL.
                            var effect = (IEffect)Activator.CreateInstance(type);

                            // Tag keeps the effect instance so the click handler and the save
                            // handler can recover it from the button.
                            var toggleButton = new ToggleButton
                            {
                                Content = effect.EffectName,
                                Style = FindResource("FlatToggleButton") as Style,
                                Tag = effect,
                                Foreground = Brushes.White
                            };

                            // ToggleButton flips IsChecked before raising Click, so inside the
                            // handler IsChecked already holds the new state.
                            toggleButton.Click += (sender, e) =>
                            {
                                if (_originalBitmap == null)
                                {
                                    return;
                                }

                                if (sender is not ToggleButton selectedButton)
                                {
                                    return;
                                }

                                // Unchecking the previous toggle makes the buttons behave like a
                                // radio group.
                                if (selectedButton != _lastSelectedEffectButton && _lastSelectedEffectButton != null)
                                {
                                    _lastSelectedEffectButton.IsChecked = false;
                                }

                                // The right image is reset to the original before each choice, so
                                // switching effects never layers one on top of another.
                                ImageDisplayPanel.RightImagePanel.Source = _originalBitmap;
                                ImageDisplayPanel.RightImagePanel.Effect = null;
                                PropiedadesContentPanel.Children.Clear();

                                if (selectedButton.IsChecked == true)
                                {
                                    var selectedEffect = selectedButton.Tag as IEffect;
                                    if (selectedEffect == null) return;

                                    // Two kinds of effect exist. A WPF Effect is attached to the
                                    // image control and leaves its source as the original.
                                    // Otherwise ApplyEffect returns a new image that replaces the
                                    // source.
                                    if (selectedEffect.WpfEffect != null)
                                    {
                                        ImageDisplayPanel.RightImagePanel.Effect = selectedEffect.WpfEffect;
                                    }
                                    else
                                    {
                                        ImageSource? effectedImageSource = selectedEffect.ApplyEffect(_originalBitmap);
                                        ImageDisplayPanel.RightImagePanel.Source = effectedImageSource;
                                    }

                                    PropiedadesPlaceholderText.Visibility = Visibility.Collapsed;
                                    PropiedadesContentPanel.Visibility = Visibility.Visible;
                                    // The effect's own settings control is shown; the panel was
                                    // cleared just above, so each click adds it only once.
                                    PropiedadesContentPanel.Children.Add(selectedEffect.EffectControl);
                                    // Remembered so that saving applies this same effect.
                                    _lastSelectedEffectButton = selectedButton;
                                }
                                else
                                {
                                    // Unchecking the active toggle restores the original, clears
                                    // the properties panel and forgets the selection.
                                    RestoreOriginalImageAndEffects();
                                }
                            };
                            EstilosContentPanel.Children.Add(toggleButton);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"No se pudo cargar un efecto desde la DLL: {dll}\nDetalles: {ex.Message}", "Error de Carga de Efectos", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // If no valid effect type produced a button, the placeholder explains that none
            // loaded.
            if (EstilosContentPanel.Children.Count == 0)
            {
                EstilosPlaceholderText.Text = "No se cargaron efectos válidos.";
                EstilosPlaceholderText.Visibility = Visibility.Visible;
                EstilosContentPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                EstilosPlaceholderText.Visibility = Visibility.Collapsed;
                EstilosContentPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Puts the right image back to the untouched original with no effect, unchecks and forgets
        /// the active toggle, and shows the properties placeholder. With no image open, only the
        /// toggle and the properties panel are reset.
        /// </summary>
        private void RestoreOriginalImageAndEffects()
        {
            if (_originalBitmap != null && ImageDisplayPanel.RightImagePanel != null)
            {
                ImageDisplayPanel.RightImagePanel.Source = _originalBitmap;
                ImageDisplayPanel.RightImagePanel.Effect = null;
            }

            if (_lastSelectedEffectButton != null)
            {
                _lastSelectedEffectButton.IsChecked = false;
                _lastSelectedEffectButton = null;
            }

            PropiedadesContentPanel.Children.Clear();
            PropiedadesPlaceholderText.Visibility = Visibility.Visible;
            PropiedadesContentPanel.Visibility = Visibility.Collapsed;
        }

        private void MainMenu_AbrirClick(object sender, RoutedEventArgs e)
        {
            // The first filter offers JPG and PNG; the second allows any file, and LoadImage
            // reports anything it cannot decode.
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "Archivos de imagen (*.jpg;*.png)|*.jpg;*.png|Todos los archivos (*.*)|*.*"
            };
            if (openFileDialog.ShowDialog() == true)
            {
                LoadImage(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// Checks, in order, that an image is open, that a user is logged in and that a
        /// subscription is active; each failure explains itself and redirects to login or to the
        /// subscription panel. Only then is the output built.
        /// </summary>
        private void MainMenu_GuardarClick(object sender, RoutedEventArgs e)
        {
            if (!ImageDisplayPanel.IsImagePanelVisible || _originalBitmap == null)
            {
                MessageBox.Show("No hay ninguna imagen para guardar.", "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!_isUserLoggedIn)
            {
                MessageBox.Show("Debes iniciar sesión para guardar la imagen.", "Iniciar sesión requerido", MessageBoxButton.OK, MessageBoxImage.Information);
                LoginPanel.ShowLogin();
                return;
            }

            if (!_isSubscriptionActive)
            {
                MessageBox.Show("Debes tener una suscripción activa para guardar los cambios.", "Suscripción Requerida", MessageBoxButton.OK, MessageBoxImage.Information);
                PanelImagenes_ShowSuscripcionPanelClick(sender, e);
                return;
            }

            // Read before the dialog opens; null means the original is saved as it is.
            var selectedEffect = _lastSelectedEffectButton?.Tag as IEffect;

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Archivos de imagen (*.jpg;*.png)|*.jpg;*.png|Todos los archivos (*.*)|*.*",
                DefaultExt = ".png"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    BitmapSource finalBitmap = null;

                    if (selectedEffect != null)
                    {
                        if (selectedEffect.WpfEffect != null)
                        {
                            // A shader effect such as blur spreads past the image edges, so the
                            // original is drawn onto a larger canvas with a margin on every side:
                            // 20 units by default, or the blur radius. Example: an 800×600 image
                            // with radius 10 becomes 820×620, with the image drawn at (10,10).
                            double offset = 20;
                            if (selectedEffect.WpfEffect is BlurEffect blurEffect)
                            {
                                offset = blurEffect.Radius;
                            }

                            // The cast truncates. A radius of 2.3 gives 800 + 4.6 = 804.6, which
                            // becomes 804 pixels wide.
                            int width = (int)(_originalBitmap.PixelWidth + offset * 2);
                            int height = (int)(_originalBitmap.PixelHeight + offset * 2);

                            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(
                                width, height, 96, 96, PixelFormats.Pbgra32);

                            DrawingVisual drawingVisual = new DrawingVisual();
                            // The surrounding margin stays transparent, because the Pbgra32 target
                            // starts transparent and only the image is drawn.
                            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                            {
                                // At 96 DPI one unit is one pixel, so the image is drawn at its
                                // pixel width and height whatever DPI the file has, placed inside
                                // the margin so the effect has room to spread on all four sides.
                                drawingContext.DrawImage(_originalBitmap, new Rect(offset, offset, _originalBitmap.PixelWidth, _originalBitmap.PixelHeight));
                            }

                            // The effect is set on the visual rather than drawn, and Render
                            // applies it while rasterizing.
                            drawingVisual.Effect = selectedEffect.WpfEffect;
                            renderTargetBitmap.Render(drawingVisual);

                            finalBitmap = renderTargetBitmap;
                        }
                        else
                        {
                            // If ApplyEffect returns something other than a BitmapSource, the cast
                            // gives null and the check below reports it.
                            finalBitmap = selectedEffect.ApplyEffect(_originalBitmap) as BitmapSource;
                        }
                    }
                    else
                    {
                        finalBitmap = _originalBitmap;
                    }

                    if (finalBitmap == null)
                    {
                        MessageBox.Show("No se pudo obtener la imagen para guardar.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // The extension is lower-cased so ".JPG" matches too. Any other extension is
                    // written as PNG; if the user typed none, DefaultExt supplies ".png".
                    string extension = Path.GetExtension(saveFileDialog.FileName).ToLower();
                    BitmapEncoder encoder;

                    if (extension == ".jpg" || extension == ".jpeg")
                    {
                        // 100 is the highest JPEG quality level.
                        encoder = new JpegBitmapEncoder { QualityLevel = 100 };
                    }
                    else
                    {
                        encoder = new PngBitmapEncoder();
                    }

                    encoder.Frames.Add(BitmapFrame.Create(finalBitmap));

                    // FileMode.Create overwrites an existing file of the same name.
                    using (FileStream fileStream = new FileStream(saveFileDialog.FileName, FileMode.Create))
                    {
                        encoder.Save(fileStream);
                    }

                    // Reached only after the encoder wrote the file without throwing.
                    ShowSaveConfirmation();
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error al guardar la imagen: {ex.Message}", "Error de Guardado", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void MainMenu_SalirClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MainMenu_AcercaDeClick(object sender, RoutedEventArgs e)
        {
            // Owner keeps the About window centred on and above this one while it is modal.
            AboutWindow about = new AboutWindow
            {
                Owner = this
            };
            about.ShowDialog();
        }

        /// <summary>
        /// Only the first dropped path is used. File.Exists filters out folders, and a non-image
        /// file fails inside LoadImage with a message.
        /// </summary>
        private void MainGrid_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files != null && files.Length > 0)
                {
                    string filePath = files[0];
                    if (File.Exists(filePath))
                    {
                        LoadImage(filePath);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the copy cursor only while files are being dragged.
        /// </summary>
        private void MainGrid_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Clicking the empty drop area opens the same dialog as the menu.
        /// </summary>
        private void DragAndDropGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainMenu_AbrirClick(sender, e);
        }

        /// <summary>
        /// DragOver repeats the same test, so the cursor stays correct while the drag moves over
        /// the grid.
        /// </summary>
        private void MainGrid_DragOver(object sender, DragEventArgs e)
        {
            MainGrid_DragEnter(sender, e);
        }

        /// <summary>
        /// Decodes the file, makes it the new original, switches the view to the image panel and
        /// clears any previous effect. On failure a message is shown and the earlier image state is
        /// left as it was.
        /// </summary>
        private void LoadImage(string filePath)
        {
            try
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri(filePath);
                // OnLoad reads the whole file during EndInit, so decode errors surface inside this
                // try and the file is not kept open afterwards.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                // Freezing makes the bitmap read-only and usable from other threads.
                bitmapImage.Freeze();

                _originalBitmap = bitmapImage;
                _currentFilePath = filePath;

                string fileName = Path.GetFileName(filePath);
                long fileSize = new FileInfo(filePath).Length;

                DragAndDropBorder.Visibility = Visibility.Collapsed;
                ImageDisplayPanel.Visibility = Visibility.Visible;
                ImageDisplayPanel.SetImageSource(bitmapImage, fileName, fileSize);
                MainMenu_Guardar.IsEnabled = true;
                UpdateEffectsPanelVisibility(true);
                // Called last, so the right panel shows the new image and any toggle left over
                // from the previous image is unchecked.
                RestoreOriginalImageAndEffects();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al cargar la imagen: {ex.Message}", "Error de Carga", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Forgets the image and its path, disables Save, returns to the drop area and resets both
        /// effect panels.
        /// </summary>
        private void ImageDisplayPanel_CloseClick(object? sender, RoutedEventArgs? e)
        {
            _originalBitmap = null;
            _currentFilePath = null;
            MainMenu_Guardar.IsEnabled = false;
            DragAndDropBorder.Visibility = Visibility.Visible;
            ImageDisplayPanel.Visibility = Visibility.Collapsed;
            UpdateEffectsPanelVisibility(false);
            RestoreOriginalImageAndEffects();
        }

        /// <summary>
        /// With an image, the style buttons are shown and the properties panel waits for a choice;
        /// without one, both panels show placeholders.
        /// </summary>
        private void UpdateEffectsPanelVisibility(bool imageLoaded)
        {
            if (imageLoaded)
            {
                EstilosPlaceholderText.Visibility = Visibility.Collapsed;
                EstilosContentPanel.Visibility = Visibility.Visible;
                PropiedadesPlaceholderText.Visibility = Visibility.Visible;
                PropiedadesContentPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                EstilosPlaceholderText.Visibility = Visibility.Visible;
                EstilosContentPanel.Visibility = Visibility.Collapsed;
                PropiedadesPlaceholderText.Visibility = Visibility.Visible;
                PropiedadesContentPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the saved banner for 1.5 seconds. The timer stops itself on its first tick, so it
        /// fires only once.
        /// </summary>
        private void ShowSaveConfirmation()
        {
            SaveConfirmationPanel.Visibility = Visibility.Visible;
            SaveConfirmationPanel.Opacity = 1;

            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1.5);
            timer.Tick += (sender, e) =>
            {
                timer.Stop();

                SaveConfirmationPanel.Opacity = 0;
                SaveConfirmationPanel.Visibility = Visibility.Collapsed;
            };
            timer.Start();
        }

        private void MainMenu_LoginClick(object sender, RoutedEventArgs e)
        {
            // Opens the login form inside the login panel.
            LoginPanel.ShowLogin();
        }

        private void MainMenu_RegistroClick(object sender, RoutedEventArgs e)
        {
            // Opens the registration form inside the login panel.
            LoginPanel.ShowRegister();
        }
    }
}
