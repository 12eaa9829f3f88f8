/*
 * A WCF query service implementing IQueryService. It has no access modifier, so it is internal to
 * the assembly. Every operation forwards its argument to the QueryLogic method of the same name
 * and returns that result, or nothing for the void ones. No validation or exception handling
 * happens here, so any exception from QueryLogic propagates out of the service operation.
 */
using BridaVio.WCF.Contracts;
using CalmebexWeiXinPublicModel;
using BridaVio.BLL;

namespace BridaVio.WCF.Service
{
    class QueryService : IQueryService
    {
        /// <summary>
        /// Takes no input, and the result comes wholly from QueryLogic.Verification.
        /// </summary>
        public VerificationData Verification()
        {
            return QueryLogic.Verification();
        }

        public VipCardResultData CreateVipCard(BindVipCardInfo CardInfo)
        {
            return QueryLogic.CreateVipCard(CardInfo);
        }

        public ResultData UpdateVipCardStaus(UpdateVipCardInfo updatevipcardinfo)
        {
            return QueryLogic.UpdateVipCardStaus(updatevipcardinfo);
        }

        public ResultData CleanVipCardStaus(CleanVipCardInfo cleanvipcardinfo)
        {
            return QueryLogic.CleanVipCardStaus(cleanvipcardinfo);
        }

        public VipCardResultData BindVipCard(BindVipCardInfo CardInfo)
        { 
            return QueryLogic.BindVipCard(CardInfo);

        }

        public BaseInfoResultData GetBaseInfo(BaseInfo baseinfo)
        { 
            return QueryLogic.GetBaseInfo(baseinfo);
        }

        public MemberCardData GetMemberCard(BaseInfo baseinfo)
        { 
            return QueryLogic.GetMemberCard(baseinfo);
        }

        public VipCardResultData AutoBind(AutoBindInfo autobindinfo)
        { 
           return QueryLogic.AutoBind(autobindinfo);
        }

        public UnBindResultData UnBind(BaseInfo baseinfo)
        { 
            return QueryLogic.UnBind(baseinfo);
        }

        public ShowDetailResultData ShowDetail(ShowDetailInfo detailinfo)
        { 
            return QueryLogic.ShowDetail(detailinfo);
        }

        /// <summary>
        /// Returns nothing, so a caller learns of a failure only through an exception raised in
        /// QueryLogic.
        /// </summary>
        public void ChangeWxCardPass(ChangeWxCardPassInfo cardinfo)
        { 
            QueryLogic.ChangeWxCardPass(cardinfo);
        }

        /// <summary>
        /// As with ChangeWxCardPass, a failure surfaces only as an exception.
        /// </summary>
        public void DelCard(DelWxCardInfo cardinfo)
        { 
            QueryLogic.DelCard(cardinfo);
        }

        public BaseResultData GetInfo(BaseInfo baseinfo)
        { 
            return QueryLogic.GetInfo(baseinfo);
        }
    }
}
