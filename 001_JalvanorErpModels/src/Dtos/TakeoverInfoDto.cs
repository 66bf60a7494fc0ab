using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Base;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 交接模型
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class TakeoverInfoDto : OrderInfo<TakeoverMainDto, TakeoverListDto>
    {
    }
}
