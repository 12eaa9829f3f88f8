/*
 * Turns card and binding requests into calls on DAL.QueryDAL and shapes what comes back. Each
 * method that reaches the data layer creates a new QueryDAL per call and either returns its result
 * directly or maps its status values onto a result object. CreateVipCard translates numeric codes
 * into user messages, BindVipCard copies the message and card fields from a hash object, and the
 * two status methods turn a return value of 1 into Result 0. GetInfo answers "not bound" without
 * touching the DAL when the user name is empty, null or the text "null", and Verification returns
 * a fixed string with no lookup.
 */
using System.Collections.Generic;
using System.Net.Http;
using BridaVio.Utils;
using CalmebexWeiXinPublicModel;
using Carpa.Web.Script;

namespace BridaVio.BLL
{
    public class QueryLogic
    {
        /// <summary>
        /// 身份验证验证
        /// 
        /// </summary>
        /// <returns></returns>
        public static VerificationData Verification()
        {
            // The verification string is a constant and does not depend on any input or stored
            // data.
            return new VerificationData
                {
                    VerificationStr = "HHCalmebex",
                };
        }

        /// <summary>
        /// 微信开卡生成会员卡
        /// </summary>
        /// <param name="CardInfo"></param>
        /// <returns></returns>
        public static VipCardResultData CreateVipCard(BindVipCardInfo CardInfo)
        {
            VipCardResultData vipcardresultdata = new VipCardResultData();
            DAL.QueryDAL dal = new DAL.QueryDAL();
            // The cast below throws if "result" is absent from the dictionary or its value is not
            // a boxed int.
            Dictionary<string, object> dic = dal.CreateVipCard(CardInfo);
            int result = (int)dic["result"];

            string msg = "";
            // Maps known negative codes to messages; any other code, including 0, leaves msg
            // empty.
            switch (result)
            {
                case -1://卡类型，卡已存在
                    msg = "已存在相同的卡号，请重新输入！";
                    break;
                case -2://卡类型错误
                    msg = "卡类型不存在，请重新选择！";
                    break;
                case -6://该卡不是储值卡
                    msg = "该卡对应的卡类型不是储值卡，不能录入期初储值，请修改！";
                    break;
                case -7://已建账
                    msg = "系统已经开账，不能录入或修改期初储值！";
                    break;
                case -8://不能修改极限卡
                    msg = "该卡是储值卡，不能把卡类型修改成非储值卡的卡类型！";
                    break;
                case -9://门店不存在
                    msg = "适用门店不存在或已被删除！";
                    break;
                default:
                    break;
                    
            }
            // -99 is tested outside the switch but works like another case: it only sets the
            // message.
            if (result == -99)
            {
                msg = "该用户存在会员卡，无法重复注册！";
            }

            vipcardresultdata.Result = result;
            // Any non-zero result returns early with Result set; a code not listed, such as -3,
            // returns Result -3 with no message text.
            if (result != 0)
            {
                
                vipcardresultdata.ResultMessage = msg;
                return vipcardresultdata;
            }
            // On success both "@cardno" and "@vipcardid" must be present and non-null, or the
            // lookup or ToString throws.
            vipcardresultdata.VipCarNo = dic["@cardno"].ToString();
            vipcardresultdata.VipCarId = dic["@vipcardid"].ToString();
            return vipcardresultdata;
        }

        /// <summary>
        /// 微信绑定会员
        /// </summary>
        /// <param name="CardInfo"></param>
        /// <returns></returns>
        public static VipCardResultData  BindVipCard(BindVipCardInfo CardInfo)
        {
            VipCardResultData vipcardresultdata = new VipCardResultData();
            DAL.QueryDAL dal = new DAL.QueryDAL();
            IHashObject dic = dal.BindVipCard(CardInfo);
            // The DAL's code is copied as-is before branching, so callers see it on both success
            // and failure.
            int result = dic.GetValue<int>("result", 0);
            vipcardresultdata.Result = result;
            if (result != 0)
            {
                //返回状态码不为0，则需要通过数据库取相关值
                vipcardresultdata.ResultMessage = dic.GetValue<string>("msg",string.Empty);
                return vipcardresultdata;
            }
            // On success the card number, id and validity start and end times are read as strings
            // from the hash object.
            vipcardresultdata.VipCarNo = dic.GetValue<string>("vipcarno", "");
            vipcardresultdata.VipCarId = dic.GetValue<string>("vipcarid", "");
            vipcardresultdata.BeginTime = dic.GetValue<string>("begintime","");
            vipcardresultdata.EndTime = dic.GetValue<string>("endtime","");
            return vipcardresultdata;
        }

        /// <summary>
        /// 更新会员状态
        /// </summary>
        /// <param name="updatevipcardinfo"></param>
        /// <returns></returns>
        public static ResultData UpdateVipCardStaus(UpdateVipCardInfo updatevipcardinfo)
        {
            ResultData resultdata = new ResultData();
            DAL.QueryDAL dal = new DAL.QueryDAL();
            int result = dal.UpdateVipCardStaus(updatevipcardinfo);
            // Only a return of exactly 1 counts as success; 0 or, for example, 2 both give Result
            // 1 with the failure message.
            if (result == 1)
            {
                resultdata.Result = 0;
            }
            else 
            {
                resultdata.Result = 1;
                resultdata.ResultMessage = "会员卡状态更新失败，请与商家确认!";
            }
            return resultdata;
        }

        /// <summary>
        /// 解除绑定
        /// </summary>
        /// <param name="cleanvipcardinfo"></param>
        /// <returns></returns>
        public static ResultData CleanVipCardStaus(CleanVipCardInfo cleanvipcardinfo)
        {
            ResultData resultdata = new ResultData();
            DAL.QueryDAL dal = new DAL.QueryDAL();
            int result = dal.CleanVipCardStaus(cleanvipcardinfo);
            // Same mapping as UpdateVipCardStaus: 1 becomes Result 0 and anything else becomes
            // Result 1.
            if (result == 1)
            {
                resultdata.Result = 0;
            }
            else
            {
                resultdata.Result = 1;
                resultdata.ResultMessage = "会员卡状态更新失败，请与商家确认!";
            }
            return resultdata;
        }

        /// <summary>
        /// 获取是否绑定
        /// </summary>
        /// <param name="baseinfo"></param>
        /// <returns></returns>
        public static BaseInfoResultData GetBaseInfo(BaseInfo baseinfo)
        {
            DAL.QueryDAL dal = new DAL.QueryDAL();
            // The DAL builds the result object itself; no mapping is applied here.
            return dal.GetBaseInfo(baseinfo);
        }

        /// <summary>
        /// 获取会员卡信息
        /// </summary>
        /// <param name="baseinfo"></param>
        /// <returns></returns>
        public static MemberCardData GetMemberCard(BaseInfo baseinfo)
        {
            MemberCardData memberinfo = new MemberCardData();
            DAL.QueryDAL dal = new DAL.QueryDAL();
            System.Data.DataTable dt = dal.GetMemberCard(baseinfo);
            // Exactly one row is required; zero rows or several rows both give Result -1 with
            // CardId left unset.
            if (dt.Rows.Count == 1)
            {
                memberinfo.Result = 0;
                // The card id is taken from the "cardid" column of the single row.
                memberinfo.CardId = dt.Rows[0]["cardid"].ToString();
            }
            else
            {
                memberinfo.Result = -1;
            }
            return memberinfo;
        }

        /// <summary>
        /// 自动绑定
        /// </summary>
        /// <param name="autobindinfo"></param>
        /// <returns></returns>
        public static VipCardResultData AutoBind(AutoBindInfo autobindinfo)
        {
            DAL.QueryDAL dal = new DAL.QueryDAL();
            // Returned unchanged from the DAL, as in GetBaseInfo, UnBind and ShowDetail.
            return dal.AutoBind(autobindinfo);
        }

        /// <summary>
        /// 解除绑卡
        /// </summary>
        /// <param name="baseinfo"></param>
        /// <returns></returns>
        public static UnBindResultData UnBind(BaseInfo baseinfo)
        {
            DAL.QueryDAL dal = new DAL.QueryDAL();
            return dal.UnBind(baseinfo);
        }

        /// <summary>
        /// show会员卡详情
        /// </summary>
        /// <param name="detailinfo"></param>
        /// <returns></returns>
        public static ShowDetailResultData ShowDetail(ShowDetailInfo detailinfo)
        {
            DAL.QueryDAL dal = new DAL.QueryDAL();

            return dal.ShowDetail(detailinfo);
        }

        /// <summary>
        /// 更改会员卡密码
        /// </summary>
        /// <param name="cardinfo"></param>
        /// <returns></returns>
        public static void ChangeWxCardPass(ChangeWxCardPassInfo cardinfo)
        {
            DAL.QueryDAL dal = new DAL.QueryDAL();
            // The method returns void, so no status from the password change is reported to the
            // caller.
            dal.ChangeWxCardPass(cardinfo);
        }

        /// <summary>
        /// 删除本地微信会员卡
        /// </summary>
        /// <param name="cardinfo"></param>
        /// <returns></returns>
        public static void DelCard(DelWxCardInfo cardinfo)
        {
            DAL.QueryDAL dal = new DAL.QueryDAL();
            // As with ChangeWxCardPass, nothing is returned to show whether the delete took
            // effect.
            dal.DelCard(cardinfo);
        }

        /// <summary>
        /// 获取绑定信息和会员名称
        /// </summary>
        /// <param name="baseinfo"></param>
        /// <returns></returns>
        public static BaseResultData GetInfo(BaseInfo baseinfo)
        {
            BaseResultData baseresultdata = new BaseResultData();
            //如果用户名为空，返回未绑定
            if (string.IsNullOrEmpty(baseinfo.UserName) || baseinfo.UserName == "null")
            {
                // The literal text "null" counts as a missing name, so a client sending it gets
                // Result 0 with IsBinding false and empty card fields.
                baseresultdata.Result = 0;
                baseresultdata.IsBinding = false;
                baseresultdata.CardNo = string.Empty;
                baseresultdata.CardID = string.Empty;
                baseresultdata.Name = string.Empty;
                return baseresultdata;
            }
            // Only a real user name reaches the DAL lookup.
            DAL.QueryDAL dal = new DAL.QueryDAL();
            return dal.GetInfo(baseinfo);
        }
    }
}
