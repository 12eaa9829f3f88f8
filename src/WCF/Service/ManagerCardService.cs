/*
 * Each of the five IManagerCardService operations hands its request, unchanged and unchecked, to
 * the ManagerCardLogic method of the same name and returns that method's result.
 */
using BridaVio.WCF.Contracts;
using CalmebexWeiXinPublicModel;
using BridaVio.BLL;

namespace BridaVio.WCF.Service
{
    /// <summary>
    /// Forwards to ManagerCardLogic.
    /// </summary>
    public class ManagerCardService : IManagerCardService
    {
        public MemberCardData CreateMemberCard(WxMemberCardData CardInfo)
        {
            return ManagerCardLogic.CreateMemberCard(CardInfo);
        }

        /// <summary>
        /// Create and modify take the same WxMemberCardData shape and both answer with
        /// MemberCardData.
        /// </summary>
        public MemberCardData ModifyMemberCard(WxMemberCardData CardInfo)
        {
            return ManagerCardLogic.ModifyMemberCard(CardInfo);
        }

        public UpdateImageResultData UpdateImage(UploadImageInfo imageinfo)
        {
            return ManagerCardLogic.UpdateImage(imageinfo);
        }

        public QRCardResultData GetQRCode(QRCodeInfo qrcodeinfo)
        {
            return ManagerCardLogic.GetQRCode(qrcodeinfo);
        }

        /// <summary>
        /// Declared to return ResultData, so the concrete type sent back is whichever subclass
        /// ManagerCardLogic.SetWhiteList builds.
        /// </summary>
        public ResultData SetWhiteList(WhiteInfo info)
        {
            return ManagerCardLogic.SetWhiteList(info);
        }
    }
}
