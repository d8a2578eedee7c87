/*
 * Builds the panel's list of effect buttons by scanning a Styles folder beside the executable for
 * DLLs, loading each one and creating one instance of every public concrete class that implements
 * IEffect. Each instance becomes a ToggleButton's label source and Tag, and clicking the button
 * raises EffectSelected with that same instance and the button. LoadEffects clears earlier buttons
 * first, and shows the placeholder text instead of the list when nothing loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace postpromaker
{
    public partial class EffectsPanel : UserControl
    {
        /// <summary>
        /// Raised on each button click; subscribers get the effect instance tied to that button
        /// plus the clicked ToggleButton.
        /// </summary>
        public event EventHandler<EffectSelectedEventArgs>? EffectSelected;

        public EffectsPanel()
        {
            InitializeComponent();
        }
        public void LoadEffects(bool isSubscriptionActive, List<PaidStyle> purchasedStyles)
        {
            // Clearing first keeps buttons from a previous call from piling up.
            EstilosContentPanel.Children.Clear();

            // Resolved against the application's base directory, not the current working
            // directory.
            string carpetaEstilos = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Styles");

            if (!Directory.Exists(carpetaEstilos))
            {
                EstilosPlaceholderText.Text = "Carpeta de estilos no encontrada.";
                EstilosPlaceholderText.Visibility = Visibility.Visible;
                EstilosContentPanel.Visibility = Visibility.Collapsed;
                return;
            }

            string[] archivosDLL = Directory.GetFiles(carpetaEstilos, "*.dll");
            if (archivosDLL.Length == 0)
            {
                EstilosPlaceholderText.Text = "No hay efectos en la carpeta.";
                EstilosPlaceholderText.Visibility = Visibility.Visible;
                EstilosContentPanel.Visibility = Visibility.Collapsed;
                return;
            }

            // A failure in one DLL, such as a load error or a throwing constructor, shows a
            // message and moves on to the next file; buttons already added from earlier types in
            // that DLL stay.
            foreach (string archivo in archivosDLL)
            {
                try
                {
                    Assembly assembly = Assembly.LoadFrom(archivo);
                    foreach (Type type in assembly.GetExportedTypes())
                    {
                        // Interfaces and abstract classes can't be created by Activator, so only
                        // concrete classes pass; the type also needs a public parameterless
                        // constructor, or CreateInstance throws into the catch below.
                        if (typeof(postpromaker.Effects.IEffect).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
                        {
                            // Instanciamos el efecto una sola vez y lo guardamos en una variable.
                            // Le decimos al compilador que es seguro que no será null.
                            postpromaker.Effects.IEffect effectInstance = (postpromaker.Effects.IEffect)Activator.CreateInstance(type)!;

                            ToggleButton newButton = new ToggleButton
                            {
                                Content = effectInstance.EffectName,
                                Style = this.FindResource("FlatToggleButton") as Style,
                                Tag = effectInstance, // <-- Le pasamos la MISMA instancia al botón.
                                Foreground = Brushes.White
                            };

                            // The lambda captures effectInstance, so every click hands out that
                            // one object rather than a new instance.
                            newButton.Click += (sender, e) => {
                                if (sender is ToggleButton clickedButton)
                                {
                                    // Y también usamos la MISMA instancia para el evento.
                                    EffectSelected?.Invoke(this, new EffectSelectedEventArgs(effectInstance, clickedButton));
                                }
                            };

                            EstilosContentPanel.Children.Add(newButton);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"No se pudo cargar un efecto desde la DLL: {archivo}\nDetalles: {ex.Message}", "Error de Carga de Efectos", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // Counting buttons rather than DLLs covers the case where files exist but none exports
            // a usable effect.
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
    }
}
