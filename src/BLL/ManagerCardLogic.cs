/*
 * Forwards member-card, image, QR code and whitelist requests to a remote web API whose base
 * address comes from the "WebApiUrl" app setting. Each public static method builds its own
 * HttpClient, POSTs its argument as JSON to a fixed path under api/Management, and blocks on
 * .Result for the response. On success the body is deserialized into the method's result type. On
 * a non-success status it writes a log entry and returns a local result object with Result set to
 * 1 and a message carrying the numeric status code and reason phrase. The methods share no state
 * and can be called in any order.
 */
using System;
using System.Net.Http;
using BridaVio.Utils;
using CalmebexWeiXinPublicModel;
using System.Configuration;

namespace BridaVio.BLL
{
    internal class ManagerCardLogic
    {
        /// <summary>
        /// 生成会员卡
        /// </summary>
        /// <param name="CardData"></param>
        /// <returns>生成结果</returns>
        public static MemberCardData CreateMemberCard(WxMemberCardData CardData)
        {
            // If the WebApiUrl setting is missing, the Uri constructor receives null and throws
            // before any request is made.
            var client = new HttpClient 
            { 
                BaseAddress = new Uri(ConfigurationManager.AppSettings["WebApiUrl"])
            }; 

            // The relative path is resolved against BaseAddress; because .Result blocks, a
            // transport failure such as an unreachable host surfaces as an AggregateException
            // rather than as a non-success status.
            var response = client.PostAsync("api/Management/CreateMemberCard", CardData, new System.Net.Http.Formatting.JsonMediaTypeFormatter()).Result;

            // IsSuccessStatusCode is true only for statuses 200 to 299, so a 500 Internal Server
            // Error, for example, takes the else branch.
            if (response.IsSuccessStatusCode)
            {
                // The remote service's own Result and ResultMessage pass through unchanged, so a
                // 200 response can still carry a failure code.
                return response.Content.ReadAsAsync<MemberCardData>().Result;
            }
            else
            {
                // With a 404 whose reason is "Not Found", both the log text and the returned
                // message end in "404 (Not Found)".
                Log.WriteLog("生成会员卡失败", string.Format("生成会员卡失败。{0} ({1})",
                    (int)response.StatusCode, response.ReasonPhrase), true);
                // Result 1 is the failure code for this path; callers see the same shape whether
                // the API rejected the call or returned an error status.
                return new MemberCardData
                {
                    Result = 1,
                    ResultMessage = string.Format("生成会员卡失败，请稍后重试！{0} ({1})",
                    (int)response.StatusCode, response.ReasonPhrase),
                };
            }
        }  

        /// <summary>
        /// 修改会员卡
        /// </summary>
        /// <param name="CardData"></param>
        /// <returns>生成结果</returns>
        public static MemberCardData ModifyMemberCard(WxMemberCardData CardData)
        {
            var client = new HttpClient
            {
                BaseAddress = new Uri(ConfigurationManager.AppSettings["WebApiUrl"])
            };

            // Same flow as CreateMemberCard, against the ModifyMemberCard path, with the same
            // result type and failure shape.
            var response = client.PostAsync("api/Management/ModifyMemberCard", CardData, new System.Net.Http.Formatting.JsonMediaTypeFormatter()).Result;

            if (response.IsSuccessStatusCode)
            {
                return response.Content.ReadAsAsync<MemberCardData>().Result;
            }
            else
            {
                Log.WriteLog("修改会员卡失败", string.Format("修改会员卡失败。{0} ({1})",
                    (int)response.StatusCode, response.ReasonPhrase), true);
                return new MemberCardData
                {
                    Result = 1,
                    ResultMessage = string.Format("修改会员卡失败，请稍后重试！{0} ({1})",
                    (int)response.StatusCode, response.ReasonPhrase),
                };
            }
        }  

        /// <summary>
        /// 上传图片
        /// </summary>
        /// <param name="imageinfo"></param>
        /// <returns></returns>
        public static UpdateImageResultData UpdateImage(UploadImageInfo imageinfo)
        {
            var client = new HttpClient
            {
                BaseAddress = new Uri(ConfigurationManager.AppSettings["WebApiUrl"])
            };

            // Posts the image description to UpdateImage and reads an UpdateImageResultData on
            // success.
            var response = client.PostAsync("api/Management/UpdateImage", imageinfo, new System.Net.Http.Formatting.JsonMediaTypeFormatter()).Result;

            if (response.IsSuccessStatusCode)
            {
                return response.Content.ReadAsAsync<UpdateImageResultData>().Result;
            }
            else
            {
                Log.WriteLog("上传图片失败", string.Format("上传图片失败。{0} ({1})",
                    (int)response.StatusCode, response.ReasonPhrase), true);
                return new UpdateImageResultData
                {
                    Result = 1,
                    ResultMessage = string.Format("上传图片失败，请稍后重试！{0} ({1})",
                    (int)response.StatusCode, response.ReasonPhrase),
                };
            }
        }

        /// <summary>
        /// 获取二维码信息
        /// </summary>
        /// <param name="qrcodeinfo"></param>
        /// <returns></returns>
        public static QRCardResultData GetQRCode(QRCodeInfo qrcodeinfo)
        {
            var client = new HttpClient
            {
                BaseAddress = new Uri(ConfigurationManager.AppSettings["WebApiUrl"])
            };

            // Posts to GetQRCode and reads a QRCardResultData on success; the failure object has
            // the same Result 1 shape.
            var response = client.PostAsync("api/Management/GetQRCode", qrcodeinfo, new System.Net.Http.Formatting.JsonMediaTypeFormatter()).Result;

            if (response.IsSuccessStatusCode)
            {
                return response.Content.ReadAsAsync<QRCardResultData>().Result;
            }
            else
            {
                Log.WriteLog("生成二维码失败", string.Format("生成二维码失败。{0} ({1})",
                    (int)response.StatusCode, response.ReasonPhrase), true);
                return new QRCardResultData
                {
                    Result = 1,
                    ResultMessage = string.Format("生成二维码失败，请稍后重试！{0} ({1})",
                    (int)response.StatusCode, response.ReasonPhrase),
                };
            }
        }

        /// <summary>
        /// 设置微信会员白名单
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static ResultData SetWhiteList(WhiteInfo info)
        {
            var client = new HttpClient
            {
                BaseAddress = new Uri(ConfigurationManager.AppSettings["WebApiUrl"])
            };

            var response = client.PostAsync("api/Management/SetWhiteList", info, new System.Net.Http.Formatting.JsonMediaTypeFormatter()).Result;

            if (response.IsSuccessStatusCode)
            {
                // The success body is read as the base ResultData type, so any extra fields the
                // API returns are not kept.
                return response.Content.ReadAsAsync<ResultData>().Result;
            }
            else
            {
                Log.WriteLog("设置白名单失败", string.Format("设置白名单失败。{0} ({1})",
                    (int)response.StatusCode, response.ReasonPhrase), true);
                return new QRCardResultData
                {
                    Result = 1,
                    ResultMessage = string.Format("设置白名单失败，请稍后重试！{0} ({1})",
                    (int)response.StatusCode, response.ReasonPhrase),
                };
            }
        }
    }
}
