using System.Threading.Tasks;

namespace postpromaker
{
    public class SubscriptionResponse
    {
        public bool Success { get; set; }
        public bool IsPaid { get; set; }
    }

    public static class PaymentConexion
    {
        /// <summary>
        /// Posts {"userId"} to check-subscription.php. Success is false when the request fails.
        /// </summary>
        public static Task<SubscriptionResponse> CheckSubscriptionAsync(string userId)
        {
            return BackendConexion.PostAsync<SubscriptionResponse>("check-subscription.php", new { userId });
        }
    }
}
