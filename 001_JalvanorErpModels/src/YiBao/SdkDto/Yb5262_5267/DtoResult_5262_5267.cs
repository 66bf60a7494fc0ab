/*
 * Shared paged response: page_info carries the paging counters, and result holds the list of
 * returned records.
 */
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb5262_5267
{
    [Serializable]
    /// <summary>
    ///5262-住院医疗费用审批信息查询、5267-自动核定征询单推送反馈接口共用的返回参数
    /// </summary>
    public class DtoResult_5262_5267
    {
        public page_info page_info { get; set; }
        public List<result> result { get; set; }
    }
}
