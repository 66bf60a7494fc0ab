using System.Collections.Generic;


namespace Jalvanor.Erp.Models.Dtos.Print
{
    /// <summary>
    /// 拣货单/物流面单的打印配置 DTO（可定制打印内容）。
    /// 字段可任意增减，向前兼容：旧的 IndentStoreName 等字段因反序列化时忽略而自动丢弃，
    /// 新增字段若 JSON 中缺失则走属性默认值。
    /// </summary>
    public class DocumentConfigDto
    {
        /// <summary>纸张规格：Normal(A4)、Three(三联)</summary>
        public string Paper { get; set; } = "a4p";

        /// <summary>页边距预设：normal / tight</summary>
        public string MarginPreset { get; set; } = "normal";

        /// <summary>表格行斑马纹</summary>
        public bool Zebra { get; set; } = true;


        #region 门店名称

        /// <summary>是否显示门店名称</summary>
        public bool ShowStoreName { get; set; } = true;

        /// <summary>门店名称（留空则取当前店名）</summary>
        public string StoreName { get; set; } = string.Empty;

        #endregion


        #region 标题

        /// <summary>标题文字（留空则用默认标题）</summary>
        public string Title { get; set; } = string.Empty;

        #endregion


        #region 头部字段

        /// <summary>头部信息栏的列数（1-3）</summary>
        public int HeadColumns { get; set; } = 2;

        /// <summary>
        /// 头部要展示的字段 key 列表（顺序即展示顺序）。
        /// 可用 key：customer / contact / time / orderNo / creator / remark / status。
        /// 不在列表中的字段不展示。
        /// </summary>
        public List<string> HeadFields { get; set; }

        #endregion


        #region 表格

        /// <summary>明细列配置（Key/Show/Width，顺序即列顺序）</summary>
        public List<DocColumnConfig> Columns { get; set; }

        /// <summary>是否展示合计行（台账式：总笔数 + 汇总）。关闭后列表底部不再出现"总单/总商品"行</summary>
        public bool ShowTableTotalRow { get; set; } = true;

        /// <summary>合计行 · 是否展示「总笔数」（销售单据数）</summary>
        public bool SumItemCount { get; set; } = true;

        /// <summary>合计行 · 是否展示「总数量」</summary>
        public bool SumTotalQuantity { get; set; } = true;

        /// <summary>合计行 · 是否展示「总金额」</summary>
        public bool SumTotalAmount { get; set; } = true;

        /// <summary>合计行对齐方式：left / center / right</summary>
        public string SumAlign { get; set; } = "right";

        /// <summary>合计行 · 是否把「总金额」展开成大写一行（陈述句："共计人民币 X 元"）</summary>
        public bool SumAmountInWords { get; set; }

        #endregion


        #region 签字区

        /// <summary>是否在底部展示签字区</summary>
        public bool ShowSignArea { get; set; } = true;

        /// <summary>签字区的角色位标签，例如 ["验货员","经办人","签收人"]</summary>
        public List<string> SignSlots { get; set; }

        #endregion


        #region 页脚

        /// <summary>页脚是否显示打印人</summary>
        public bool FootPrinter { get; set; } = true;

        /// <summary>页脚是否显示打印时间</summary>
        public bool FootPrintTime { get; set; } = true;

        /// <summary>页脚是否显示品牌字样</summary>
        public bool FootBrand { get; set; } = true;

        #endregion
    }


    /// <summary>
    /// 拣货单/面单明细的单列配置。列顺序即此 List 顺序。
    /// </summary>
    public class DocColumnConfig
    {
        /// <summary>列唯一标识（如 "mainFolder"、"displayStatus" 等）</summary>
        public string Key { get; set; } = string.Empty;

        /// <summary>是否展示该列</summary>
        public bool Show { get; set; } = true;

        /// <summary>列宽百分比（0-100）；0 或不设置时由服务端按列类型给默认值。</summary>
        public int Width { get; set; } = 0;
    }
}
