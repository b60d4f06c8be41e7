using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Ixnetec.Licensing;
using Ixnetec.SignPro.Services.Helpers;
using Ixnetec.SignPro.Services.Licensing;
using Xunit;

namespace SignProServices.Tests
{
    /// <summary>
    /// Licensing behind the validator: no licence string validates, so features come only from the
    /// validator stand-in's test grant; the seat server is a stand-in on this machine that refuses.
    /// </summary>
    [Collection("Licence")]
    public class LicensingTests : IDisposable
    {
        private const string Jwt = "eyJhbGciOiJSUzI1NiJ9.eyJzdWIiOiJ0ZXN0In0.c2lnbmF0dXJl";
        private static readonly string[] AllFeatures = { "SIGNPRO_ACCESS", "SIG_SDK_ENCRYPTION", "SIG_SDK_ISO", "SIGNPRO_API_ACCESS", "BAXTER_ACCESS" };
        private readonly ILicenseService _service = JwtLicenseService.Instance;

        public LicensingTests()
        {
            JwtLicenseService.Instance.ToLiteMode();
        }

        public void Dispose()
        {
            LicenseValidator.Instance.RevokeForTest();
        }

        [Fact]
        public async Task ALicenceStringIsRefusedAndTheModeStays()
        {
            Assert.False(await _service.SetLicenceStringAsync(Jwt));

            Assert.Equal(LicenceStatus.Lite, _service.LicenceStatus);
            Assert.Equal("", _service.LicenceName);
            Assert.Null(_service.LicenceExpiry);
        }

        [Fact]
        public async Task AProductionLicenceWithEveryFeatureGivesTheFullApi()
        {
            DateTime expiry = DateTime.UtcNow.AddDays(30);
            LicenseValidator.Instance.GrantForTest("prod", expiry, 0, AllFeatures);

            Assert.True(await _service.SetLicenceStringAsync(Jwt));

            Assert.Equal((LicenceStatus.FullAPI, CountedLicenceStatus.RegularLicence, Jwt), (_service.LicenceStatus, _service.CountedLicenceStatus, _service.LicenceString));
            Assert.Equal(expiry, _service.LicenceExpiry);
        }

        [Fact]
        public async Task ALapsedOrEvaluationLicenceFallsBackToEvaluation()
        {
            LicenseValidator.Instance.GrantForTest("prod", DateTime.UtcNow.AddDays(-1), 0, AllFeatures);
            Assert.False(await _service.SetLicenceStringAsync(Jwt));
            Assert.Equal(LicenceStatus.Evaluation, _service.LicenceStatus);

            _service.ToLiteMode();
            LicenseValidator.Instance.GrantForTest("eval", DateTime.UtcNow.AddDays(30), 0, AllFeatures);
            Assert.False(await _service.SetLicenceStringAsync(Jwt));
            Assert.Equal(LicenceStatus.Evaluation, _service.LicenceStatus);
        }

        [Fact]
        public async Task ACountedLicenceIsRefusedWhenTheSeatServerRefusesTheMachine()
        {
            MachineIdHelper.SetSystemInfo(new FixedSystemInfo("UUID-1", "SERIAL-1"));
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = $"http://localhost:{port}/seats/";
            var seatServer = new HttpListener();
            seatServer.Prefixes.Add(url);
            seatServer.Start();
            string activation = null;
            Task serving = Task.Run(async () =>
            {
                // Every request is answered with "no seat left".
                while (seatServer.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await seatServer.GetContextAsync(); }
                    catch (Exception) { return; }
                    if (context.Request.HttpMethod == "PUT")
                        activation = context.Request.RawUrl + " " + context.Request.Headers["Authorization"];
                    byte[] body = Encoding.UTF8.GetBytes("{\"code\":2,\"message\":\"No seat left\"}");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            Ixnetec.SignPro.Services.Properties.Settings.Default["SeatsServerUrl"] = url;
            try
            {
                LicenseValidator.Instance.GrantForTest("prod", DateTime.UtcNow.AddDays(30), 5, AllFeatures);

                Assert.False(await _service.SetLicenceStringAsync(Jwt));

                Assert.Equal((LicenceStatus.Lite, CountedLicenceStatus.SeatFull), (_service.LicenceStatus, _service.CountedLicenceStatus));
                Assert.StartsWith("/seats/api/seats/v1/activate?lic_uid=test&machine_id=UUID-1SERIAL-1 OAuth ", activation);
                Assert.Contains("oauth_signature_method=\"HMAC-SHA1\"", activation);
            }
            finally
            {
                Ixnetec.SignPro.Services.Properties.Settings.Default.Reset();
                seatServer.Stop();
                await serving;
            }
        }
    }
}
