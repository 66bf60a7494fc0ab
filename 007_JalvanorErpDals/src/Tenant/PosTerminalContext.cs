/*
 * Holds the local terminal's PosId and machine fingerprint. Both are written only through Set,
 * which turns null into empty (so IsBound reads false) and then raises Changed.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using System;

namespace Jalvanor.Erp.Dals.Tenant
{
    /// <summary>
    /// 终端本机身份实现。
    ///
    /// 只存放"本机终端"的身份字段（PosId + 硬件指纹），不参与租户解析。
    /// </summary>
    public class PosTerminalContext : IPosTerminalContext
    {
        /// <summary>终端 PosId；未绑定为空字符串。</summary>
        public string PosId { get; private set; } = string.Empty;

        /// <summary>本机硬件指纹；未采集为空字符串。</summary>
        public string MachineGuid { get; private set; } = string.Empty;

        /// <summary>是否已完成上机绑定（PosId 非空 ⇒ 已绑定）。</summary>
        public bool IsBound => !string.IsNullOrWhiteSpace(PosId);

        /// <summary>
        /// 终端身份变更事件。
        /// </summary>
        public event Action Changed;

        /// <summary>
        /// 写入终端本机身份字段并触发变更事件。
        /// </summary>
        public void Set(string posId, string machineGuid)
        {
            PosId = posId ?? string.Empty;
            MachineGuid = machineGuid ?? string.Empty;
            // Handler exceptions are swallowed so Set still returns. Delegate invocation stops at
            // the handler that throws, so subscribers after it are not called.
            try { Changed?.Invoke(); } catch { /* 事件处理异常不应影响主流程 */ }
        }
    }
}
