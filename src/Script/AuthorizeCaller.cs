/*
 * Exposes license, payment and version operations to a COM caller, each returning a JSON string
 * with a numeric code, a message and sometimes a data field. Licensing work is passed to
 * AuthorizeService, while the three public delegate fields link back to the host window and must
 * be assigned before the methods that invoke them run. Activate and Unbind refresh the badge only
 * after the service reports code 200. The version methods combine the running assembly's version
 * with a check made through the service.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OctoIsBusyApp.Core;
using OctoIsBusyApp.Entity;
using OctoIsBusyApp.Service;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Reflection;

namespace OctoIsBusyApp.Script
{
    /// <summary>
    /// ComVisible exposes this class and its public members through COM, which is why every result
    /// is handed back as a plain JSON string rather than a .NET object.
    /// </summary>
    [ComVisible(true)]
    public class AuthorizeCaller
    {
        /// <summary>
        /// Opens the payment dialog for the given script and completes with true or false; it is
        /// invoked directly, so an unassigned field throws NullReferenceException.
        /// </summary>
        public DelegateHelper.ShowAlipaymentDialogDelegate ShowAlipaymentDialogAction;
        public DelegateHelper.GetMainWindowDelegate GetMainWindow;
        /// <summary>
        /// Invoked only after a successful activate or unbind; calling Invoke on an unassigned
        /// field throws NullReferenceException before any JSON is returned.
        /// </summary>
        public DelegateHelper.UpdateBadgeDelegate UpdateBadge;

        /// <summary>
        /// 取得授权信息
        /// </summary>
        /// <returns></returns>
        public string GetAuthorize()
        {
            // Whatever the service returns, including null, is placed in data, and the code is
            // always 200.
            var authorize = AuthorizeService.GetAuthorize();

            return JsonConvert.SerializeObject(new
            {
                code = 200,
                data = authorize,
                message = "Ok"
            });
        }

        /// <summary>
        /// 激活当前客户端
        /// </summary>
        /// <param name="licenseKey"></param>
        /// <returns></returns>
        public string Activate(string licenseKey)
        {
            var activateRsp = AuthorizeService.ActivateClient(licenseKey);
            // Only code 200 refreshes the badge; any other code is passed back with the service's
            // message unchanged.
            if (activateRsp.Code == 200)
            {
                UpdateBadge.Invoke();
            }

            return JsonConvert.SerializeObject(new
            {
                code = activateRsp.Code,
                message = activateRsp.Message
            });
        }

        /// <summary>
        /// 解绑当前客户端
        /// </summary>
        /// <returns></returns>
        public string Unbind()
        {
            var unbindRsp = AuthorizeService.Unbind();
            if (unbindRsp.Code == 200)
            {
                UpdateBadge.Invoke();
            }

            return JsonConvert.SerializeObject(new
            {
                code = unbindRsp.Code,
                message = unbindRsp.Message
            });
        }

        /// <summary>
        /// 创建订单
        /// </summary>
        /// <param name="payType">"alipay" or "wechat"</param>
        /// <param name="sku"></param>
        /// <returns></returns>
        public string InitOrder(string payType, string sku)
        {
            var orderRsp = AuthorizeService.InitOrder(payType, sku);
            // On a non-200 code the data field is left out of the JSON entirely, so callers must
            // test code before reading data.
            if (orderRsp.Code != 200)
            {
                return JsonConvert.SerializeObject(new
                {
                    code = orderRsp.Code,
                    message = orderRsp.Message
                });
            }

            return JsonConvert.SerializeObject(new
            {
                code = orderRsp.Code,
                message = orderRsp.Message,
                data = orderRsp.Data
            });
        }

        /// <summary>
        /// 查询订单状态
        /// </summary>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        public string CheckPaymentStatus(string orderNo)
        {
            var orderRsp = AuthorizeService.CheckPaymentStatus(orderNo);
            if (orderRsp.Code != 200)
            {
                return JsonConvert.SerializeObject(new
                {
                    code = orderRsp.Code,
                    message = orderRsp.Message
                });
            }

            return JsonConvert.SerializeObject(new
            {
                code = orderRsp.Code,
                message = orderRsp.Message,
                data = orderRsp.Data
            });
        }

        /// <summary>
        /// 弹出支付宝二维码
        /// </summary>
        /// <param name="paymentScript"></param>
        /// <returns></returns>
        public async Task<string> ShowAlipaymentDialog(string paymentScript)
        {
            // A true result becomes code 200 and false becomes 400, with an empty message either
            // way.
            bool dialogResult = await ShowAlipaymentDialogAction(paymentScript);

            return JsonConvert.SerializeObject(new
            {
                code = (dialogResult ? 200 : 400),
                message = ""
            });
        }

        /// <summary>
        /// 取得客户端版本号
        /// </summary>
        /// <returns></returns>
        public string GetClientVersion()
        {
            Version clientVersion = Assembly.GetExecutingAssembly().GetName().Version;
            String versionString = clientVersion.Major.ToString() + "." + clientVersion.Minor.ToString() + "." + clientVersion.Build.ToString();

            var data = new JObject
            {
                ["version"] = versionString,
                ["revision"] = clientVersion.Revision.ToString(),
            };

            return JsonConvert.SerializeObject(new
            {
                code = 200,
                data,
                message = "Ok"
            });
        }

        /// <summary>
        /// 检查客户端版本号
        /// </summary>
        /// <returns></returns>
        public string CheckClientVersion()
        {
            var eventRsp = AuthorizeService.CheckClientVersion();
            if (eventRsp.Code != 200)
            {
                return JsonConvert.SerializeObject(new
                {
                    code = eventRsp.Code,
                    message = eventRsp.Message
                });
            }

            // Success returns a fixed "Ok" message instead of the service's own message, together
            // with its Data.
            return JsonConvert.SerializeObject(new
            {
                code = 200,
                message = "Ok",
                data = eventRsp.Data
            });
        }
    }
}
