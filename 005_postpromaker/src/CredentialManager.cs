using System;
using System.IO;
using System.Text.Json;

namespace postpromaker
{
    /// <summary>
    /// Keeps the email and password of the last sign-in for the next start, in a JSON file under
    /// the user's application-data folder.
    /// </summary>
    public static class CredentialManager
    {
        private class SavedCredentials
        {
            public string? Username { get; set; }
            public string? Password { get; set; }
        }

        private static string CredentialsPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
            "postpromaker", "credentials.json");

        public static void SaveCredentials(string username, string password)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CredentialsPath)!);
            File.WriteAllText(CredentialsPath, JsonSerializer.Serialize(new SavedCredentials { Username = username, Password = password }));
        }

        /// <summary>
        /// Null when nothing is saved or the file can't be read.
        /// </summary>
        public static (string Username, string Password)? LoadCredentials()
        {
            try
            {
                var saved = JsonSerializer.Deserialize<SavedCredentials>(File.ReadAllText(CredentialsPath));
                if (saved?.Username == null || saved.Password == null)
                {
                    return null;
                }
                return (saved.Username, saved.Password);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException)
            {
                return null;
            }
        }

        public static void ClearCredentials()
        {
            if (File.Exists(CredentialsPath))
            {
                File.Delete(CredentialsPath);
            }
        }
    }
}
