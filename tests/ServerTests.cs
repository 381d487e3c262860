/*
 * Starts the whole web application in memory through WebApplicationFactory<Program>. IClassFixture
 * shares one host across this class's tests. The tests check that the pages and log files exist,
 * that the Alpaca management endpoints return the expected values inside their JSON envelope, and
 * that the setup routes redirect.
 */
using Jalrobex.FocuserManager;
using Microsoft.AspNetCore.Mvc.Testing;

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace TCF_S.Tests
{
    public class ServerTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly HttpClient client;

        public ServerTests(WebApplicationFactory<Program> factory)
        {
            // Auto-redirect is off so that a 302 response and its Location header reach the test
            // unchanged.
            client = factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        }

        private async Task<JsonElement> GetValue(string path)
        {
            using JsonDocument document = JsonDocument.Parse(await client.GetStringAsync(path));
            // Every management response wraps its payload; an ErrorNumber of 0 means success.
            Assert.Equal(0, document.RootElement.GetProperty("ErrorNumber").GetInt32());
            // Clone is needed because the parsed document, and every element tied to it, is
            // disposed when the method returns.
            return document.RootElement.GetProperty("Value").Clone();
        }

        [Fact]
        public async Task StartsAndServesThePagesAndLogs()
        {
            string page = await client.GetStringAsync("/focuser/0");
            Assert.Contains("_framework/blazor.server.js", page);
            // Starting the host creates focuser 0.
            Assert.Contains(0, DeviceInstanceManager.Focusers.Keys);
            // HOME points at the temporary folder chosen by Setup, so the logs are looked for
            // there.
            string logs = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Contoso", "Logs", "TCF-S");
            Assert.NotEmpty(Directory.GetFiles(logs, "TCF-S-*.log"));
        }

        [Fact]
        public async Task ApiVersionsIsOne()
        {
            Assert.Equal("[1]", (await GetValue("/management/apiversions")).GetRawText());
        }

        [Fact]
        public async Task DescriptionNamesTheServer()
        {
            JsonElement value = await GetValue("/management/v1/description");
            Assert.Equal("TCF-S Server", value.GetProperty("ServerName").GetString());
            Assert.Equal("Jalrobex, Inc.", value.GetProperty("Manufacturer").GetString());
            Assert.False(string.IsNullOrEmpty(value.GetProperty("ManufacturerVersion").GetString()));
            // Location reports the host machine's name.
            Assert.Equal(Environment.MachineName, value.GetProperty("Location").GetString());
        }

        [Fact]
        public async Task ConfiguredDevicesListsEachFocuserUnderItsOwnName()
        {
            int added = DeviceInstanceManager.AddNewInstance();
            try
            {
                JsonElement[] devices = (await GetValue("/management/v1/configureddevices")).EnumerateArray().ToArray();
                // The first focuser keeps the bare name, and each added one gets " - " and its
                // number appended.
                Assert.Equal(new[] { "TCF-S", "TCF-S - " + added }, devices.Select(d => d.GetProperty("DeviceName").GetString()));
                Assert.All(devices, d => Assert.Equal("Focuser", d.GetProperty("DeviceType").GetString()));
                Assert.Equal(new[] { 0, added }, devices.Select(d => d.GetProperty("DeviceNumber").GetInt32()));
                // UniqueID carries the instance's InstanceUUID.
                Assert.Equal(DeviceInstanceManager.GetFocuser(added).InstanceUUID, devices[1].GetProperty("UniqueID").GetString());
            }
            finally
            {
                DeviceInstanceManager.RemoveInstance(added);
            }
        }

        [Theory]
        [InlineData("/", "focuser/0")]
        [InlineData("/setup/v1/focuser/1/setup", "/focuser/1")]
        public async Task SetupRedirectsToTheFocuserPage(string path, string location)
        {
            HttpResponseMessage response = await client.GetAsync(path);
            // Found is status 302; the root redirects to the relative "focuser/0", and the setup
            // path carries its number into "/focuser/1".
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Equal(location, response.Headers.Location.OriginalString);
        }
    }
}
