/*
 * Tests the client's request helper and storage classes. ServerTests starts a TimeServer on a free
 * loopback port before each test and disposes of it afterwards. It signs in, reads, starts and
 * stops entries through WebRequest. Because xUnit builds a new class instance for each test, every
 * test begins with a fresh in-memory server. StorageTests round-trips Credentials through JSON and
 * the settings file through Configuration.
 */
using BriveVik.Model;
using BriveVik.Model.Rest;
using BriveVik.Static;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using System.Net.Sockets;
using Xunit;

namespace TimeTracking.Tests
{
    /// <summary>
    /// The view models' calls, made as they make them, against the server stand-in on a loopback port.
    /// </summary>
    public class ServerTests : IAsyncLifetime
    {
        private WebApplication server;
        private string url;

        public async Task InitializeAsync()
        {
            // Port 0 lets the system choose a free port, which server.Urls reports once StartAsync
            // has bound it.
            server = TimeServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await server.StartAsync();
            // The reported address has no trailing slash, so "/api/" is added and each call
            // appends only its action name.
            url = server.Urls.First() + "/api/";
        }

        public async Task DisposeAsync() => await server.DisposeAsync();

        /// <summary>
        /// Signs in as the server's one user with a null token, so no Authorization header is sent;
        /// any other password makes the server answer error 101, which surfaces as a
        /// ResponseException.
        /// </summary>
        private async Task<string> LoginAsync(string password = "geheim")
        {
            LoginData loginData = new LoginData { Email = "anna@example.com", Password = password };
            return (await WebRequest.PostDataAsync<LoginData, TokenResponse, ResponseException>(loginData, url + "auth", Configuration.Timeout, null)).Token;
        }

        /// <summary>
        /// Start and stop both answer with the entry, so both are read as ActiveTimeEntryResponse.
        /// </summary>
        private Task<ActiveTimeEntryResponse> PostAsync(string action, TimeEntryRequest request, string token)
        {
            return WebRequest.PostDataAsync<TimeEntryRequest, ActiveTimeEntryResponse, ResponseException>(request, url + action, Configuration.Timeout, token);
        }

        private Task<ActiveTimeEntryResponse> ActiveTimeEntryAsync(string token)
        {
            return WebRequest.GetDataAsync<ActiveTimeEntryResponse, ResponseException>(url + "activeTimeEntry", Configuration.Timeout, token);
        }

        [Fact]
        public async Task LoginGivesTokenForCategoriesAndCustomers()
        {
            string token = await LoginAsync();
            List<CategoryResponse> categories = await WebRequest.GetListDataAsync<CategoryResponse, ResponseException>(url + "category", Configuration.Timeout, token);
            List<CustomerResponse> customers = await WebRequest.GetListDataAsync<CustomerResponse, ResponseException>(url + "customer", Configuration.Timeout, token);

            // The flags follow the server's category order: the first category cannot be stopped
            // and the other two can.
            Assert.Equal(new[] { false, true, true }, categories.Select(category => category.Stopable));
            Assert.Equal(2, customers[1].Projects.Count);
        }

        [Fact]
        public async Task ErrorAnswersThrowTheServersCodeAndMessage()
        {
            ResponseException wrongPassword = await Assert.ThrowsAsync<ResponseException>(() => LoginAsync("falsch"));
            // Without a token the server's api filter answers error code 100.
            ResponseException withoutToken = await Assert.ThrowsAsync<ResponseException>(() => ActiveTimeEntryAsync(null));

            Assert.Equal((101, "E-Mail-Adresse oder Passwort ist falsch."), (wrongPassword.Errorcode, wrongPassword.ErrorMessage));
            Assert.Equal(100, withoutToken.Errorcode);
        }

        [Fact]
        public async Task NetworkFailureAndTimeoutKeepTheirExceptions()
        {
            // Port 0 gets a free port, and the listener accepts connections without ever replying.
            TcpListener listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            string silent = $"http://127.0.0.1:{((System.Net.IPEndPoint)listener.LocalEndpoint).Port}/";

            // The listener takes the connection but never answers.
            await Assert.ThrowsAsync<TaskCanceledException>(() => WebRequest.GetDataAsync<TokenResponse, ResponseException>(silent, 300, null));
            // Once stopped, the port refuses connections, so the next call fails before any
            // answer, with the full timeout unused.
            listener.Stop();
            await Assert.ThrowsAsync<HttpRequestException>(() => WebRequest.GetDataAsync<TokenResponse, ResponseException>(silent, Configuration.Timeout, null));
        }

        [Fact]
        public async Task StartedEntryRunsUntilStopped()
        {
            string token = await LoginAsync();
            // Category 2 and project 1 both exist in the server's lists.
            TimeEntryRequest request = new TimeEntryRequest { CategoryId = 2, ProjectId = 1, Description = "Webshop" };

            await PostAsync("start", request, token);
            ActiveTimeEntryResponse running = await ActiveTimeEntryAsync(token);
            // The same request is sent again, so stop keeps the entry's category, project and
            // description.
            await PostAsync("stop", request, token);

            Assert.NotNull(running.Id);
            Assert.Equal(2, running.CategoryId);
            // Allows up to ten seconds between the server's start time and this check.
            Assert.InRange(DateTime.Now.Subtract(running.StartDateTime).TotalSeconds, 0, 10);
            // With no running entry the server answers an empty object, so Id deserializes as
            // null.
            Assert.Null((await ActiveTimeEntryAsync(token)).Id);
        }

        [Fact]
        public async Task StoppedEntryIsListedWithItsNames()
        {
            string token = await LoginAsync();
            // Category 3 and project 4 resolve to the names asserted below.
            TimeEntryRequest request = new TimeEntryRequest { CategoryId = 3, ProjectId = 4, Description = "Abstimmung" };

            await PostAsync("start", request, token);
            await PostAsync("stop", request, token);
            // Single holds because this test's fresh server has only the one entry it just
            // stopped.
            TimeEntryResponse entry = Assert.Single(await WebRequest.GetListDataAsync<TimeEntryResponse, ResponseException>(url + "timeEntry", Configuration.Timeout, token));

            Assert.Equal(("Besprechung", "Wartung", "Abstimmung"), (entry.CategoryName, entry.ProjectName, entry.Description));
            // The entry was stopped, so EndDateTime has a value.
            Assert.InRange(entry.EndDateTime.Value.Subtract(entry.StartDateTime).TotalSeconds, 0, 10);
        }

        [Fact]
        public async Task LoginTokenIsRead()
        {
            // The loginToken call needs the bearer token from a fresh sign-in.
            LoginTokenResponse loginTokenResponse = await WebRequest.GetDataAsync<LoginTokenResponse, ResponseException>(url + "loginToken", Configuration.Timeout, await LoginAsync());

            Assert.False(string.IsNullOrEmpty(loginTokenResponse.LoginToken));
        }
    }

    /// <summary>
    /// Tests the local storage without any server.
    /// </summary>
    public class StorageTests
    {
        [Fact]
        public void CredentialsFileHoldsNeitherValueAndDecryptsBack()
        {
            Credentials credentials = new Credentials { Email = "anna@example.com", Password = "geheim" };

            // Each call draws a random IV, so the encrypted text differs from run to run.
            credentials.Encrypt();
            string file = JsonConvert.SerializeObject(credentials);
            Credentials read = JsonConvert.DeserializeObject<Credentials>(file);
            read.Decrypt();

            // Neither plain value may appear anywhere in the serialized JSON.
            Assert.DoesNotContain("anna@example.com", file);
            Assert.DoesNotContain("geheim", file);
            // Decrypting on the same user and machine derives the same key, so both values come
            // back unchanged.
            Assert.Equal(("anna@example.com", "geheim"), (read.Email, read.Password));
        }

        [Fact]
        public void SavedSettingIsReadAtNextStart()
        {
            // The application-data folder lies under XDG_CONFIG_HOME on Linux.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
            // The folder is empty at first, so the default value false is loaded.
            Configuration.TestConfiguration();
            Assert.False(Configuration.UserSettings.StartTrackingOnStartUp);

            Configuration.UserSettings.StartTrackingOnStartUp = true;
            Configuration.SaveUserSettings();
            // Reloading reads the value that was just written instead of the default.
            Configuration.TestConfiguration();

            Assert.True(Configuration.UserSettings.StartTrackingOnStartUp);
        }
    }
}
