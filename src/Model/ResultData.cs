/*
 * Response bodies for the service operations. ResultData carries a numeric Result and a message,
 * and each subclass adds the fields of one kind of answer.
 */
using System.Runtime.Serialization;

namespace CalmebexWeiXinPublicModel
{
    /// <summary>
    /// 返回结果。SetWhiteList answers a failure as a QRCardResultData, hence the known type.
    /// </summary>
    [KnownType(typeof(QRCardResultData))]
    public class ResultData
    {
        public int Result { get; set; }
        public string ResultMessage { get; set; }
    }

    public class VipCardResultData : ResultData
    {
        /// <summary>
        /// The members are spelled VipCarNo and VipCarId, and the serialized names follow these
        /// spellings.
        /// </summary>
        public string VipCarNo { get; set; }
        public string VipCarId { get; set; }
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
    }

    public class BaseInfoResultData : ResultData
    {
        /// <summary>
        /// BaseInfoResultData and BaseResultData carry the same kinds of values under different
        /// names and casing (isBind and IsBinding, CardId and CardID, WxCardCode and WxcardCode).
        /// Their serialized forms therefore differ.
        /// </summary>
        public bool isBind { get; set; }
        public string CardNo { get; set; }
        public string CardId { get; set; }
        public string Name { get; set; }
        public string WxCardCode { get; set; }
    }

    public class MemberCardData : ResultData
    {
        public string CardId { get; set; }
    }

    public class UnBindResultData : ResultData
    {
        public string CardNo { get; set; }
        public string WxCardCode { get; set; }
        public string WxCardId { get; set; }
        /// <summary>
        /// Spelled CarId, beside CardNo and WxCardId in the same class.
        /// </summary>
        public string CarId { get; set; }
    }

    public class ShowDetailResultData : ResultData
    {
        public string HolderName { get; set; }
        public string CarNo { get; set; }
        public decimal NowIntegralQty { get; set; }
        public decimal NowTotal { get; set; }
        public decimal Cursave { get; set; }
        /// <summary>
        /// The amounts are decimal, but Discount is a double, so a value such as 0.1 is held only
        /// approximately.
        /// </summary>
        public double Discount { get; set; }
        public string CardTypeName { get; set; }
        /// <summary>
        /// Dates are sent as strings whose format is whatever the producing code writes.
        /// </summary>
        public string HandOutDate { get; set; }
        public string CardStateName { get; set; }
    }

    public class BaseResultData : ResultData
    {
        public bool IsBinding { get; set; }
        public string CardNo { get; set; }
        public string CardID { get; set; }
        public string Name { get; set; }
        public string WxcardCode { get; set; }
    }

    /// <summary>
    /// UpdateImageResultData also has a Url, but only QRCardResultData is named in KnownType on
    /// ResultData.
    /// </summary>
    public class UpdateImageResultData : ResultData
    {
        /// <summary>图片地址</summary>
        public string Url { get; set; }
    }

    public class QRCardResultData : ResultData
    {
        /// <summary>二维码地址</summary>
        public string Url { get; set; }
    }
}
