using System.Threading.Tasks;

namespace postpromaker
{
    /// <summary>
    /// The signed-in user as login.php returns it. Avatar is an absolute image URI or empty.
    /// </summary>
    public class UserData
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
        public string? Avatar { get; set; }
    }

    public class LoginResponse
    {
        public bool Success { get; set; }
        public UserData? UserData { get; set; }
    }

    public static class LoginConexion
    {
        /// <summary>
        /// Posts {"email","password"} to login.php. Success is false for wrong credentials and for
        /// any failure of the request.
        /// </summary>
        public static Task<LoginResponse> LoginAsync(string email, string password)
        {
            return BackendConexion.PostAsync<LoginResponse>("login.php", new { email, password });
        }
    }
}
