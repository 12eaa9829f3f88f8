using Newtonsoft.Json.Linq;
using Xunit;

namespace BridaVio.Tests
{
    /// <summary>
    /// ManagementService, ManagerCardService and MessageService through the cloud web API
    /// stand-in, for the account "shop" once WxPublicBind has bound it.
    /// </summary>
    [Collection("services")]
    public class ForwardedTests
    {
        private readonly ServicesFixture services;

        public ForwardedTests(ServicesFixture services)
        {
            this.services = services;
            Assert.Equal(0, (int)services.Post("ManagementService/WxPublicBind", "{\"Dbinfo\": {\"UserName\": \"shop\", \"AppID\": \"app1\", \"DBName\": \"shopdb\"}}")["Result"]);
        }

        private string CreateCard()
        {
            JObject created = services.Post("ManagerCardService/CreateMemberCard", "{\"CardInfo\": {\"UserName\": \"shop\", \"BrandName\": \"品牌\", \"Title\": \"金卡\"}}");
            Assert.Equal(0, (int)created["Result"]);
            // Every create issues a new id, so tests sharing the fixture never share a card.
            return (string)created["CardId"];
        }

        [Fact]
        public void CreateModifyQRCodeAndDeleteACard()
        {
            string cardId = CreateCard();
            Assert.Equal(cardId, (string)services.Post("ManagerCardService/ModifyMemberCard", "{\"CardInfo\": {\"UserName\": \"shop\", \"CardId\": \"" + cardId + "\", \"Title\": \"银卡\"}}")["CardId"]);
            Assert.EndsWith("qrcode/" + cardId, (string)services.Post("ManagerCardService/GetQRCode", "{\"qrcodeinfo\": {\"UserName\": \"shop\", \"CardId\": \"" + cardId + "\"}}")["Url"]);
            Assert.Equal(0, (int)services.Post("ManagementService/DelWxCard", "{\"CardInfo\": {\"UserName\": \"shop\", \"CardId\": \"" + cardId + "\"}}")["Result"]);

            JObject gone = services.Post("ManagerCardService/ModifyMemberCard", "{\"CardInfo\": {\"UserName\": \"shop\", \"CardId\": \"" + cardId + "\"}}");
            Assert.Equal(1, (int)gone["Result"]);
            Assert.Contains("404 (Not Found)", (string)gone["ResultMessage"]);
        }

        [Fact]
        public void UpdateImageAnswersTheImagesUrl()
        {
            JObject image = services.Post("ManagerCardService/UpdateImage", "{\"imageinfo\": {\"UserName\": \"shop\", \"FileName\": \"logo.png\", \"ImageData\": \"iVBORw0KGgo=\"}}");
            Assert.Equal(0, (int)image["Result"]);
            // EscapeDataString leaves logo.png unchanged, so the URL ends with the plain name.
            Assert.EndsWith("images/logo.png", (string)image["Url"]);
        }

        [Fact]
        public void UpdateFileAndSetWhiteListAreAccepted()
        {
            Assert.Equal(0, (int)services.Post("ManagementService/UpdateFile", "{\"fileinfo\": {\"UserName\": \"shop\", \"FileName\": \"MP_verify.txt\", \"FileContent\": \"abc\"}}")["Result"]);
            Assert.Equal(0, (int)services.Post("ManagerCardService/SetWhiteList", "{\"info\": {\"UserName\": \"shop\", \"OpenID\": \"o-1\"}}")["Result"]);
        }

        [Fact]
        public void SetWhiteListForAnUnboundUserAnswersResultOne()
        {
            JObject failed = services.Post("ManagerCardService/SetWhiteList", "{\"info\": {\"UserName\": \"unbound\", \"OpenID\": \"o-1\"}}");
            Assert.Equal(1, (int)failed["Result"]);
            Assert.Contains("404 (Not Found)", (string)failed["ResultMessage"]);
        }

        [Fact]
        public void SentTemplateMessagesAreReadBack()
        {
            services.Post("MessageService/SendTemplateMessage", "{\"info\": {\"UserName\": \"shop\", \"OpenID\": \"o-1\", \"TemplateID\": \"tpl-1\", \"Data\": \"您好\"}}");
            JObject messages = services.Post("MessageService/GetTemplateMessage", "{\"info\": {\"UserName\": \"shop\"}}");
            Assert.Equal(0, (int)messages["Result"]);
            Assert.Contains("tpl-1", (string)messages["ResultMessage"]);

            // Unlike SetWhiteList, a 404 here is expected to come back as Result -5.
            Assert.Equal(-5, (int)services.Post("MessageService/GetTemplateMessage", "{\"info\": {\"UserName\": \"unbound\"}}")["Result"]);
        }
    }
}
