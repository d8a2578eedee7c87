using System;
using System.Net.Http;
using System.Text;
using System.Diagnostics; // Necesario para abrir el navegador (Process)
using System.Windows;
using System.Windows.Controls;

namespace postpromaker
{
    /// <summary>
    /// Lógica de interacción para panel_suscripcion.xaml
    /// </summary>
    public partial class PanelSuscripcion : UserControl
    {
        /// <summary>
        /// A single static client is shared across panels and clicks, so connections are reused
        /// instead of opening a new client per purchase.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();
        /// <summary>
        /// The response is expected to be a JSON object with a string "approvalUrl". The address
        /// sits under the backend's base address, which POSTPROMAKER_BACKEND_URL can replace.
        /// </summary>
        private static readonly string BackendCreateOrderUrl = BackendConexion.BaseUrl + "create-order.php";

        // Propiedad para recibir el ID del usuario
        public string UserId { get; set; }

        /// <summary>
        /// Raised after the panel is hidden.
        /// </summary>
        public event EventHandler Closed;

        public PanelSuscripcion()
        {
            InitializeComponent();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            Closed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The button's Tag supplies the plan key sent as planType, for example "standard".
        /// </summary>
        private async void BuyButton_Click(object sender, RoutedEventArgs e)
        {
            var clickedButton = sender as Button;
            if (clickedButton == null) return;

            var planType = clickedButton.Tag as string;

            try
            {
                // Deshabilitar el botón para evitar múltiples clics mientras se procesa
                clickedButton.IsEnabled = false;

                // This check sits inside the try so the finally block also runs on this early
                // return.
                if (string.IsNullOrEmpty(this.UserId))
                {
                    MessageBox.Show("Error: ID de usuario no encontrado. Por favor, reinicia la aplicación.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    clickedButton.IsEnabled = true;
                    return;
                }

                // 1. Preparar la llamada a tu backend PHP
                var orderRequest = new
                {
                    planType = planType,
                    userId = this.UserId
                };
                // With default options the anonymous type keeps its property names, giving
                // {"planType":"premium","userId":"42"} for UserId "42".
                var jsonContent = new StringContent(System.Text.Json.JsonSerializer.Serialize(orderRequest), Encoding.UTF8, "application/json");

                // 2. Hacer la llamada a create-order.php
                var response1 = await client.PostAsync(BackendCreateOrderUrl, jsonContent);

                // 3. Procesar la respuesta
                response1.EnsureSuccessStatusCode(); // Si hay un error, esto salta al catch

                // 4. Obtener la URL de aprobación y abrir el navegador
                var json = await response1.Content.ReadAsStringAsync();
                // A body that is not JSON throws JsonException. A JSON value that is not an object
                // makes TryGetProperty throw InvalidOperationException, which reaches the general
                // catch.
                var responseJson = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(json);

                // A missing property and a non-string value such as null are both rejected.
                if (responseJson.TryGetProperty("approvalUrl", out var approvalUrlElement) &&
                    approvalUrlElement.ValueKind == System.Text.Json.JsonValueKind.String)
                {
                    var approvalUrl = approvalUrlElement.GetString();
                    if (!string.IsNullOrEmpty(approvalUrl))
                    {
                        // Abrimos la URL que nos devolvió PayPal en el navegador por defecto del usuario
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(approvalUrl) { UseShellExecute = true });
                                       
                        // Informamos al usuario qué debe hacer
                        MessageBox.Show("Se ha abierto su navegador para completar el pago. Por favor, siga las instrucciones de PayPal.",
                                        "Pago en Curso",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information);
                    }
                    else
                    {
                        throw new InvalidOperationException("La URL de aprobación es nula o vacía.");
                    }
                }
                else
                {
                    // Both thrown errors end in the general catch, which shows their message.
                    throw new InvalidOperationException("La URL de aprobación no se encontró en la respuesta del servidor.");
                }
            }
            catch (HttpRequestException httpEx)
            {
                // A non-success status from EnsureSuccessStatusCode also arrives here, as does a
                // network failure.
                MessageBox.Show("Ocurrió un error de conexión: " + httpEx.Message, "Error de Conexión", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (System.Text.Json.JsonException jsonEx)
            {
                MessageBox.Show("Error al procesar la respuesta del servidor: " + jsonEx.Message, "Error de Datos", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocurrió un error inesperado: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Siempre reactivar el botón al final, pase lo que pase
                clickedButton.IsEnabled = true;
            }
        }
    }
}
