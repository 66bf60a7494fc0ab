/*
 * Generic shell API payloads: a main-plus-detail result whose two lists start empty, and a write
 * acknowledgement.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.ShellApi
{
    /// <summary>
    /// 查询主表 + 明细的通用返回 DTO。
    /// </summary>
    public class ShellPrintMainDetailDto<TMain, TDetail>
    {
        public List<TMain>  Main   { get; set; } = new List<TMain>();
        public List<TDetail> Detail { get; set; } = new List<TDetail>();
    }

    /// <summary>通用写入响应</summary>
    public class ShellApiAck
    {
        /// <summary>
        /// Ok starts true and Error starts empty, so a new ShellApiAck reads as success until it is
        /// changed.
        /// </summary>
        public bool   Ok    { get; set; } = true;
        public string Error { get; set; } = string.Empty;
    }
}
