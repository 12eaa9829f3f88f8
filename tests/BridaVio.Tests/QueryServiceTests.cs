/*
 * Seeds VIPCards rows in shopdb through the fixture's Exec, posts JSON requests to QueryService
 * with the fixture's Post, and checks both the answer's fields and the rows left behind. Failures
 * show up as nonzero Result codes with fixed Chinese messages. An unknown UserName instead gives a
 * failed HTTP response plus a line in the day's log.
 */
using Xunit;

namespace BridaVio.Tests
{
    /// <summary>
    /// QueryService's jobs against the account set "shopdb", each on cards of its own.
    /// </summary>
    [Collection("services")]
    public class QueryServiceTests
    {
        private readonly ServicesFixture services;

        public QueryServiceTests(ServicesFixture services)
        {
            this.services = services;
        }

        /// <summary>
        /// Inserts one card of type 1, valid from 2026-01-01 to 2027-01-01, with an empty wxcardid.
        /// string.Format splices the arguments in as they are, so they must hold no single quote.
        /// The id doubles as the phone suffix: Card("102", ...) stores HolderTel 138102. extra and
        /// extraValues, each starting with a comma, append further columns and their values.
        /// </summary>
        private void Card(string id, string no, string name, string openid = "", string code = "", int state = 0, string extra = "", string extraValues = "")
        {
            services.Exec("shopdb", string.Format("INSERT INTO VIPCards (CardID, CardNo, CardTypeID, CardState, HandOutDate, ValidDate, HolderName, HolderTel, wxopenid, wxcardid, wxcardcode{6}) " +
                "VALUES ({0}, '{1}', 1, {5}, '2026-01-01', '2027-01-01', '{2}', '138{0}', '{3}', '', '{4}'{7})", id, no, name, openid, code, state, extra, extraValues));
        }

        /// <summary>
        /// column may be any SQL expression, such as the || concatenation used below to read three
        /// fields in one value; Rows[0] throws when no row has that CardID.
        /// </summary>
        private string CardField(string id, string column)
        {
            return services.Exec("shopdb", "SELECT " + column + " FROM VIPCards WHERE CardID = " + id).Rows[0][0].ToString();
        }

        [Fact]
        public void CreateVipCardThenTheSameOpenIdAgain()
        {
            string request = "{\"CardInfo\": {\"CardID\": \"wxcard1\", \"OpenID\": \"o-create\", \"Name\": \"张三\", \"Mobile\": \"13800000000\", \"BeginTime\": \"2026-01-01\", \"EndTime\": \"2027-01-01\"}}";
            var created = services.Post("QueryService/CreateVipCard", request);
            Assert.Equal(0, (int)created["Result"]);
            // VipCarId is the CardID of the inserted row, whose CardNo must match the number
            // answered.
            Assert.Equal((string)created["VipCarNo"], CardField((string)created["VipCarId"], "CardNo"));
            Assert.Equal("o-create", CardField((string)created["VipCarId"], "wxopenid"));

            // The same OpenID now owns a card, so the second call must be refused with -99.
            var again = services.Post("QueryService/CreateVipCard", request);
            Assert.Equal(-99, (int)again["Result"]);
            Assert.Equal("该用户存在会员卡，无法重复注册！", (string)again["ResultMessage"]);
        }

        [Fact]
        public void BindVipCardByNumberByNameAndMobileAndAlreadyBound()
        {
            Card("101", "B101", "李四");
            Card("102", "B102", "王五");
            // Card 103 already carries an OpenID, so binding it below must fail with -3.
            Card("103", "B103", "赵六", openid: "o-103");

            var byNumber = services.Post("QueryService/BindVipCard", "{\"CardInfo\": {\"UserName\": \"shop\", \"OpenID\": \"o-101\", \"CardType\": \"card\", \"CardNO\": \"B101\"}}");
            Assert.Equal(0, (int)byNumber["Result"]);
            Assert.Equal("101", (string)byNumber["VipCarId"]);
            // EndTime is the ValidDate the Card helper writes.
            Assert.Equal("2027-01-01", (string)byNumber["EndTime"]);

            // OldInfo finds the card by holder name and phone; 138102 is the HolderTel that Card
            // built from id 102.
            var byName = services.Post("QueryService/BindVipCard", "{\"CardInfo\": {\"UserName\": \"shop\", \"OpenID\": \"o-102\", \"CardType\": \"OldInfo\", \"Name\": \"王五\", \"Mobile\": \"138102\"}}");
            Assert.Equal("B102", (string)byName["VipCarNo"]);

            var bound = services.Post("QueryService/BindVipCard", "{\"CardInfo\": {\"UserName\": \"shop\", \"OpenID\": \"o-x\", \"CardType\": \"card\", \"CardNO\": \"B103\"}}");
            Assert.Equal(-3, (int)bound["Result"]);
            Assert.Equal("该会员已绑定微信号，请勿重复绑定！", (string)bound["ResultMessage"]);
        }

        [Fact]
        public void UpdateVipCardStausByCardIdWritesTheWeChatFields()
        {
            Card("111", "U111", "孙七");
            // VipCarID picks row 111; OpenID, CardID and DecryptResultCode must land in wxopenid,
            // wxcardid and wxcardcode.
            var updated = services.Post("QueryService/UpdateVipCardStaus", "{\"updatevipcardinfo\": {\"CardID\": \"wxcard1\", \"OpenID\": \"o-111\", \"DecryptResultCode\": \"code-111\", \"VipCarID\": \"111\"}}");
            Assert.Equal(0, (int)updated["Result"]);
            Assert.Equal("o-111|wxcard1|code-111", CardField("111", "wxopenid || '|' || wxcardid || '|' || wxcardcode"));

            // No row has CardID 999, so nothing is updated and the answer is Result 1.
            var missing = services.Post("QueryService/UpdateVipCardStaus", "{\"updatevipcardinfo\": {\"CardID\": \"wxcard1\", \"OpenID\": \"o-none\", \"VipCarID\": \"999\"}}");
            Assert.Equal(1, (int)missing["Result"]);
            Assert.Equal("会员卡状态更新失败，请与商家确认!", (string)missing["ResultMessage"]);
        }

        [Fact]
        public void CleanVipCardStausClearsTheWeChatFields()
        {
            Card("121", "C121", "周八", openid: "o-121", code: "code-121");
            var cleaned = services.Post("QueryService/CleanVipCardStaus", "{\"cleanvipcardinfo\": {\"UserName\": \"shop\", \"VipCarID\": \"121\"}}");
            Assert.Equal(0, (int)cleaned["Result"]);
            // An answer of || means all three columns now read as empty text.
            Assert.Equal("||", CardField("121", "wxopenid || '|' || wxcardid || '|' || wxcardcode"));
        }

        [Fact]
        public void GetBaseInfoAndGetMemberCardFindTheBinding()
        {
            // The row's wxcardid is empty, so the wxcard1 answered below as CardId does not come
            // from this row.
            Card("131", "G131", "吴九", openid: "o-131", code: "code-131");
            var bound = services.Post("QueryService/GetBaseInfo", "{\"baseinfo\": {\"UserName\": \"shop\", \"OpenID\": \"o-131\"}}");
            Assert.True((bool)bound["isBind"]);
            Assert.Equal("G131|wxcard1|吴九|code-131", bound["CardNo"] + "|" + bound["CardId"] + "|" + bound["Name"] + "|" + bound["WxCardCode"]);

            var unbound = services.Post("QueryService/GetBaseInfo", "{\"baseinfo\": {\"UserName\": \"shop\", \"OpenID\": \"o-nobody\"}}");
            // An OpenID with no card is not an error: Result stays 0 and isBind is false.
            Assert.False((bool)unbound["isBind"]);
            Assert.Equal(0, (int)unbound["Result"]);

            var card = services.Post("QueryService/GetMemberCard", "{\"baseinfo\": {\"UserName\": \"shop\", \"OpenID\": \"o-131\"}}");
            Assert.Equal("wxcard1", (string)card["CardId"]);
        }

        [Fact]
        public void AutoBindActivatesACardWithoutCode()
        {
            // 141 has an OpenID but no code, so it can be activated; 142 already has a code, which
            // the second call must refuse with -2.
            Card("141", "A141", "郑十", openid: "o-141");
            Card("142", "A142", "钱一", openid: "o-142", code: "code-142");
            var activated = services.Post("QueryService/AutoBind", "{\"autobindinfo\": {\"CardID\": \"wxcard1\", \"OpenID\": \"o-141\"}}");
            Assert.Equal(0, (int)activated["Result"]);
            Assert.Equal("A141", (string)activated["VipCarNo"]);

            var taken = services.Post("QueryService/AutoBind", "{\"autobindinfo\": {\"CardID\": \"wxcard1\", \"OpenID\": \"o-142\"}}");
            Assert.Equal(-2, (int)taken["Result"]);
        }

        [Fact]
        public void UnBindAnswersTheCardsNumbers()
        {
            Card("151", "N151", "冯二", openid: "o-151", code: "code-151");
            // Card always inserts an empty wxcardid, so it is set here for UnBind to report.
            services.Exec("shopdb", "UPDATE VIPCards SET wxcardid = 'wxcard1' WHERE CardID = 151");
            var unbind = services.Post("QueryService/UnBind", "{\"baseinfo\": {\"UserName\": \"shop\", \"OpenID\": \"o-151\"}}");
            // CarId in the answer is the row's CardID, 151.
            Assert.Equal("N151|code-151|wxcard1|151", unbind["CardNo"] + "|" + unbind["WxCardCode"] + "|" + unbind["WxCardId"] + "|" + unbind["CarId"]);
        }

        [Fact]
        public void ShowDetailAnswersTheCardsDetails()
        {
            // Adds totals and points: NowTotal 300.5, CurSave 88.25, NowIntegralQty 120 and
            // UsedIntegral 20.
            Card("161", "D161", "陈三", openid: "o-161", extra: ", NowTotal, CurSave, NowIntegralQty, UsedIntegral", extraValues: ", 300.5, 88.25, 120, 20");
            var detail = services.Post("QueryService/ShowDetail", "{\"detailinfo\": {\"UserName\": \"shop\", \"OpenID\": \"o-161\"}}");
            Assert.Equal(0, (int)detail["Result"]);
            // Card type 1 is expected to be named 金卡, and the default state 0 is expected to be
            // named 使用.
            Assert.Equal("陈三|D161|金卡|使用", detail["HolderName"] + "|" + detail["CarNo"] + "|" + detail["CardTypeName"] + "|" + detail["CardStateName"]);
            Assert.Equal(300.5m, (decimal)detail["NowTotal"]);
            Assert.Equal(88.25m, (decimal)detail["Cursave"]);
            // The expected 100 is the stored NowIntegralQty 120 less UsedIntegral 20.
            Assert.Equal(100m, (decimal)detail["NowIntegralQty"]);
            Assert.Equal(95d, (double)detail["Discount"]);
        }

        [Fact]
        public void ChangeWxCardPassRecordsTheReviewAndSendsAMessage()
        {
            // The answer is not checked; the test reads the review flag and the message row the
            // call must leave.
            services.Post("QueryService/ChangeWxCardPass", "{\"detailinfo\": {\"UserName\": \"shop\", \"CardId\": \"wxcard1\", \"isPass\": true}}");
            // Assert.Equal compares as object here, so Passed must come back as the string "1",
            // not the number 1.
            Assert.Equal("1", services.Exec("shopdb", "SELECT Passed FROM WxPublicCardType WHERE CardID = 'wxcard1'").Rows[0][0]);
            Assert.Equal(1, services.Exec("shopdb", "SELECT * FROM Xw_Msg WHERE MSG = '您的微信会员卡【品牌】【金卡会员】审核成功，可正常使用！'").Rows.Count);
        }

        [Fact]
        public void DelCardDropsTheDeletedCardsCode()
        {
            Card("171", "X171", "褚四", openid: "o-171", code: "code-171");
            services.Post("QueryService/DelCard", "{\"detailinfo\": {\"UserName\": \"shop\", \"CardCode\": \"code-171\"}}");
            // DelCard must clear wxcardid and wxcardcode for that code but keep the OpenID.
            Assert.Equal("o-171||", CardField("171", "wxopenid || '|' || wxcardid || '|' || wxcardcode"));
        }

        [Fact]
        public void GetInfoFindsTheBindingAndNeedsNoDatabaseWithoutUserName()
        {
            Card("181", "I181", "卫五", openid: "o-181");
            var bound = services.Post("QueryService/GetInfo", "{\"baseinfo\": {\"UserName\": \"shop\", \"OpenID\": \"o-181\"}}");
            Assert.True((bool)bound["IsBinding"]);
            Assert.Equal("I181|卫五", bound["CardNo"] + "|" + bound["Name"]);

            // An empty UserName gives IsBinding false even though o-181 is bound in shopdb.
            var anonymous = services.Post("QueryService/GetInfo", "{\"baseinfo\": {\"UserName\": \"\", \"OpenID\": \"o-181\"}}");
            Assert.False((bool)anonymous["IsBinding"]);
        }

        [Fact]
        public void AnUnknownUserNameIsAFaultAndLogged()
        {
            // A fresh GUID makes the name unique, so the log line checked below can only come from
            // this request.
            string user = "nobody-" + System.Guid.NewGuid().ToString("N");
            var response = services.PostRaw("QueryService/GetBaseInfo", "{\"baseinfo\": {\"UserName\": \"" + user + "\", \"OpenID\": \"o-1\"}}");
            // The unknown name is a fault, so the HTTP status is not a success and the raw
            // response from PostRaw is checked.
            Assert.False(response.IsSuccessStatusCode);
            Assert.Contains(" ERROR GraspDBHelperFormUserName : 未找到相关信息，UserName：" + user, ServicesFixture.TodaysLog());
        }
    }
}
