/*
 * Declares the WCF contract for creating and modifying member cards, uploading images, getting QR
 * code data and setting the whitelist. Each operation is a JSON POST with a wrapped request body
 * keyed by the parameter name. Its operations match ManagerCardLogic's static methods one to one
 * in parameter and result types, and those methods post the same payloads to api/Management paths
 * of the same names.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using CalmebexWeiXinPublicModel;

namespace BridaVio.WCF.Contracts 
{
    /// <summary>
    /// Every operation fixes its Name and UriTemplate to the method name, so changing either
    /// changes the URL existing clients call. Renaming CardInfo, imageinfo, qrcodeinfo or info
    /// changes the JSON key clients must send.
    /// </summary>
    [ServiceContract]
    public interface IManagerCardService
    {
        #region 会员卡管理接口
        /// <summary>
        /// 建卡
        /// 
        /// </summary>
        /// <param name="CardInfo"></param>
        /// <returns></returns>
        [OperationContract(Name = "CreateMemberCard")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json,
                   ResponseFormat = WebMessageFormat.Json,
                   UriTemplate = "CreateMemberCard")]
        MemberCardData CreateMemberCard(WxMemberCardData CardInfo);

        /// <summary>
        /// 修改会员卡
        /// </summary>
        /// <param name="CardInfo"></param>
        /// <returns></returns>
        [OperationContract(Name = "ModifyMemberCard")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json,
                   ResponseFormat = WebMessageFormat.Json,
                   UriTemplate = "ModifyMemberCard")]
        MemberCardData ModifyMemberCard(WxMemberCardData CardInfo);

        #endregion

        #region 图片操作

        /// <summary>
        /// 图片上传操作
        /// </summary>
        /// <param name="imageinfo"></param>
        /// <returns></returns>
        [OperationContract(Name = "UpdateImage")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                     RequestFormat = WebMessageFormat.Json,
                     ResponseFormat = WebMessageFormat.Json,
                     UriTemplate = "UpdateImage")]
        UpdateImageResultData UpdateImage(UploadImageInfo imageinfo);

        #endregion

        #region 二维码操作

        /// <summary>
        /// 获取二维码信息
        /// </summary>
        /// <param name="qrcodeinfo"></param>
        /// <returns></returns>
        [OperationContract(Name = "GetQRCode")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
           RequestFormat = WebMessageFormat.Json,
           ResponseFormat = WebMessageFormat.Json,
           UriTemplate = "GetQRCode")]
        QRCardResultData GetQRCode(QRCodeInfo qrcodeinfo);
        #endregion

        #region 微信会员白名单
        /// <summary>
        ///  微信会员白名单
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        [OperationContract(Name = "SetWhiteList")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
           RequestFormat = WebMessageFormat.Json,
           ResponseFormat = WebMessageFormat.Json,
           UriTemplate = "SetWhiteList")]
        ResultData SetWhiteList(WhiteInfo info);
        #endregion
    }
}
