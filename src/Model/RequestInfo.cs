/*
 * Request bodies for the service operations: plain classes of settable properties with no
 * behaviour or checks, so a property left out of a request stays null. All of them except
 * VerificationData and AutoBindInfo carry a UserName.
 */
namespace CalmebexWeiXinPublicModel
{
    public class VerificationData
    {
        public string VerificationStr { get; set; }
    }

    public class BindVipCardInfo
    {
        public string UserName { get; set; }
        public string CardID { get; set; }
        public string OpenID { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        /// <summary>
        /// Begin and end times travel as strings, and nothing here parses them or checks their
        /// format.
        /// </summary>
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
        public string CardType { get; set; }
        public string CardNO { get; set; }
    }

    public class UpdateVipCardInfo
    {
        public string UserName { get; set; }
        public string CardID { get; set; }
        public string OpenID { get; set; }
        public string DecryptResultCode { get; set; }
        /// <summary>
        /// Spelled VipCarID, as in CleanVipCardInfo. Serializers match members by these exact
        /// names.
        /// </summary>
        public string VipCarID { get; set; }
    }

    public class CleanVipCardInfo
    {
        public string UserName { get; set; }
        public string VipCarID { get; set; }
    }

    public class BaseInfo
    {
        public string UserName { get; set; }
        public string OpenID { get; set; }
    }

    public class AutoBindInfo
    {
        public string CardID { get; set; }
        public string OpenID { get; set; }
    }

    public class ShowDetailInfo
    {
        public string UserName { get; set; }
        /// <summary>
        /// This class and BindVipCardInfo use CardID, while ChangeWxCardPassInfo, DelWxVipCardInfo,
        /// WxMemberCardData and QRCodeInfo use CardId. Each class keeps its own casing, so a caller
        /// has to match the class it sends.
        /// </summary>
        public string CardID { get; set; }
        public string OpenID { get; set; }
    }

    public class ChangeWxCardPassInfo
    {
        public string UserName { get; set; }
        public string CardId { get; set; }
        /// <summary>
        /// A lower-case property name and the only bool in these requests. A request that omits it
        /// arrives as false.
        /// </summary>
        public bool isPass { get; set; }
    }

    public class DelWxCardInfo
    {
        public string UserName { get; set; }
        /// <summary>
        /// Unlike its neighbours, this class identifies the card by CardCode rather than by a card
        /// id.
        /// </summary>
        public string CardCode { get; set; }
    }

    /// <summary>
    /// 公众号绑定账套，即 master 的 WxPublicDB 一行
    /// </summary>
    public class WxPublicBaseInfo
    {
        public string UserName { get; set; }
        public string AppID { get; set; }
        public string DBName { get; set; }
    }

    public class DelWxVipCardInfo
    {
        public string UserName { get; set; }
        public string CardId { get; set; }
    }

    public class UpdateFileInfo
    {
        public string UserName { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// The file content arrives as a single string; nothing here states its encoding.
        /// </summary>
        public string FileContent { get; set; }
    }

    /// <summary>
    /// 微信会员卡，即 WxPublicCardType 一行
    /// </summary>
    public class WxMemberCardData
    {
        public string UserName { get; set; }
        public string CardId { get; set; }
        public string BrandName { get; set; }
        public string Title { get; set; }
    }

    public class UploadImageInfo
    {
        public string UserName { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// The image arrives as a string, like FileContent above, with no format stated here.
        /// </summary>
        public string ImageData { get; set; }
    }

    public class QRCodeInfo
    {
        public string UserName { get; set; }
        public string CardId { get; set; }
    }

    public class WhiteInfo
    {
        public string UserName { get; set; }
        public string OpenID { get; set; }
    }

    public class TemplateMessageInfo
    {
        public string UserName { get; set; }
        public string OpenID { get; set; }
        public string TemplateID { get; set; }
        /// <summary>
        /// The template data is one string and not a structured object, so any structure inside it
        /// is left to the code that reads it.
        /// </summary>
        public string Data { get; set; }
    }

    public class GetTemplateMessageInfo
    {
        public string UserName { get; set; }
    }
}
