using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 创建默认资料库参数模型
    /// </summary>
    public class CreateDatalibDefautParam : BaseParam
    {
        /// <summary>
        /// ID
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 资料类型
        /// </summary>
        public string DatalibType { get; set; }
    }
}
