namespace Jalvanor.Erp.Models.Common.DataPort
{
    /// <summary>
    /// 行级过滤器元数据：每条告诉前端"有这么一个可筛选的业务对象类型"，
    /// 前端据此显示复选框，用户勾哪个还是哪个会被跳过。
    /// 跟 ImportFieldMeta（字段/列映射）是两个独立维度。
    /// </summary>
    public class ImportRowFilterMeta
    {
        /// <summary>
        /// 语义化唯一键，跨表讨论时用这个字符串（前端/日志/接口）。
        /// 例：ZengSong / FeeMember / AnimalOwner。
        /// </summary>
        public string Key { get; set; } = string.Empty;

        /// <summary>给用户看的复选框名，例：自动剔除赠送行。</summary>
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>补充说明 tooltip 文本。</summary>
        public string Description { get; set; }

        /// <summary>
        /// 默认勾选状态：前端展示默认值。
        /// 自动剔除动物会员 = true；自动剔除赠送行 = false。
        /// </summary>
        public bool DefaultEnabled { get; set; }
    }
}
