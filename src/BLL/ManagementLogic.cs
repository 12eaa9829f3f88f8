/*
 * Sends management requests to a web API and turns each reply into a ResultData. Each of the three
 * methods builds its own HttpClient on the WebApiUrl app setting, posts its argument as JSON to a
 * fixed api/Management path, and blocks until the reply arrives. A success status returns the
 * server's own ResultData unchanged. Any other status is logged and answered locally with Result
 * set to 1 and a message that carries the status code and reason phrase.
 */
using BridaVio.Utils;
using CalmebexWeiXinPublicModel;
using System;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;

namespace BridaVio.BLL
{
    public class ManagementLogic
    {
        /// <summary>
        /// 微信商户绑定
        /// </summary>
        /// <returns></returns>
        public static ResultData WxPublicBind(WxPublicBaseInfo Dbinfo)
        {
            ResultData result = new ResultData();

            HttpClient httpClient = new HttpClient();
            // The relative path posted below is resolved against this address, so the setting
            // needs a trailing slash; without it the address's last segment is replaced rather
            // than extended.
            httpClient.BaseAddress = new Uri(ConfigurationManager.AppSettings["WebApiUrl"]);
            // Only this method logs the target address before the call, and the success flag with
            // the request message after it.
            Utils.Log.WriteLog("response", ConfigurationManager.AppSettings["WebApiUrl"], true);
          var response = httpClient.PostAsJsonAsync<WxPublicBaseInfo>("api/Management/WxPublicDbBind", Dbinfo).Result;
          Utils.Log.WriteLog("response", response.IsSuccessStatusCode.ToString() + response.RequestMessage, true);
          // IsSuccessStatusCode covers 200 through 299. Any other status, such as 404 Not Found,
          // gives Result 1 and a message ending in "404 (Not Found)".
          if (response.IsSuccessStatusCode)
          {
              // Blocks until the body is read and deserialized, so the server's Result and message
              // reach the caller as sent.
              return response.Content.ReadAsAsync<ResultData>().Result;
          }
          else
          {
              Utils.Log.WriteLog("绑定失败", string.Format("连接服务器失败。{0} ({1})", (int)response.StatusCode, response.ReasonPhrase),true);
              result.Result = 1;
              result.ResultMessage = string.Format("连接服务器失败,请稍后重试！{0} ({1})", (int)response.StatusCode, response.ReasonPhrase);
              return result;
          }
        }

        /// <summary>
        /// 删除微信会员卡内容
        /// </summary>
        /// <returns></returns>
        public static ResultData DelWxCardInfo(DelWxVipCardInfo CardInfo)
        {
            ResultData result = new ResultData();

            HttpClient httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri(ConfigurationManager.AppSettings["WebApiUrl"]);
            var response = httpClient.PostAsJsonAsync<DelWxVipCardInfo>("api/Management/DelWxCardInfo", CardInfo).Result;
            if (response.IsSuccessStatusCode)
            {
                return response.Content.ReadAsAsync<ResultData>().Result;
            }
            else
            {
                Utils.Log.WriteLog("删除微信会员卡", string.Format("连接服务器失败。{0} ({1})", (int)response.StatusCode, response.ReasonPhrase), true);
                result.Result = 1;
                result.ResultMessage = string.Format("连接服务器失败，请稍后重试！{0} ({1})", (int)response.StatusCode, response.ReasonPhrase);
                return result;
            }
        }

        /// <summary>
        /// 上传JS验证文件
        /// </summary>
        /// <param name="fileinfo"></param>
        /// <returns></returns>
        public static ResultData UpdateFile(UpdateFileInfo fileinfo)
        {
            ResultData result = new ResultData();

            HttpClient httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri(ConfigurationManager.AppSettings["WebApiUrl"]);
            // PostAsync with an explicit JsonMediaTypeFormatter sends fileinfo as JSON, the same
            // wire format that PostAsJsonAsync produces in the other two methods.
            var response = httpClient.PostAsync("api/Management/UpdateFile", fileinfo,new JsonMediaTypeFormatter()).Result;
            if (response.IsSuccessStatusCode)
            {
                return response.Content.ReadAsAsync<ResultData>().Result;
            }
            else
            {
                Utils.Log.WriteLog("上传JS验证文件失败", string.Format("上传JS验证文件失败。{0} ({1})", (int)response.StatusCode, response.ReasonPhrase), true);
                result.Result = 1;
                result.ResultMessage = string.Format("上传JS验证文件失败，请稍后重试！{0} ({1})", (int)response.StatusCode, response.ReasonPhrase);
                return result;
            }
        }
    }
}
