/*
 * Each of the three IManagementService operations passes its request unchanged to a static
 * ManagementLogic method and returns that result, with no checks of its own. DelWxCard maps to
 * ManagementLogic.DelWxCardInfo; the others map to methods of their own name.
 */
using BridaVio.WCF.Contracts;
using CalmebexWeiXinPublicModel;
using BridaVio.BLL;

namespace BridaVio.WCF.Service
{
    /// <summary>
    /// Forwards to ManagementLogic.
    /// </summary>
    public class ManagementService : IManagementService
    {
        public ResultData WxPublicBind(WxPublicBaseInfo Dbinfo)
        {
            return ManagementLogic.WxPublicBind(Dbinfo);
        }

        public ResultData DelWxCard(DelWxVipCardInfo CardInfo)
        {
            return ManagementLogic.DelWxCardInfo(CardInfo);
        }

        public ResultData UpdateFile(UpdateFileInfo fileinfo)
        {
            return ManagementLogic.UpdateFile(fileinfo);
        }
    }
}
