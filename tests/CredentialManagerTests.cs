/*
 * Checks that CredentialManager loads back a saved pair, forgets it after clearing, and treats a
 * corrupt file as nothing saved. xUnit builds a new instance for each test, so each test gets its
 * own empty folder, which Dispose deletes with its contents.
 */
using System;
using System.IO;
using Xunit;

namespace postpromaker.Tests
{
    /// <summary>
    /// The application-data folder is moved to a new temporary folder (XDG_CONFIG_HOME, read on
    /// Linux), so no real saved credentials are touched.
    /// </summary>
    public class CredentialManagerTests : IDisposable
    {
        private readonly string appData = Directory.CreateTempSubdirectory().FullName;

        public CredentialManagerTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        }

        public void Dispose()
        {
            Directory.Delete(appData, true);
        }

        [Fact]
        public void SavedCredentialsLoadBackAndClearedAreGone()
        {
            CredentialManager.SaveCredentials("demo@zalriria.example", "demo1234");
            Assert.Equal(("demo@zalriria.example", "demo1234"), CredentialManager.LoadCredentials());

            CredentialManager.ClearCredentials();
            Assert.Null(CredentialManager.LoadCredentials());
        }

        [Fact]
        public void UnreadableFileLoadsAsNothing()
        {
            CredentialManager.SaveCredentials("demo@zalriria.example", "demo1234");
            // The save creates the postpromaker folder first, and overwriting the file with broken
            // JSON then makes LoadCredentials catch a JsonException and return null.
            File.WriteAllText(Path.Combine(appData, "postpromaker", "credentials.json"), "{roto");

            Assert.Null(CredentialManager.LoadCredentials());
        }
    }
}
