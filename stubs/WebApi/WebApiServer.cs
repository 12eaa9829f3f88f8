// Stand-in for the cloud web API, which talks to WeChat and can't be had here. It keeps in memory
// what it is sent and answers from it: a UserName must first be bound by WxPublicDbBind, and a
// CardId must be one that CreateMemberCard issued; otherwise the answer is 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace WebApiStandIn
{
    public class WebApiServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, JObject> accounts = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> cards = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> images = new Dictionary<string, JObject>();
        private readonly List<JObject> files = new List<JObject>();
        private readonly List<JObject> whiteList = new List<JObject>();
        private readonly List<JObject> messages = new List<JObject>();
        private int issued;

        public string Prefix { get; private set; }

        public WebApiServer(string prefix)
        {
            Prefix = prefix;
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Handle(HttpListenerContext context)
        {
            JObject answer;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                string body = reader.ReadToEnd();
                lock (accounts)
                    answer = Answer(context.Request.Url.AbsolutePath.TrimStart('/'), body.Length == 0 ? new JObject() : JObject.Parse(body));
            }
            if (answer == null)
                context.Response.StatusCode = 404;
            else
            {
                byte[] json = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(json, 0, json.Length);
            }
            context.Response.Close();
        }

        /// <returns>the answer, or null for 404</returns>
        private JObject Answer(string route, JObject request)
        {
            string user = (string)request["UserName"] ?? "";
            string cardId = (string)request["CardId"] ?? "";
            if (route == "api/Management/WxPublicDbBind")
            {
                accounts[user] = request;
                return Ok();
            }
            if (!accounts.ContainsKey(user))
                return null;
            switch (route)
            {
                case "api/Management/CreateMemberCard":
                    cardId = "card" + (++issued);
                    request["CardId"] = cardId;
                    cards[cardId] = request;
                    return Ok("CardId", cardId);
                case "api/Management/ModifyMemberCard":
                    if (!cards.ContainsKey(cardId))
                        return null;
                    cards[cardId] = request;
                    return Ok("CardId", cardId);
                case "api/Management/DelWxCardInfo":
                    return cards.Remove(cardId) ? Ok() : null;
                case "api/Management/GetQRCode":
                    return cards.ContainsKey(cardId) ? Ok("Url", Prefix + "qrcode/" + cardId) : null;
                case "api/Management/UpdateImage":
                    string name = (string)request["FileName"] ?? "";
                    images[name] = request;
                    return Ok("Url", Prefix + "images/" + Uri.EscapeDataString(name));
                case "api/Management/UpdateFile":
                    files.Add(request);
                    return Ok();
                case "api/Management/SetWhiteList":
                    whiteList.Add(request);
                    return Ok();
                case "api/Message/SendTemplateMessage":
                    messages.Add(request);
                    return Ok();
                case "api/Message/GetTemplateMessage":
                    return Ok("ResultMessage", new JArray(messages.Where(m => (string)m["UserName"] == user)).ToString(Newtonsoft.Json.Formatting.None));
                default:
                    return null;
            }
        }

        private static JObject Ok(string key = null, string value = null)
        {
            JObject answer = new JObject { ["Result"] = 0 };
            if (key != null)
                answer[key] = value;
            return answer;
        }
    }
}
