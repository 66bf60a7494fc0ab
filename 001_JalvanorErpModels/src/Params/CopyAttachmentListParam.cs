using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// Copies attachments from one order to another, optionally clearing the source.
    /// </summary>
    public class CopyAttachmentListParam : BaseParam
    {
        /// <summary>
        /// 是否清除原单据的附件
        /// </summary>
        public bool ClearHistory { get; set; }

        /// <summary>
        /// 原单据ID
        /// </summary>

        public string SrcOrderNo { get; set; }

        /// <summary>
        /// 目标单据类型
        /// </summary>
        public string DestOrderNo { get; set; }

        /// <summary>
        /// 目标单据ID
        /// </summary>
        public string DestOrderId { get; set; }
    }
}
