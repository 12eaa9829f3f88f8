/*
 * Declares the WCF contract for template messages, each operation a JSON POST with a wrapped body
 * keyed by the parameter name info. SendTemplateMessage returns nothing and GetTemplateMessage
 * returns ResultData, matching MessageLogic's two methods in parameter and result types.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using CalmebexWeiXinPublicModel;

namespace BridaVio.WCF.Contracts
{
    /// <summary>
    /// Because SendTemplateMessage is void, a client receives no result object and cannot read a
    /// status code from its body.
    /// </summary>
    [ServiceContract]
    public interface IMessageService
    {
        #region 模板消息

        /// <summary>
        /// 发送模板消息
        /// </summary>
        /// <param name="info"></param>
        [OperationContract(Name = "SendTemplateMessage")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "SendTemplateMessage")]
        void SendTemplateMessage(TemplateMessageInfo info);

        /// <summary>
        /// 获取模板消息数据
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        [OperationContract(Name = "GetTemplateMessage")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "GetTemplateMessage")]
        ResultData GetTemplateMessage(GetTemplateMessageInfo info);
        #endregion
    }
}
