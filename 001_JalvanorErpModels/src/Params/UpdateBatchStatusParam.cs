/*
 * Sets a boolean status and a reason on the record named by Id. Reason defaults to an empty
 * string.
 */
using System;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class UpdateBatchStatusParam : BaseParam
    {
        /// <summary>
        /// 更新状态
        /// </summary>
        public bool Status { get; set; }

        /// <summary>
        /// 库存ID（注意：参数名称虽为Id，实际传入的是库存ID而非批号ID）
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>预警/失效原因</summary>
        public string Reason { get; set; } = string.Empty;
    }
}
