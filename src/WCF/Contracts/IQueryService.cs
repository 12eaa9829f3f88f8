/*
 * Declares the WCF contract for card queries, binding and card maintenance. Each operation is a
 * JSON POST whose Name and UriTemplate equal the method name. Operations match QueryLogic's static
 * methods in parameter and result types, from the parameterless Verification through
 * CreateVipCard, BindVipCard, the status updates and lookups to GetInfo. ChangeWxCardPass and
 * DelCard return void, as their QueryLogic counterparts do. With a wrapped request the JSON key
 * must equal the parameter name, for example an object under "baseinfo" for GetBaseInfo.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using CalmebexWeiXinPublicModel;

namespace BridaVio.WCF.Contracts
{
    /// <summary>
    /// Some parameter names differ from QueryLogic's: ChangeWxCardPass and DelCard take detailinfo
    /// where the logic methods use cardinfo. The contract's names are the JSON keys clients must
    /// send, so renaming a parameter here breaks existing callers even when the type stays the
    /// same. The operation names UpdateVipCardStaus and CleanVipCardStaus are also part of the URL
    /// and must be kept exactly as spelled.
    /// </summary>
    [ServiceContract]
    public interface IQueryService
    {
        #region 公共接口

        /// <summary>
        /// 身份验证接口
        /// 
        /// </summary>
        /// <returns></returns>
        [OperationContract(Name = "Verification")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                     RequestFormat = WebMessageFormat.Json,
                     ResponseFormat = WebMessageFormat.Json,
                     UriTemplate = "Verification")]
        VerificationData Verification();

        #endregion

        #region 会员卡管理接口

        /// <summary>
        /// 建卡
        /// 
        /// </summary>
        /// <param name="CardInfo"></param>
        /// <returns></returns>
        [OperationContract(Name = "CreateVipCard")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json,
                   ResponseFormat = WebMessageFormat.Json,
                   UriTemplate = "CreateVipCard")]
        VipCardResultData CreateVipCard(BindVipCardInfo CardInfo);

        /// <summary>
        /// 卡状态接口
        /// 
        /// </summary>
        /// <param name="updatevipcardinfo"></param>
        /// <returns></returns>
        [OperationContract(Name = "UpdateVipCardStaus")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json,
                   ResponseFormat = WebMessageFormat.Json,
                   UriTemplate = "UpdateVipCardStaus")]
        ResultData UpdateVipCardStaus(UpdateVipCardInfo updatevipcardinfo);

        /// <summary>
        /// 清除会员卡绑定
        /// 
        /// </summary>
        /// <param name="cleanvipcardinfo"></param>
        /// <returns></returns>
        [OperationContract(Name = "CleanVipCardStaus")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json,
                   ResponseFormat = WebMessageFormat.Json,
                   UriTemplate = "CleanVipCardStaus")]
        ResultData CleanVipCardStaus(CleanVipCardInfo cleanvipcardinfo);

        #endregion

        #region 会员卡绑定管理

        /// <summary>
        /// 会员卡绑定管理
        /// </summary>
        /// <returns></returns>
        [OperationContract(Name = "BindVipCard")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json,
                   ResponseFormat = WebMessageFormat.Json,
                   UriTemplate = "BindVipCard")]
        VipCardResultData BindVipCard(BindVipCardInfo CardInfo);

        /// <summary>
        /// 查询绑定关系
        /// </summary>
        /// <param name="baseinfo"></param>
        /// <returns>是否是会员,是否绑定</returns>
        [OperationContract(Name = "GetBaseInfo")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "GetBaseInfo")]
        BaseInfoResultData GetBaseInfo(BaseInfo baseinfo);

        /// <summary>
        /// 获取会员卡信息
        /// </summary>
        /// <param name="baseinfo"></param>
        /// <returns>会员卡图片路径，会员卡背景，会员卡颜色,会员卡条形码</returns>
        [OperationContract(Name = "GetMemberCard")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "GetMemberCard")]
        MemberCardData GetMemberCard(BaseInfo baseinfo);

        /// <summary>
        /// 微信自动绑定
        /// </summary>
        /// <param name="autobindinfo"></param>
        /// <returns></returns>
        [OperationContract(Name = "AutoBind")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json,
                   ResponseFormat = WebMessageFormat.Json,
                   UriTemplate = "AutoBind")]
        VipCardResultData AutoBind(AutoBindInfo autobindinfo);

        /// <summary>
        /// 解除绑卡
        /// </summary>
        /// <param name="baseinfo"></param>
        /// <returns></returns>
        [OperationContract(Name = "UnBind")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "UnBind")]
        UnBindResultData UnBind(BaseInfo baseinfo);

        /// <summary>
        /// 获取会员卡详情
        /// </summary>
        /// <param name="detailinfo"></param>
        /// <returns>会员卡图片路径，会员卡背景，会员卡颜色,会员卡条形码</returns>
        [OperationContract(Name = "ShowDetail")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "ShowDetail")]
        ShowDetailResultData ShowDetail(ShowDetailInfo detailinfo);

        /// <summary>
        /// 更改微信会员卡密码
        /// </summary>
        /// <param name="detailinfo"></param>
        [OperationContract(Name = "ChangeWxCardPass")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "ChangeWxCardPass")]
        void ChangeWxCardPass(ChangeWxCardPassInfo detailinfo);

        /// <summary>
        /// 删除本地微信会员卡
        /// </summary>
        /// <param name="detailinfo"></param>
        [OperationContract(Name = "DelCard")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "DelCard")]
        void DelCard(DelWxCardInfo detailinfo);

        /// <summary>
        /// 获取是否绑定和会员名称
        /// </summary>
        /// <param name="baseinfo"></param>
        /// <returns>是否绑定和会员名称</returns>
        [OperationContract(Name = "GetInfo")]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "GetInfo")]
        BaseResultData GetInfo(BaseInfo baseinfo);

        #endregion
    }
}
