/*
 * Sends and fetches template messages through the web API at the "WebApiUrl" setting under
 * api/Message. Both methods build a client that asks for JSON responses, post their argument with
 * PostAsJsonAsync and block on the result. SendTemplateMessage only logs a non-success status,
 * while GetTemplateMessage returns either the deserialized ResultData or a local one with Result
 * -5.
 */
using System;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using BridaVio.Utils;
using CalmebexWeiXinPublicModel;

namespace BridaVio.BLL
{
    public class MessageLogic
    {
        const string errorMessageTitle = "微信模板消息";

        /// <summary>
        /// 发送模板消息
        /// </summary>
        /// <param name="info"></param>
        public static void SendTemplateMessage(TemplateMessageInfo info)
        {
            // The Accept header asks for application/json on every request made with this client.
            var client = new HttpClient
            {
                BaseAddress = new Uri(ConfigurationManager.AppSettings["WebApiUrl"]),
                DefaultRequestHeaders = { Accept = { new MediaTypeWithQualityHeaderValue("application/json") } }
            };

            var response = client.PostAsJsonAsync("api/Message/SendTemplateMessage", info).Result;

            // A failed status is only logged; the method returns void, so the caller gets no
            // status back.
            if (!response.IsSuccessStatusCode)
            {
				Log.WriteLog("发送消息", string.Format("连接服务器失败。{0} ({1})",
					(int)response.StatusCode, response.ReasonPhrase), true);
            }
        }

        public static ResultData GetTemplateMessage(GetTemplateMessageInfo info)
        {
            // This object is filled in only on the failure branch; the success branch returns the
            // deserialized body instead.
            ResultData result = new ResultData();
            var client = new HttpClient
            {
                BaseAddress = new Uri(ConfigurationManager.AppSettings["WebApiUrl"]),
                DefaultRequestHeaders = { Accept = { new MediaTypeWithQualityHeaderValue("application/json") } }
            };

            var response = client.PostAsJsonAsync("api/Message/GetTemplateMessage", info).Result;

            if (response.IsSuccessStatusCode)
            {
                return response.Content.ReadAsAsync<ResultData>().Result;
            }
            else
            {
                Log.WriteLog("获取模板数据", string.Format("连接服务器失败。{0} ({1})",
                    (int)response.StatusCode, response.ReasonPhrase), true);
                // -5 marks a failed server call here, unlike the 1 used for the same case in
                // ManagerCardLogic.
                result.Result = -5;
                result.ResultMessage = string.Format("连接服务器失败，请稍后重试！{0} ({1})",
                (int)response.StatusCode, response.ReasonPhrase);
                return result;
            }
        }
    }
}
