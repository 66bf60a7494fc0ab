/*
 * Handles GetLocalPosTerminal by collecting this machine's identifiers from the local terminal
 * store together with the computer name; it needs no input.
 */
using System;
using Jalvanor.Erp.Models.WebBridge;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// 本机 POS 终端信息：空载荷输入，返回 <see cref="GetLocalPosTerminalResult"/>（机器 GUID、设备 GUID、缓存的 PosId 与计算机名）。
    /// </summary>
    public class GetLocalPosTerminalHandler : WebBridgeActionHandler<EmptyBridgeInput, GetLocalPosTerminalResult>
    {
        public override string ActionName => BridgeActions.GetLocalPosTerminal;

        protected override GetLocalPosTerminalResult Handle(EmptyBridgeInput input, IShellHost owner)
        {
            return new GetLocalPosTerminalResult
            {
                MachineGuid = PosTerminalLocalStore.GetMachineGuid(),
                DeviceGuid = PosTerminalLocalStore.GetOrCreateDeviceGuid(),
                CachedPosId = PosTerminalLocalStore.GetCachedPosId(),
                MachineName = SafeMachineName()
            };
        }

        /// <summary>
        /// Environment.MachineName throws when the name cannot be read. That case and a null both
        /// become an empty string, so the result is still returned.
        /// </summary>
        private static string SafeMachineName()
        {
            try
            {
                return Environment.MachineName ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
