/*
 * Checks the sign-in and subscription calls against the StandInBackend fixture. xUnit builds that
 * fixture once for this class, and it sets POSTPROMAKER_BACKEND_URL to its own server before any
 * test runs. BackendConexion reads that variable on every request, so a test can redirect calls
 * just by changing it, as the failure test does before putting the fixture's address back.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace postpromaker.Tests
{
    public class BackendTests : IClassFixture<StandInBackend>
    {
        private readonly StandInBackend backend;

        public BackendTests(StandInBackend backend)
        {
            this.backend = backend;
        }

        [Fact]
        public async Task SignInWithAnAccountGivesItsUser()
        {
            LoginResponse response = await LoginConexion.LoginAsync("demo@zalriria.example", "demo1234");

            Assert.True(response.Success);
            Assert.Equal("1", response.UserData?.Id);
            Assert.Equal("Demo", response.UserData?.Name);
            Assert.Equal("", response.UserData?.Avatar);
        }

        [Fact]
        public async Task WrongPasswordIsRefused()
        {
            LoginResponse response = await LoginConexion.LoginAsync("demo@zalriria.example", "otra");

            Assert.False(response.Success);
            Assert.Null(response.UserData);
        }

        [Fact]
        public async Task SubscriptionIsUnpaid()
        {
            SubscriptionResponse response = await PaymentConexion.CheckSubscriptionAsync("1");

            Assert.True(response.Success);
            Assert.False(response.IsPaid);
        }

        [Fact]
        public async Task FailedRequestsGiveSuccessFalseWithoutThrowing()
        {
            // The finally block restores the fixture address, because the other tests in this
            // class read the same process-wide variable on each call.
            try
            {
                // Nothing listens on this port: the connection is refused.
                Environment.SetEnvironmentVariable("POSTPROMAKER_BACKEND_URL", $"http://127.0.0.1:{StandInBackend.FreePort()}/");
                // FreePort releases its port before returning, so this request is refused and
                // PostAsync turns the exception into a new response whose Success is false.
                Assert.False((await LoginConexion.LoginAsync("demo@zalriria.example", "demo1234")).Success);
                Assert.False((await PaymentConexion.CheckSubscriptionAsync("1")).Success);

                // The stand-in answers 404 for a page it doesn't have.
                Environment.SetEnvironmentVariable("POSTPROMAKER_BACKEND_URL", backend.Url + "otra/");
                Assert.False((await LoginConexion.LoginAsync("demo@zalriria.example", "demo1234")).Success);
            }
            finally
            {
                Environment.SetEnvironmentVariable("POSTPROMAKER_BACKEND_URL", backend.Url);
            }
        }
    }
}
