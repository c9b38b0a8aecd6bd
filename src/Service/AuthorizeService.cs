/*
 * Keeps the current license in a static field and talks to the licensing server over HTTP.
 * Initialize starts from the free license and, if an encrypted license.dat exists, asks the server
 * to verify its key. Activate, verify and unbind all go through Post, and success is handled by
 * Keep, which updates both the field and the file. The license file path depends on
 * AppDataDirectoryService, so its Initialize must run first.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OctoIsBusyApp.Core;
using OctoIsBusyApp.Entity;
using OctoIsBusyApp.Util;

namespace OctoIsBusyApp.Service
{
    /// <summary>
    /// 会员授权服务：许可证的激活、校验、解绑，订单与版本检查都由 AppConf.SERVICE_URL 的服务端完成
    /// </summary>
    public class AuthorizeService
    {
        /// <summary>
        /// One client is shared by all calls; a request over 15 seconds throws, and Post turns that
        /// into an Error response.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        /// <summary>
        /// 当前授权；未激活时为免费授权
        /// </summary>
        private static Authorize authorize;

        /// <summary>
        /// 读取保存的许可证并交服务端校验，未通过则删除
        /// </summary>
        public static void Initialize()
        {
            // Set before any check, so every early return or failed verification leaves the free
            // license in place.
            authorize = GetFreeAuthorize();
            if (!File.Exists(GetLicenseFile()))
            {
                return;
            }
            // The file holds the AES-encrypted JSON of an Authorize object, as written by Keep.
            var stored = JsonConvert.DeserializeObject<Authorize>(AesUtil.AesDecrypt(File.ReadAllText(GetLicenseFile())));
            // Only the stored key is sent; the server's reply, not the stored fields, becomes the
            // new license.
            var verifyRsp = Post("/api/client/verify", new JObject { ["licenseKey"] = stored.LicenseKey });
            if (verifyRsp.Code == BaseResponse<JObject>.CODE_SUCCESS)
            {
                // Keep rewrites license.dat with the server's data and a fresh LastCheckTime.
                Keep(verifyRsp.Data);
            }
            else
            {
                // Any reply whose code is not CODE_SUCCESS removes the saved license, so the next
                // start stays free.
                File.Delete(GetLicenseFile());
            }
        }

        /// <summary>
        /// 取得当前授权
        /// </summary>
        public static Authorize GetAuthorize()
        {
            return authorize;
        }

        /// <summary>
        /// 激活许可证，成功时保存服务端返回的授权
        /// </summary>
        public static BaseResponse<JObject> ActivateClient(string licenseKey)
        {
            var activateRsp = Post("/api/client/activate", new JObject { ["licenseKey"] = licenseKey });
            if (activateRsp.Code == BaseResponse<JObject>.CODE_SUCCESS)
            {
                Keep(activateRsp.Data);
            }
            return activateRsp;
        }

        /// <summary>
        /// 解绑当前设备，成功时删除保存的许可证
        /// </summary>
        public static BaseResponse<JObject> Unbind()
        {
            // With the free license LicenseKey is null, so the request carries a null key.
            var unbindRsp = Post("/api/client/unbind", new JObject { ["licenseKey"] = authorize?.LicenseKey });
            if (unbindRsp.Code == BaseResponse<JObject>.CODE_SUCCESS)
            {
                File.Delete(GetLicenseFile());
                // The field is reset as well as the file, so GetAuthorize reports free straight
                // away.
                authorize = GetFreeAuthorize();
            }
            return unbindRsp;
        }

        /// <summary>
        /// 创建订单，Data 含订单号与支付页面
        /// </summary>
        public static BaseResponse<JObject> InitOrder(string payType, string sku)
        {
            return Post("/api/order/create", new JObject { ["payType"] = payType, ["sku"] = sku });
        }

        /// <summary>
        /// 查询订单状态
        /// </summary>
        public static BaseResponse<JObject> CheckPaymentStatus(string orderNo)
        {
            return Post("/api/order/status", new JObject { ["orderNo"] = orderNo });
        }

        /// <summary>
        /// 检查客户端版本，Data 含最新版本与是否需要更新
        /// </summary>
        public static BaseResponse<JObject> CheckClientVersion()
        {
            Version clientVersion = Assembly.GetExecutingAssembly().GetName().Version;
            var version = clientVersion.Major + "." + clientVersion.Minor + "." + clientVersion.Build;
            return Post("/api/client/version", new JObject { ["version"] = version });
        }

        private static Authorize GetFreeAuthorize()
        {
            // MemberType 0 is the free level; the device id still goes along so the server can
            // tell machines apart.
            return new Authorize { MemberType = 0, DeviceId = AppConf.MachineId };
        }

        private static string GetLicenseFile()
        {
            return Path.Combine(AppDataDirectoryService.GetDataDirectory(), "license.dat");
        }

        /// <summary>
        /// 保存服务端返回的授权（加密）并作为当前授权
        /// </summary>
        private static void Keep(JObject data)
        {
            // Missing fields fall back: no memberType gives 0, and a missing or unparsable date
            // gives DateTime.MinValue.
            authorize = new Authorize
            {
                Status = (string)data["status"],
                MemberType = (int?)data["memberType"] ?? 0,
                StartDate = DateTimeUtil.ParseDateTime((string)data["startDate"] ?? "") ?? DateTime.MinValue,
                ExpireDate = DateTimeUtil.ParseDateTime((string)data["expireDate"] ?? "") ?? DateTime.MinValue,
                LastCheckTime = DateTime.Now,
                LicenseKey = (string)data["licenseKey"],
                DeviceId = (string)data["deviceId"],
                AuthrizeChannel = (string)data["authrizeChannel"],
                FeaturesJson = (string)data["featuresJson"],
                ServerMessage = (string)data["serverMessage"]
            };
            File.WriteAllText(GetLicenseFile(), AesUtil.AesEncrypt(JsonConvert.SerializeObject(authorize)));
        }

        /// <summary>
        /// 向服务端发送 JSON（带设备ID），服务端回复 {code, message, data}；无法访问时返回 Error
        /// </summary>
        private static BaseResponse<JObject> Post(string path, JObject body)
        {
            try
            {
                // Added to every request body, replacing any deviceId the caller put there.
                body["deviceId"] = AppConf.MachineId;
                var request = new HttpRequestMessage(HttpMethod.Post, AppConf.SERVICE_URL + path)
                {
                    Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json")
                };
                using (var response = httpClient.Send(request))
                using (var reader = new StreamReader(response.Content.ReadAsStream()))
                {
                    // DateParseHandling.None keeps date fields as raw strings, which Keep then
                    // parses with DateTimeUtil.
                    var json = JsonConvert.DeserializeObject<JObject>(reader.ReadToEnd(), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                    // If data is absent or not an object, Data is null.
                    return new BaseResponse<JObject>((int)json["code"], (string)json["message"]) { Data = json["data"] as JObject };
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a timeout, an unreachable server, invalid JSON or a missing
                // code, becomes an Error response instead of an exception.
                return BaseResponse<JObject>.Error(ex.Message);
            }
        }
    }
}
