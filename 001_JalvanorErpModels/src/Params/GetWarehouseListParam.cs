using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 获取仓库列表参数
    /// </summary>
    public class GetWarehouseListParam : BaseGetParam
    {
        /// <summary>
        /// 是否启用筛选（null=全部，true=启用，false=停用）
        /// </summary>
        public bool? IsActive { get; set; }

        /// <summary>
        /// 名称/编号关键字模糊匹配
        /// </summary>
        public string Keyword { get; set; } = string.Empty;

        /// <summary>
        /// 仓库类型筛选（9=隔离,2=中药,3=西药,4=购进购出,5=销毁,6=拒收,7=报损,8=退回,12=返厂）
        /// </summary>
        public string WarehouseType { get; set; } = string.Empty;

        /// <summary>
        /// 门店ID筛选（空则查全部门店，门店级管理员只传自己门店ID）
        /// </summary>
        public string StoreId { get; set; } = string.Empty;
    }
}
