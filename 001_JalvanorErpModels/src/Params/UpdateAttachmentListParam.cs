/*
 * Update request pairing the owning business document, an AttachmentContainerModel, with its
 * AttachmentDto file list; both are null unless supplied.
 */
using System.Collections.Generic;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class UpdateAttachmentListParam : BaseParam
    {
        /// <summary>
        /// 业务单信息
        /// </summary>
        public AttachmentContainerModel AttachmentContainerModel { get; set; }

        /// <summary>
        /// 附件档案清单列表
        /// </summary>
        public List<AttachmentDto> FileList { get; set; }
    }
}
