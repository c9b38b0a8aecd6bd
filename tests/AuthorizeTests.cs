/*
 * Drives AuthorizeService's activation, unbind, stored-licence check, order and version calls
 * against one AuthorizeServer that all tests of the class share. Each test checks both the
 * response codes and the licence record the service keeps afterwards. The constructor runs before
 * every test: it points AppConf at the server and runs Initialize again, so each test starts from
 * the settings App_OnStartup would give. A URL changed by one test is reset by the next
 * constructor, but the server's LatestVersion keeps whatever the last test set.
 */
using Newtonsoft.Json;
using OctoIsBusyApp.Core;
using OctoIsBusyApp.Entity;
using OctoIsBusyApp.Service;
using OctoIsBusyApp.Stubs;
using OctoIsBusyApp.Util;
using Xunit;

namespace OctoIsBusyApp.Tests
{
    /// <summary>
    /// Membership through AuthorizeService, against the stand-in of the maker's server on this
    /// machine, set up as App_OnStartup does.
    /// </summary>
    public class AuthorizeTests
    {
        /// <summary>
        /// Static, so one listener on one free loopback port serves every test; an instance per
        /// test would start a new listener each time.
        /// </summary>
        private static readonly AuthorizeServer server = new AuthorizeServer();

        public AuthorizeTests()
        {
            TestEnvironment.Ensure();
            // Set before Initialize, which the stored-licence test shows contacting the server;
            // setting it here also undoes the port-1 URL of UnreachableServerGivesAnError.
            AppConf.SERVICE_URL = server.Url;
            // The free record's DeviceId is expected to equal this value.
            AppConf.MachineId = HardwareService.GetMachineId();
            AuthorizeService.Initialize();
        }

        [Fact]
        public void RefusedActivationAndUnbindLeaveTheFreeRecord()
        {
            var activateRsp = AuthorizeService.ActivateClient("KEY-1234");
            Assert.Equal((403, "License refused: KEY-1234"), (activateRsp.Code, activateRsp.Message));
            var authorize = AuthorizeService.GetAuthorize();
            // A refused activation must leave the free record of member type 0 in place.
            Assert.Equal((0, AppConf.MachineId), (authorize.MemberType, authorize.DeviceId));

            Assert.Equal(403, AuthorizeService.Unbind().Code);
            Assert.Equal(0, AuthorizeService.GetAuthorize().MemberType);
        }

        [Fact]
        public void StoredLicenceThatTheServerRefusesIsDropped()
        {
            var licenseFile = Path.Combine(AppDataDirectoryService.GetDataDirectory(), "license.dat");
            // Member type 10 differs from the free 0, so the test can tell whether the stored
            // record was kept or dropped; the file is AesUtil-encrypted JSON of an Authorize.
            var stored = new Authorize { MemberType = 10, LicenseKey = "KEY-STORED", DeviceId = AppConf.MachineId };
            File.WriteAllText(licenseFile, AesUtil.AesEncrypt(JsonConvert.SerializeObject(stored)));

            // This second Initialize reads the file just written; the server refuses the stored
            // key, so the service must fall back to type 0 and delete the file.
            AuthorizeService.Initialize();
            Assert.Equal(0, AuthorizeService.GetAuthorize().MemberType);
            Assert.False(File.Exists(licenseFile));
        }

        [Fact]
        public void OrderStaysUnpaidUntilPaid()
        {
            var orderRsp = AuthorizeService.InitOrder("alipay", "pro-year");
            Assert.Equal(200, orderRsp.Code);
            var orderNo = (string)orderRsp.Data["orderNo"];
            Assert.Contains(orderNo, (string)orderRsp.Data["paymentPage"]);
            Assert.Equal("unpaid", (string)AuthorizeService.CheckPaymentStatus(orderNo).Data["state"]);

            // MarkPaid is the only way an order becomes paid here, standing in for the payment
            // arriving.
            server.MarkPaid(orderNo);
            Assert.Equal("paid", (string)AuthorizeService.CheckPaymentStatus(orderNo).Data["state"]);

            // Unknown order numbers give 404 and pay types other than alipay and wechat give 400,
            // both handed through by the service.
            Assert.Equal(404, AuthorizeService.CheckPaymentStatus("no-such-order").Code);
            Assert.Equal(400, AuthorizeService.InitOrder("cash", "pro-year").Code);
        }

        [Fact]
        public void ClientVersionIsComparedWithTheLatest()
        {
            // For both assertions to hold, the client's own version must lie above 0.0.1 and below
            // 99.0.0.
            server.LatestVersion = "99.0.0";
            var versionRsp = AuthorizeService.CheckClientVersion();
            Assert.Equal(("99.0.0", true), ((string)versionRsp.Data["version"], (bool)versionRsp.Data["update"]));

            server.LatestVersion = "0.0.1";
            Assert.False((bool)AuthorizeService.CheckClientVersion().Data["update"]);
        }

        [Fact]
        public void UnreachableServerGivesAnError()
        {
            // Nothing listens on port 1.
            AppConf.SERVICE_URL = "http://127.0.0.1:1";
            var rsp = AuthorizeService.ActivateClient("KEY-1234");
            // With nothing listening, the service makes its own error response with a non-empty
            // message, and InitOrder reports the failure as 500.
            Assert.Equal(BaseResponse<object>.CODE_ERROR, rsp.Code);
            Assert.NotEmpty(rsp.Message);
            Assert.Equal(500, AuthorizeService.InitOrder("alipay", "pro-year").Code);
        }
    }
}
