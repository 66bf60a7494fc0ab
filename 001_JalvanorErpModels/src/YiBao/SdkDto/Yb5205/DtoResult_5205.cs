/*
 * Carries the 5205 result's fee detail list, which is null until assigned.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb5205
{
    /// <summary>
    /// 5205 结果
    /// </summary>
    public class DtoResult_5205
    {
        public List<feedetail> feedetail { get; set; }
    }
}
