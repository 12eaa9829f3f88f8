/*
 * Data access for membership cards that are linked to WeChat cards. Each method opens its own
 * GraspDBHelper in a using block, disposed on exit. When the incoming UserName is empty, most
 * methods get the helper from Common.GraspDBHelperFormCardId with the WeChat card id; otherwise
 * they use Common.GraspDBHelperFormUserName. Values are put into SQL text after passing through
 * SqlText, or sent as parameters. Results come back as numeric result codes plus Chinese messages.
 * The cardid that BindVipCard returns as vipcarid is the same VIPCards.CardID column that
 * UpdateVipCardStaus and CleanVipCardStaus filter on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Carpa.Web.Script;
using BridaVio.Utils;
using CalmebexWeiXinPublicModel;

namespace BridaVio.DAL
{
    /// <summary>
    /// The class holds no fields, so its methods share no state and can be called in any order or
    /// concurrently on one instance.
    /// </summary>
    internal class QueryDAL
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubles every single quote so the value stays inside the surrounding '...' literal:
            // O'Neil becomes O''Neil. A null value stays null, and string.Format renders a null
            // argument as an empty string, so a null filter becomes ''.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 领取会员卡
        /// </summary>
        public Dictionary<string, object> CreateVipCard(BindVipCardInfo CardInfo)
        {

            // Both branches send identical parameters to P_hh_CreateVipCard and differ only in how
            // the database helper is obtained: by WeChat card id when UserName is null or empty,
            // otherwise by user name.
            if (string.IsNullOrEmpty(CardInfo.UserName))
            {
                using (GraspDBHelper dbhelper = Common.GraspDBHelperFormCardId(CardInfo.CardID))
                {
                    dbhelper.AddParameter("@OpenID", CardInfo.OpenID);
                    dbhelper.AddParameter("@wxCardID", CardInfo.CardID);
                    dbhelper.AddParameter("@Name", CardInfo.Name);
                    dbhelper.AddParameter("@Mobile", CardInfo.Mobile);
                    dbhelper.AddParameter("@HandOutDate", CardInfo.BeginTime);
                    dbhelper.AddParameter("@ValidDate", CardInfo.EndTime);
                    // Declared as outputs so the procedure can hand back the new card's id and
                    // number through the call below; the empty string is only their starting
                    // value.
                    dbhelper.AddOutputParameter("@VipCardid", string.Empty);
                    dbhelper.AddOutputParameter("@CardNo", string.Empty);
                    return dbhelper.ExecuteProcedureReturnValueAndOut("P_hh_CreateVipCard");
                }
            }
            else
            {
                using (GraspDBHelper dbhelper = Common.GraspDBHelperFormUserName(CardInfo.UserName))
                {
                    dbhelper.AddParameter("@OpenID", CardInfo.OpenID);
                    dbhelper.AddParameter("@wxCardID", CardInfo.CardID);
                    dbhelper.AddParameter("@Name", CardInfo.Name);
                    dbhelper.AddParameter("@Mobile", CardInfo.Mobile);
                    dbhelper.AddParameter("@HandOutDate", CardInfo.BeginTime);
                    dbhelper.AddParameter("@ValidDate", CardInfo.EndTime);
                    dbhelper.AddOutputParameter("@VipCardid", string.Empty);
                    dbhelper.AddOutputParameter("@CardNo", string.Empty);
                    return dbhelper.ExecuteProcedureReturnValueAndOut("P_hh_CreateVipCard");
                }
            }
        }

        /// <summary>
        /// 绑定
        /// </summary>
        public IHashObject BindVipCard(BindVipCardInfo CardInfo)
        {
            IHashObject retVal = new HashObject();
            string strSQL = string.Empty;
            // ToLower makes the "oldinfo" test case-insensitive. That type looks the card up by
            // holder name and phone; any other type looks it up by card number.
            if (CardInfo.CardType.ToLower() == "oldinfo")
            {
                strSQL = string.Format("SELECT * FROM dbo.VIPCards WHERE HolderName='{0}'AND HolderTel='{1}'", SqlText(CardInfo.Name), SqlText(CardInfo.Mobile));
            }
            else
            {
                strSQL = string.Format("SELECT * FROM dbo.VIPCards WHERE CardNo='{0}' ", SqlText(CardInfo.CardNO));
            }





            // The branch without UserName runs every check, including the two WeChat card-type
            // checks. The UserName branch stops after the card-state checks. Failures return a
            // negative result code and a msg; success returns result 0 with no msg key.
            if (string.IsNullOrEmpty(CardInfo.UserName))
            {
                using (GraspDBHelper dbhelper = Common.GraspDBHelperFormCardId(CardInfo.CardID))
                {
                    #region 查询是否已经激活
                    // Any card in this database already holding this openid ends the bind with -1,
                    // so one WeChat user gets at most one card here.
                    string str1 = string.Format("SELECT * FROM dbo.VIPCards WHERE wxopenid='{0}'", SqlText(CardInfo.OpenID));
                    DataTable dt1 = dbhelper.ExecuteDataTable(str1);
                    if (dt1.Rows.Count > 0)
                    {
                        retVal["result"] = -1;
                        retVal["msg"] = "您已有该商家的会员卡，请勿重复绑定！";
                        return retVal;
                    }
                    #endregion

                    #region 查询用户信息
                    DataTable dt = dbhelper.ExecuteDataTable(strSQL);
                    // Zero matches give -1. More than one gives -2; for example, two cards with
                    // the same holder name and phone under "oldinfo".
                    if (dt.Rows.Count == 0)
                    {
                        retVal["result"] = -1;
                        retVal["msg"] = "未找到相关会员卡,请与联系商家！";
                        return retVal;
                    }
                    if (dt.Rows.Count > 1)
                    {
                        retVal["result"] = -2;
                        retVal["msg"] = "该信息有多条会员卡记录,请与商家联系！";
                        return retVal;
                    }
                    // A card whose wxopenid is non-empty is already bound to someone, giving -3.
                    // CleanVipCardStaus writes '' to this column, which this test treats as
                    // unbound.
                    string wxopenid = dt.Rows[0]["wxopenid"].ToString();
                    if (!string.IsNullOrEmpty(wxopenid))
                    {
                        retVal["result"] = -3;
                        retVal["msg"] = "该会员卡已绑定微信号，请勿重复绑定！";
                        return retVal;
                    }
                    // cardstate is compared as text after ToString. "1" (stopped) and "2"
                    // (reported lost) both give -3, the same code as already bound, so only msg
                    // tells them apart. Any other value, including "0", passes.
                    string state = dt.Rows[0]["cardstate"].ToString();
                    if (state == "1")
                    {
                        retVal["result"] = -3;
                        retVal["msg"] = "该会员卡已停用，无法绑定，请联系商家！";
                        return retVal;
                    }
                    if (state == "2")
                    {
                        retVal["result"] = -3;
                        retVal["msg"] = "该会员卡已挂失，无法绑定，请联系商家！";
                        return retVal;
                    }


                    // Values are read with ToString, so handoutdate and validdate are returned as
                    // strings formatted by the current culture, not as DateTime.
                    string vipcarno = dt.Rows[0]["cardno"].ToString();
                    string vipcardid = dt.Rows[0]["cardid"].ToString();
                    string begintime = dt.Rows[0]["handoutdate"].ToString();
                    string endtime = dt.Rows[0]["validdate"].ToString();
                    #endregion


                    #region 查询会员卡
                    // Collects the distinct WeChat card ids bound to this card's type. The inner
                    // JOIN on WxPublicCardBind drops types with no binding, giving 0 rows and -4;
                    // a type bound to two WeChat cards gives 2 rows and -5.
                    string vipcard = " SELECT  DISTINCT  wt.CardID FROM    dbo.VIPCards vc ";
                    vipcard += " LEFT JOIN dbo.VIPCardTypes vt ON vc.CardTypeID = vt.CardTypeID ";
                    vipcard += string.Format(" JOIN dbo.WxPublicCardBind wt ON vt.CardTypeID = wt.CardTypeID WHERE   vc.CardID =  '{0}' ", SqlText(vipcardid));
                    DataTable dtcard = dbhelper.ExecuteDataTable(vipcard);
                    if (dtcard.Rows.Count == 0)
                    {
                        retVal["result"] = -4;
                        retVal["msg"] = "您的会员卡类型未绑定微信会员卡,请与商家联系！";
                        return retVal;
                    }
                    if (dtcard.Rows.Count > 1)
                    {
                        retVal["result"] = -5;
                        retVal["msg"] = "您的会员卡类型绑定多个微信会员卡,请与商家联系！";
                        return retVal;
                    }
                    #endregion

                    #region 查询会员卡类型
                    // Checks that the requested WeChat card id is the one bound to this card's
                    // type, and requires exactly one row. If the type is bound to X but the
                    // request carries Y, the query returns 0 rows and the result is -5, the same
                    // code used above for multiple bindings.
                    string vipcardtype = string.Format("SELECT * FROM dbo.WxPublicCardBind b LEFT JOIN dbo.VIPCardTypes t ON b.CardTypeID = t.CardTypeID LEFT JOIN dbo.VIPCards v ON t.CardTypeID = v.CardTypeID  WHERE b.CardID='{0}' AND v.CardID='{1}'", SqlText(CardInfo.CardID), SqlText(vipcardid));
                    DataTable dtcardtype = dbhelper.ExecuteDataTable(vipcardtype);
                    if (dtcardtype.Rows.Count != 1)
                    {
                        retVal["result"] = -5;
                        retVal["msg"] = "您的会员类型不属于该会员卡,无法领取，请与商家联系！";
                        return retVal;
                    }
                    #endregion

                    // The key names vipcarno and vipcarid are spelled this way, and callers must
                    // read them with exactly these spellings.
                    retVal["result"] = 0;
                    retVal["vipcarno"] = vipcarno;
                    retVal["vipcarid"] = vipcardid;
                    retVal["begintime"] = begintime;
                    retVal["endtime"] = endtime;

                    return retVal;

                }
            }
            else
            {
                // Same openid, lookup and state checks as above with slightly different messages,
                // but no card-type checks. CardInfo.CardID is therefore never consulted in this
                // branch.
                using (GraspDBHelper dbhelper = Common.GraspDBHelperFormUserName(CardInfo.UserName))
                {
                    #region 查询是否已经激活
                    string str1 = string.Format("SELECT * FROM dbo.VIPCards WHERE wxopenid='{0}'", SqlText(CardInfo.OpenID));
                    DataTable dt1 = dbhelper.ExecuteDataTable(str1);
                    if (dt1.Rows.Count > 0)
                    {
                        retVal["result"] = -1;
                        retVal["msg"] = "您已有该商家的会员卡，请勿重复绑定！";
                        return retVal;
                    }
                    #endregion

                    #region 查询用户信息
                    DataTable dt = dbhelper.ExecuteDataTable(strSQL);
                    if (dt.Rows.Count == 0)
                    {
                        retVal["result"] = -1;
                        retVal["msg"] = "未找到相关会员,请与联系商家！";
                        return retVal;
                    }
                    if (dt.Rows.Count > 1)
                    {
                        retVal["result"] = -2;
                        retVal["msg"] = "该信息有多条会员记录,请与商家联系！";
                        return retVal;
                    }
                    string wxopenid = dt.Rows[0]["wxopenid"].ToString();
                    if (!string.IsNullOrEmpty(wxopenid))
                    {
                        retVal["result"] = -3;
                        retVal["msg"] = "该会员已绑定微信号，请勿重复绑定！";
                        return retVal;
                    }
                    string state = dt.Rows[0]["cardstate"].ToString();
                    if (state == "1")
                    {
                        retVal["result"] = -3;
                        retVal["msg"] = "该会员卡已停用，无法绑定，请联系商家！";
                        return retVal;
                    }
                    if (state == "2")
                    {
                        retVal["result"] = -3;
                        retVal["msg"] = "该会员卡已挂失，无法绑定，请联系商家！";
                        return retVal;
                    }


                    string vipcarno = dt.Rows[0]["cardno"].ToString();
                    string vipcardid = dt.Rows[0]["cardid"].ToString();
                    string begintime = dt.Rows[0]["handoutdate"].ToString();
                    string endtime = dt.Rows[0]["validdate"].ToString();
                    #endregion


                    retVal["result"] = 0;
                    retVal["vipcarno"] = vipcarno;
                    retVal["vipcarid"] = vipcardid;
                    retVal["begintime"] = begintime;
                    retVal["endtime"] = endtime;

                    return retVal;

                }
            }

        }



        /// <summary>
        /// 更新会员卡状态
        /// 领卡时
        /// </summary>
        /// <param name="updatevipcardinfo">更新信息</param>
        /// <returns>状态</returns>
        public int UpdateVipCardStaus(UpdateVipCardInfo updatevipcardinfo)
        {
            // Without UserName, writes openid, WeChat card id and the decrypted card code to the
            // VIPCards row whose CardID equals VipCarID. With UserName, only wxopenid is written.
            // Each branch returns what ExecuteNonQuerySQL returns, or -1 after logging when
            // anything throws.
            if (string.IsNullOrEmpty(updatevipcardinfo.UserName))
            {

                try
                {
                    using (GraspDBHelper dbhelper = Common.GraspDBHelperFormCardId(updatevipcardinfo.CardID))
                    {
                        //更新会员卡
                        string strSql = "UPDATE dbo.VIPCards SET wxopenid='{0}' , wxcardid ='{1}',wxcardcode='{2}' WHERE CardID='{3}'";
                        strSql = string.Format(strSql, SqlText(updatevipcardinfo.OpenID), SqlText(updatevipcardinfo.CardID), SqlText(updatevipcardinfo.DecryptResultCode), SqlText(updatevipcardinfo.VipCarID));
                        return dbhelper.ExecuteNonQuerySQL(strSql);
                    }
                }
                catch (Exception ex)
                {
                    // Logs every value that went into the UPDATE, so a failed write can be matched
                    // to its card and WeChat user.
                    Log.WriteLog("从会员卡更新会员卡状态失败", string.Format("会员卡编号:{0}更新失败！openid:{1},wxcardid:{2},wxcardcode:{3},失败原因:{4}", updatevipcardinfo.VipCarID,updatevipcardinfo.OpenID,updatevipcardinfo.CardID, updatevipcardinfo.DecryptResultCode, ex.Message), true);
                    return -1;
                }
            }
            else
            {
                try
                {
                    using (GraspDBHelper dbhelper = Common.GraspDBHelperFormUserName(updatevipcardinfo.UserName))
                    {
                        //更新会员卡
                        string strSql = "UPDATE dbo.VIPCards SET wxopenid='{0}'  WHERE CardID='{1}'";
                        strSql = string.Format(strSql, SqlText(updatevipcardinfo.OpenID), SqlText(updatevipcardinfo.VipCarID));
                        return dbhelper.ExecuteNonQuerySQL(strSql);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLog("从绑定更新会员卡状态失败", string.Format("会员卡编号:{0}更新失败！openid:{1},失败原因:{2}", updatevipcardinfo.VipCarID, updatevipcardinfo.OpenID, ex.Message), true);
                    return -1;
                }
            }
        }

        /// <summary>
        /// 清空会员卡的wxopenid wxcardid wxccardcode
        /// </summary>
        /// <param name="cleanvipcardinfo">会员卡编号，用户名</param>
        public int CleanVipCardStaus(CleanVipCardInfo cleanvipcardinfo)
        {
            // Always uses the user-name helper. It writes empty strings rather than NULL, which
            // the IsNullOrEmpty checks in BindVipCard and AutoBind read as not bound or not
            // activated. It returns the ExecuteNonQuerySQL result, or -1 after logging an
            // exception.
            try
            {
                using (GraspDBHelper dbhelper = Common.GraspDBHelperFormUserName(cleanvipcardinfo.UserName))
                {
                    //更新会员卡
                    string strSql = "UPDATE dbo.VIPCards SET wxopenid='' , wxcardid ='',wxcardcode='' WHERE CardID='{0}'";
                    strSql = string.Format(strSql, SqlText(cleanvipcardinfo.VipCarID));
                    return dbhelper.ExecuteNonQuerySQL(strSql);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("清空会员卡状态失败", string.Format("会员卡编号:{0}，更新失败！失败原因:{1}", cleanvipcardinfo.VipCarID,ex.Message), true);
                return -1;
            }
        }



        /// <summary>
        /// 获取基本信息,主要是通过openid绑定的情况来判断是否需要绑定
        /// </summary>
        /// <param name="baseinfo">基本信息</param>
        /// <returns>卡号，姓名，绑定情况</returns>
        public BaseInfoResultData GetBaseInfo(BaseInfo baseinfo)
        {
            BaseInfoResultData data = new BaseInfoResultData();

            // The LEFT JOIN keeps cards whose type has no WeChat binding, and ISNULL turns the
            // missing CardID into ''. A type bound to several WeChat cards yields one row per
            // binding for a single card, which lands in the multiple-records branch below.
            string sql = string.Format("SELECT v.CardNo,ISNULL(w.CardID,'') AS CardID ,v.HolderName,v.wxcardcode FROM dbo.VIPCards v LEFT JOIN dbo.WxPublicCardBind w ON w.CardTypeID = v.CardTypeID WHERE  wxopenid='{0}'", SqlText(baseinfo.OpenID));

            using (GraspDBHelper dbhelper = Common.GraspDBHelperFormUserName(baseinfo.UserName))
            {
                var dt = dbhelper.ExecuteDataTable(sql);
                // The three count tests are separate ifs, not else-ifs, but their conditions are
                // exclusive, so exactly one runs.
                if (dt.Rows.Count == 0)
                {
                    //没有找到
                    //未绑定
                    data.Result = 0;
                    data.isBind = false;

                    data.CardNo = string.Empty;
                    data.CardId = string.Empty;
                    data.Name = string.Empty;
                    data.WxCardCode = string.Empty;
                }
                // Result 1 marks ambiguity here, whereas GetInfo uses -1 for the same case. isBind
                // and the card fields keep whatever defaults BaseInfoResultData gives them.
                if (dt.Rows.Count > 1)
                {
                    //有多条记录
                    data.Result = 1;
                    data.ResultMessage = "该信息有多条会员卡记录,请与商家联系！";
                }
                if (dt.Rows.Count == 1)
                {
                    //已绑定
                    data.Result = 0;
                    data.isBind = true;

                    data.CardNo = dt.Rows[0]["cardno"].ToString();
                    data.CardId = dt.Rows[0]["cardid"].ToString();
                    data.Name = dt.Rows[0]["holdername"].ToString();
                    data.WxCardCode = dt.Rows[0]["wxcardcode"].ToString();
                }
                return data;
            }
        }

        /// <summary>
        /// 得绑定的会员卡编号信息
        /// </summary>
        /// <returns>会员卡编号集</returns>
        public DataTable GetMemberCard(BaseInfo baseinfo)
        {
            using (GraspDBHelper db = Common.GraspDBHelperFormUserName(baseinfo.UserName))
            {
                // Returns the raw table, one row per card-and-binding pair. The LEFT JOIN gives a
                // row with a NULL CardID for a bound card whose type has no WeChat binding, and
                // several rows when the type has several bindings.
                return db.ExecuteDataTable(string.Format("SELECT w.CardID FROM dbo.VIPCards c  LEFT JOIN dbo.WxPublicCardBind w ON w.CardTypeID = c.CardTypeID WHERE c.wxopenid = '{0}'", SqlText(baseinfo.OpenID)));              
            }           
        }

        /// <summary>
        /// 激活会员卡
        /// </summary>
        /// <param name="autobindinfo">激活信息</param>
        /// <returns>激活会员卡信息</returns>
        public VipCardResultData AutoBind(AutoBindInfo autobindinfo)
        {
            VipCardResultData data = new VipCardResultData();           
            // The helper is always chosen by WeChat card id; AutoBindInfo's user name is not
            // consulted.
            using (GraspDBHelper dbhelper = Common.GraspDBHelperFormCardId(autobindinfo.CardID))
            {
                var dt = dbhelper.ExecuteDataTable(string.Format("SELECT * FROM VIPCards WHERE wxopenid ='{0}'", SqlText(autobindinfo.OpenID)));
                // Requires exactly one card carrying this openid. Zero or several give -1 with no
                // ResultMessage set.
                if (dt.Rows.Count == 1)
                {
                    // Same filter as the query above, so it reads the wxcardcode of the same
                    // single row.
                    var dt1 = dbhelper.ExecuteDataTable(string.Format("SELECT  wxcardcode  FROM VIPCards WHERE wxopenid ='{0}'", SqlText(autobindinfo.OpenID)));
                    string code = dt1.Rows[0]["wxcardcode"].ToString();
                    // An empty wxcardcode means the card has not yet been activated as a WeChat
                    // card. A non-empty code means it already has been, giving -2.
                    if (string.IsNullOrEmpty(code))
                    {
                        // Inner JOIN, so a card type with no WeChat binding returns no rows and
                        // gives -3. If the type has several bindings, only the first row returned
                        // is compared below.
                        DataTable dt2 = dbhelper.ExecuteDataTable(string.Format("SELECT w.CardID FROM dbo.VIPCards c  JOIN dbo.WxPublicCardBind w ON w.CardTypeID = c.CardTypeID WHERE c.wxopenid = '{0}'", SqlText(autobindinfo.OpenID)));
                        if (dt2.Rows.Count == 0)
                        {
                            data.ResultMessage = "您的会员卡类型，商户尚未绑定会员卡，请联系商家处理！";
                            data.Result = -3;
                        }
                        else
                        {
                            string cardid = dt2.Rows[0]["cardid"].ToString();
                            // An ordinal, case-sensitive comparison between the bound WeChat card
                            // id and the one being activated. Any mismatch gives -4.
                            if (cardid == autobindinfo.CardID)
                            {
                                #region 正常
                                data.Result = 0;
                                // Card details come from the first query's row, not from dt2.
                                data.VipCarNo = dt.Rows[0]["cardno"].ToString();
                                data.VipCarId = dt.Rows[0]["cardid"].ToString();
                                data.BeginTime = dt.Rows[0]["handoutdate"].ToString();
                                data.EndTime = dt.Rows[0]["validdate"].ToString();
                                #endregion
                            }
                            else
                            {
                                data.ResultMessage = "您所激活的会员卡与您的会员卡类型不匹配，请联系商家处理！";
                                data.Result = -4;
                            }
                        }
                    }
                    else
                    {
                        data.ResultMessage = "您已经领取过会员卡，无法再次激活！";
                        data.Result = -2;
                    }

                }
                else
                {
                    data.Result = -1;
                }
                return data;
            }
        }

        /// <summary>
        /// 解绑
        /// </summary>
        /// <returns>会员卡信息</returns>
        public UnBindResultData UnBind(BaseInfo baseinfo)
        {
            UnBindResultData data = new UnBindResultData();
            using (GraspDBHelper dbhelper = Common.GraspDBHelperFormUserName(baseinfo.UserName))
            { 
                // Only reads and changes nothing. It returns the identifiers tied to this openid;
                // clearing those columns is what CleanVipCardStaus does.
                var dt = dbhelper.ExecuteDataTable(string.Format("SELECT * FROM VIPCards WHERE wxopenid ='{0}'", SqlText(baseinfo.OpenID)));
                if (dt.Rows.Count == 1)
                {
                    // Fields are filled only when exactly one card carries the openid. Zero or
                    // several give -1 with a message.
                    data.CardNo = dt.Rows[0]["cardno"].ToString();
                    data.WxCardCode = dt.Rows[0]["wxcardcode"].ToString();
                    data.WxCardId = dt.Rows[0]["wxcardid"].ToString();
                    data.CarId = dt.Rows[0]["cardid"].ToString();
                    data.Result = 0;
                }
                else
                {
                    data.ResultMessage = "未找到相关会员信息无法解绑！";
                    data.Result = -1;
                }
            }           

            return data;
        }

        /// <summary>
        /// 我的会员卡详情
        /// </summary>
        public ShowDetailResultData ShowDetail(ShowDetailInfo detailinfo)
        {
            ShowDetailResultData data = new ShowDetailResultData();
            
            #region 添加返回信息
            // CardStateName maps CardState 0, 1 and 2 to in use, stopped and lost, with anything
            // else shown as unknown. NowIntegralQty is computed further down as NowIntegralQty
            // minus UsedIntegral.
            string strsql = "select DISTINCT  CardID,CardNo,HandOutDate,ValidDate,A.CardTypeid,CardState,(case CardState when 0 then '使用' when 1 then '停用' when 2 then '挂失' else '不明' end) AS CardStateName";
            strsql = strsql + ",B.AutoDiscount, B.Integral, B.Extend,HolderName,HolderID,HolderTel,HolderBirthday,HolderAdd,A.Comment,B.CardTypeName,B.Discount,isnull(LastDate,'') LastDate,isnull(LastTotal,0) LastTotal";
            strsql = strsql + ",isnull(LastRate,100) LastRate,isnull(LastDiscountTotal,0) LastDiscountTotal,isnull(NowTotal,0) NowTotal";
            // NowRate is the type's fixed discount when autodiscount is 0. Otherwise it is the
            // tier rate whose range [discountbegin, discountend) contains NowTotal, falling back
            // to the type discount when no tier matches. For example, NowTotal 1500 with a tier of
            // 1000 to 2000 at 90 gives 90.
            strsql = strsql + ",NowRate=isnull(case when B.autodiscount=0 then B.discount else (select discountRate from vipcardautodiscounts C where B.cardtypeid=C.cardtypeid and A.NowTotal>=C.discountbegin and A.NowTotal<discountend) end, B.discount )";
            strsql = strsql + ",isnull(NowDiscountTotal,0) NowDiscountTotal,a.BtypeID, A.IniTotal,A.IniSave,A.SumSave,A.CurSave,A.NowIntegralQty - A.UsedIntegral NowIntegralQty,A.IniIntegralQty,a.SaveMenID ";
            // The openid is sent as the @openid parameter added below rather than formatted into
            // the text. The comma join with A.CardTypeID=B.CardTypeID acts as an inner join, so
            // cards without a type row are not found.
            strsql = strsql + " from  VIPCards A ,VIPCardTypes B where  A.CardTypeID=B.CardTypeID and wxopenid = @openid order by CardNo";
            #endregion
            // The helper is picked by UserName presence, the same rule that CreateVipCard and
            // BindVipCard follow in their branches.
            using (GraspDBHelper dbhelper = string.IsNullOrEmpty(detailinfo.UserName) ? Common.GraspDBHelperFormCardId(detailinfo.CardID) : Common.GraspDBHelperFormUserName(detailinfo.UserName))
            {
                dbhelper.AddParameter("@openid", detailinfo.OpenID);
                var dt = dbhelper.ExecuteDataTable(strsql);
                if (dt.Rows.Count == 0)
                {
                    data.Result = -1;
                    data.ResultMessage = "未找到该账号相关信息，请先注册或绑定您的账号！";
                    return data;
                }
                if (dt.Rows.Count > 1)
                {
                    data.Result = -2;
                    data.ResultMessage = "该信息有多条会员卡记录,请与商家联系！";
                    return data;
                }
                data.HolderName = dt.Rows[0]["holdername"].ToString();
                data.CarNo = dt.Rows[0]["cardno"].ToString();

                // Math.Round(decimal, 2) uses banker's rounding by default, so 12.345 becomes
                // 12.34 and 12.355 becomes 12.36.
                data.NowIntegralQty = Math.Round(Convert.ToDecimal(dt.Rows[0]["nowintegralqty"]), 2);
                data.NowTotal = Math.Round(Convert.ToDecimal(dt.Rows[0]["nowtotal"]), 2);
                data.Cursave = Math.Round(Convert.ToDecimal(dt.Rows[0]["cursave"]), 2);
              
                data.Discount = Convert.ToDouble(dt.Rows[0]["discount"]);
                data.CardTypeName = dt.Rows[0]["cardtypename"].ToString();
                data.HandOutDate = dt.Rows[0]["handoutdate"].ToString();

                data.CardStateName = dt.Rows[0]["cardstatename"].ToString();
                return data;
            }
        }

        /// <summary>
        /// 修改会员卡审核状态
        /// </summary>
        public void ChangeWxCardPass(ChangeWxCardPassInfo cardinfo)
        {
            // Any exception is logged and swallowed, so the caller receives no signal. The UPDATE
            // may already have run when a later step fails.
            try
            {
                using (GraspDBHelper dbhelper = Common.GraspDBHelperFormUserName(cardinfo.UserName))
                {
                    // Passed is set to 1 on approval and 2 otherwise, on the WxPublicCardType row
                    // for this card id.
                    dbhelper.ExecuteNonQuerySQL(string.Format("UPDATE dbo.WxPublicCardType SET Passed = '{0}' WHERE CardID='{1}'", cardinfo.isPass ? 1 : 2, SqlText(cardinfo.CardId)));
                    // Reads the row back only to get brandname and title for the notification
                    // text.
                    var drcard = dbhelper.ExecuteFirstRowSQL(string.Format("SELECT * FROM WxPublicCardType WHERE CardID='{0}'", SqlText(cardinfo.CardId)));
                    // These parameters are added without an @ prefix and are consumed by the
                    // Xw_SendMsg procedure call at the end.
                    dbhelper.AddParameter("SendID", "00000");
                    dbhelper.AddParameter("ReciveID", "00000");
                    dbhelper.AddParameter("MSG", string.Format("您的微信会员卡【{0}】【{1}】审核{2}，可正常使用！",drcard["brandname"],drcard["title"],  cardinfo.isPass ? "成功" : "未成功"));
                    dbhelper.AddParameter("MSGAddtion", string.Empty);
                    dbhelper.AddParameter("MSGType", "0");
                    dbhelper.ExecuteNonQueryProcedure("Xw_SendMsg");
                }

            }
            catch (Exception ex)
            {
                
                Log.WriteLog("审核成功保存失败", string.Format("会员卡编号:{0}审核成功，保存失败！失败原因:{1}", cardinfo.CardId,ex.Message), true);
             
            }
           

            
        }



        //会员卡删除时,同时解绑
        /// <summary>
        /// 解绑
        /// </summary>
        public void DelCard(DelWxCardInfo cardinfo)
        {
            using (GraspDBHelper dbhelper = Common.GraspDBHelperFormUserName(cardinfo.UserName))
            {
                // Matches by wxcardcode, not CardID, and clears wxcardid and wxcardcode but leaves
                // wxopenid. GetBaseInfo and GetInfo therefore still report the member as bound
                // afterwards.
                dbhelper.ExecuteNonQuerySQL(string.Format("UPDATE VIPCards SET  wxcardid='', wxcardcode=''  WHERE wxcardcode='{0}'", SqlText(cardinfo.CardCode)));
            }
        }


        /// <summary>
        /// 获取基本信息,主要是通过openid绑定的情况来判断是否需要绑定
        /// </summary>
        /// <param name="baseinfo">基本信息</param>
        /// <returns>卡号，姓名，绑定情况</returns>
        public BaseResultData GetInfo(BaseInfo baseinfo)
        {
            BaseResultData data = new BaseResultData();

            // Same query as GetBaseInfo. This method differs in its null-table check, its result
            // codes and the extra WxcardCode field.
            string sql = string.Format("SELECT v.CardNo,ISNULL(w.CardID,'') AS CardID ,v.HolderName,v.wxcardcode FROM dbo.VIPCards v LEFT JOIN dbo.WxPublicCardBind w ON w.CardTypeID = v.CardTypeID WHERE  wxopenid='{0}'", SqlText(baseinfo.OpenID));

            using (GraspDBHelper dbhelper = Common.GraspDBHelperFormUserName(baseinfo.UserName))
            {
                var dt = dbhelper.ExecuteDataTable(sql);
                // A null table is treated like zero rows and reported as not bound, with Result 0.
                if (dt == null)
                {
                    //没有找到
                    //未绑定
                    data.Result = 0;
                    data.IsBinding = false;

                    data.CardNo = string.Empty;
                    data.CardID = string.Empty;
                    data.Name = string.Empty;

                    return data;
                }
                if (dt.Rows.Count == 0)
                {
                    //没有找到
                    //未绑定
                    data.Result = 0;
                    data.IsBinding = false;

                    data.CardNo = string.Empty;
                    data.CardID = string.Empty;
                    data.Name = string.Empty;

                    return data;
                    
                    
                }
                // Several rows, including one card whose type has several WeChat bindings, give -1
                // here rather than the 1 used by GetBaseInfo.
                if (dt.Rows.Count > 1)
                {
                    //有多条记录
                    data.Result = -1;
                    data.ResultMessage = "该用户有多条会员卡记录,请与商家联系！";

                    return data;

                    
                }
                if (dt.Rows.Count == 1)
                {
                    //已绑定
                    data.Result = 0;
                    // IsBinding is true only when exactly one row matches the openid.
                    data.IsBinding = true;

                    data.CardNo = dt.Rows[0]["cardno"].ToString();
                    data.CardID = dt.Rows[0]["cardid"].ToString();
                    data.Name = dt.Rows[0]["holdername"].ToString();

                    data.WxcardCode = dt.Rows[0]["wxcardcode"].ToString();


                    return data;

                  
                }


                return data;




               
            }
        }
    }
}
