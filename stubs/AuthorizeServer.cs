// Stand-in for the maker's licence and order server, for tests only: an HttpListener on 127.0.0.1
// that answers AuthorizeService's requests with {code, message, data}. It refuses every activation,
// verification and unbind; its orders stay unpaid unless a test calls MarkPaid; it compares a
// client's version with LatestVersion. It takes no payment and grants no licence.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OctoIsBusyApp.Stubs
{
    public class AuthorizeServer
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// Order number to state, "unpaid" or "paid".
        /// </summary>
        private readonly ConcurrentDictionary<string, string> orders = new ConcurrentDictionary<string, string>();

        private int lastOrder;

        public string Url { get; }

        public string LatestVersion { get; set; } = "1.0.0";

        public AuthorizeServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        /// <summary>
        /// A test's own call: the payment of this order has arrived.
        /// </summary>
        public void MarkPaid(string orderNo)
        {
            orders[orderNo] = "paid";
        }

        private void Serve(HttpListenerContext context)
        {
            var request = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
            var answer = string.IsNullOrEmpty((string)request["deviceId"])
                ? Answer(400, "deviceId is required")
                : Handle(context.Request.Url.AbsolutePath, request);
            var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private JObject Handle(string path, JObject request)
        {
            switch (path)
            {
                case "/api/client/activate":
                case "/api/client/verify":
                case "/api/client/unbind":
                    return Answer(403, "License refused: " + request["licenseKey"]);
                case "/api/order/create":
                    var payType = (string)request["payType"];
                    if (payType != "alipay" && payType != "wechat")
                    {
                        return Answer(400, "Unknown pay type: " + payType);
                    }
                    var orderNo = $"{DateTime.Now:yyyyMMddHHmmss}{Interlocked.Increment(ref lastOrder):D4}";
                    orders[orderNo] = "unpaid";
                    return Answer(200, "Ok", new JObject
                    {
                        ["orderNo"] = orderNo,
                        ["sku"] = request["sku"],
                        ["payType"] = payType,
                        ["paymentPage"] = $"<html><body><p>Order {orderNo} ({payType}, {request["sku"]}): this stand-in takes no payment.</p></body></html>"
                    });
                case "/api/order/status":
                    var number = (string)request["orderNo"] ?? "";
                    return orders.TryGetValue(number, out var state)
                        ? Answer(200, "Ok", new JObject { ["orderNo"] = number, ["state"] = state })
                        : Answer(404, "No such order: " + number);
                case "/api/client/version":
                    var update = Version.Parse((string)request["version"]) < Version.Parse(LatestVersion);
                    return Answer(200, "Ok", new JObject { ["version"] = LatestVersion, ["update"] = update });
                default:
                    return Answer(404, "Not found: " + path);
            }
        }

        private static JObject Answer(int code, string message, JObject data = null)
        {
            return new JObject { ["code"] = code, ["message"] = message, ["data"] = data };
        }
    }
}
