/*
 * Attachment page query filters by BusiName and file Extension on top of BaseGetParam; both are
 * null unless set.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetAttachmentPageListParam : BaseGetParam
    {
        /// <summary>
        /// 业务单类型
        /// </summary>
        public string BusiName { get; set; }

        /// <summary>
        /// 文件类型
        /// </summary>
        public string Extension { get; set; }
    }
}
