using System;
using System.Collections.Generic;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 批量更新商品器械码参数
    /// </summary>
    public class UpdateGoodBaseinfoDICodeParamInfo
    {
        /// <summary>
        /// 商品ID
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string? GoodCode { get; set; }

        /// <summary>
        /// 器械码
        /// </summary>
        public string? DICode { get; set; }
    }

    /// <summary>
    /// Details has no default and is null until set. Each entry pairs a goods Id and code with its
    /// device code.
    /// </summary>
    public class UpdateGoodBaseinfoDICodeParam : BaseParam
    {
        /// <summary>
        /// 器械码明细列表
        /// </summary>
        public List<UpdateGoodBaseinfoDICodeParamInfo> Details { get; set; }
    }
}
