/*
 * Attachment lookup filters that name the business document by BusiName, BusiId and BusiOrderNo;
 * none has a default, so any unset filter is null.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetAttachmentListParam : BaseGetParam
    {
        /// <summary>
        /// 业务单类型
        /// </summary>
        public string BusiName { get; set; }

        /// <summary>
        /// 业务单ID
        /// </summary>
        public string BusiId { get; set; }

        /// <summary>
        /// 业务单号
        /// </summary>
        public string BusiOrderNo { get; set; }
    }
}
