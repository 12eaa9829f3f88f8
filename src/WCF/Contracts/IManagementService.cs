/*
 * Declares a WCF service contract whose three operations are exposed as HTTP POST with JSON
 * request and response bodies. Each uses a wrapped request, so the client sends a JSON object
 * keyed by the parameter name (Dbinfo, CardInfo or fileinfo), and the UriTemplate gives the path
 * under the service address. WxPublicBind, DelWxCard and UpdateFile all return ResultData.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using CalmebexWeiXinPublicModel;
using Carpa.Web.Script;
namespace BridaVio.WCF.Contracts
{
    /// <summary>
    /// Operation names and UriTemplates are set explicitly, so renaming a C# method leaves the URL
    /// and operation name clients use unchanged, while renaming a parameter changes the JSON key
    /// they must send.
    /// </summary>
    [ServiceContract]
    public interface IManagementService
    {
        #region 微信公众平台会员操作

        /// <summary>
        /// 微信公众平台会员绑定操作
        /// </summary>
        /// <param name="Dbinfo"></param>
        /// <returns></returns>
        [OperationContract(Name = "WxPublicBind")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "WxPublicBind")]
        ResultData WxPublicBind(WxPublicBaseInfo Dbinfo);


        #endregion

        #region 微信会员卡操作

        /// <summary>
        /// 微信会员卡删除操作
        /// </summary>
        /// <param name="CardInfo"></param>
        /// <returns></returns>
        [OperationContract(Name = "DelWxCard")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                     RequestFormat = WebMessageFormat.Json,
                     ResponseFormat = WebMessageFormat.Json,
                     UriTemplate = "DelWxCard")]
        ResultData DelWxCard(DelWxVipCardInfo CardInfo);
        #endregion

        #region 图片操作

        /// <summary>
        /// 图片上传操作
        /// </summary>
        /// <param name="fileinfo"></param>
        /// <returns></returns>
        [OperationContract(Name = "UpdateFile")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                     RequestFormat = WebMessageFormat.Json,
                     ResponseFormat = WebMessageFormat.Json,
                     UriTemplate = "UpdateFile")]
        ResultData UpdateFile(UpdateFileInfo fileinfo);

        #endregion
    }
}
