/*
 * A WCF service whose two operations pass the request unchanged to the static MessageLogic and
 * return its result.
 */
using BridaVio.WCF.Contracts;
using CalmebexWeiXinPublicModel;
using BridaVio.BLL;

namespace BridaVio.WCF.Service
{
    public class MessageService:IMessageService
    {
        public void SendTemplateMessage(TemplateMessageInfo info)
        {
             MessageLogic.SendTemplateMessage(info);
        }

        public ResultData GetTemplateMessage(GetTemplateMessageInfo info)
        {
             return MessageLogic.GetTemplateMessage(info);
        }
    }
}
