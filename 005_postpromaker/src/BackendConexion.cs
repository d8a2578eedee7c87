using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace postpromaker
{
    /// <summary>
    /// Posts JSON to the PHP backend and reads its JSON answer. The environment variable
    /// POSTPROMAKER_BACKEND_URL, ending in a slash, replaces the default base address, so a run
    /// or a test can point the program at the stand-in backend on this machine.
    /// </summary>
    public static class BackendConexion
    {
        private static readonly HttpClient client = new HttpClient();
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        public static string BaseUrl => Environment.GetEnvironmentVariable("POSTPROMAKER_BACKEND_URL") ?? "https://postpromaker.zalriria.example/";

        /// <summary>
        /// Never throws: a refused connection, a non-success status or an answer that is not the
        /// expected JSON gives a new T, whose Success is false.
        /// </summary>
        public static async Task<T> PostAsync<T>(string page, object body) where T : new()
        {
            try
            {
                var jsonContent = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
                using var response = await client.PostAsync(BaseUrl + page, jsonContent);
                if (!response.IsSuccessStatusCode)
                {
                    return new T();
                }
                return JsonSerializer.Deserialize<T>(await response.Content.ReadAsStringAsync(), jsonOptions) ?? new T();
            }
            catch (Exception)
            {
                return new T();
            }
        }
    }
}
