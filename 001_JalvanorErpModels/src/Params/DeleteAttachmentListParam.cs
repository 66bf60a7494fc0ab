/*
 * Delete request naming the attachment set by its OrderNo, on top of BaseParam.
 */
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class DeleteAttachmentListParam : BaseParam
    {
        /// <summary>
        /// 单据类型
        /// </summary>
        public string OrderNo { get; set; }
    }
}
