/*
 * Stores the POS id sent by the web side as this machine's cached terminal id. A null id is stored
 * as empty, which clears the cached binding, and the call may also create the device GUID. Ok is
 * always true, because SaveCachedPosId swallows save failures and the web side cannot tell a
 * failed write from a successful one.
 */
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Logging;
using Jalvanor.Erp.Models.Dtos.Print;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.Busi.WebApi.Requests;
using Jalvanor.Erp.Windows.Busi.WebBridge.Helpers;
using Microsoft.Win32;
using CommonLogger = Jalvanor.Erp.CommonUtils.Logging.AppLoggerFactory;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    ///<summary>
    ///SaveLocalPosIdHandler
    ///</summary>
    public class SaveLocalPosIdHandler : WebBridgeActionHandler<SaveLocalPosIdInput, SaveLocalPosIdResult>
    {
        public override string ActionName 
        { 
            get { return BridgeActions.SaveLocalPosId; } 
        }
        protected override SaveLocalPosIdResult Handle(SaveLocalPosIdInput input, IShellHost owner)
        {
            PosTerminalLocalStore.SaveCachedPosId(input?.PosId ?? string.Empty);
            return new SaveLocalPosIdResult { Ok = true };
        }
    }
}
