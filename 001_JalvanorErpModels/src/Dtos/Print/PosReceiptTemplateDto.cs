/*
 * Receipt printing settings: a per-store template entity, the full set of configurable receipt
 * options with their defaults, a factory for per-type defaults, and the render result handed to
 * the printing program. The entity stores the options as the ConfigJson string, while its Config
 * property holds the parsed ReceiptConfigDto at runtime and is excluded from FreeSql column
 * mapping. The Table attribute sets DisableSyncStructure, so FreeSql does not create or alter a
 * table from this class. CreateDefault builds a ReceiptConfigDto for a receipt type. The render
 * result carries the finished lines plus paper width, characters per line, copies, feed, cut, cash
 * drawer and printer values for the printing program.
 */
using System.Collections.Generic;
using System.ComponentModel;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Dtos.Base;


namespace Jalvanor.Erp.Models.Dtos.Print
{
    /// <summary>
    /// 小票模板配置（按门店区分，每种票据一条记录）
    /// 配置参数存储为 JSON，结构见 <see cref="ReceiptConfigDto"/>
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class PosReceiptTemplateDto : BaseDto
    {
        /// <summary>票据类型，对应 <see cref="ConstDefinition"/> 中的 ReceiptType*</summary>
        [Description("票据类型")]
        public string ReceiptType { get; set; }

        /// <summary>模板名称</summary>
        [Description("模板名称")]
        public string TemplateName { get; set; }

        /// <summary>是否启用</summary>
        [Description("是否启用")]
        public bool IsEnabled { get; set; } = true;

        /// <summary>配置 JSON（序列化的 <see cref="ReceiptConfigDto"/>）</summary>
        [Description("配置JSON")]
        public string ConfigJson { get; set; }

        /// <summary>配置内容（解析后不入库，仅运行时使用）</summary>
        [Column(IsIgnore = true)]
        public ReceiptConfigDto Config { get; set; }
    }


    /// <summary>
    /// 小票模板的所有可配置参数（存于 ConfigJson）。
    /// 后端解析后下发给三端打印程序使用，字段顺序即小票输出顺序。
    /// </summary>
    public class ReceiptConfigDto
    {
        #region 纸张与字号

        /// <summary>纸张宽度（mm）：58 或 80</summary>
        public int PaperWidth { get; set; } = 58;

        /// <summary>字号大小：s / m / l</summary>
        public string FontSize { get; set; } = "m";

        #endregion


        #region 标题区

        /// <summary>是否打印 Logo（暂以文字占位，Logo 接入后生效）</summary>
        public bool ShowLogo { get; set; } = false;

        /// <summary>店铺名（留空则取当前店铺名称）</summary>
        public string StoreName { get; set; } = string.Empty;

        /// <summary>是否打印店铺地址/电话行</summary>
        public bool ShowAddress { get; set; } = false;

        /// <summary>中文单据标题</summary>
        public string ChnTitle { get; set; } = "销售清单";

        /// <summary>英文单据标题（留空则不打印）</summary>
        public string EngTitle { get; set; } = string.Empty;

        /// <summary>是否打印联系电话</summary>
        public bool ShowTel { get; set; } = true;

        #endregion


        #region 单据信息区

        /// <summary>是否打印单号</summary>
        public bool ShowOrderNo { get; set; } = true;

        /// <summary>是否打印单据时间</summary>
        public bool ShowOrderTime { get; set; } = true;

        /// <summary>是否打印收银员/拣货员</summary>
        public bool ShowCashier { get; set; } = true;

        /// <summary>是否打印收银机号</summary>
        public bool ShowPos { get; set; } = true;

        /// <summary>是否打印会员信息（销售/售后单据）</summary>
        public bool ShowMember { get; set; } = true;

        /// <summary>是否打印补打水印（补打时会标注）</summary>
        public bool ShowReprintMark { get; set; } = true;

        #endregion


        #region 商品明细区

        /// <summary>商品明细版式：one=单行紧凑(名称/规格/录入方式/数量/价格/金额)，two=两行(含条码/批次/有效期等)</summary>
        public string DetailLayout { get; set; } = "two";

        /// <summary>是否打印规格（单行版式下生效）</summary>
        public bool ShowSpec { get; set; } = true;

        /// <summary>是否打印单价</summary>
        public bool ShowPrice { get; set; } = true;

        /// <summary>是否打印原价</summary>
        public bool ShowOriginPrice { get; set; }

        /// <summary>是否打印金额</summary>
        public bool ShowAmount { get; set; } = true;

        /// <summary>是否打印批次号</summary>
        public bool ShowBatchNo { get; set; } = true;

        /// <summary>是否打印有效期</summary>
        public bool ShowUsefulDate { get; set; } = true;

        /// <summary>是否打印批准文号</summary>
        public bool ShowAprvno { get; set; }

        /// <summary>是否打印生产厂家</summary>
        public bool ShowFactory { get; set; }

        #endregion


        #region 合计区

        /// <summary>是否打印商品品项数</summary>
        public bool ShowItemCount { get; set; } = true;

        /// <summary>是否打印商品总计（数量合计）</summary>
        public bool ShowGoodsTotal { get; set; } = true;

        /// <summary>是否打印优惠金额（会员折扣/手工折扣）</summary>
        public bool ShowDiscount { get; set; } = true;

        /// <summary>是否打印抹零金额</summary>
        public bool ShowMoling { get; set; } = true;

        /// <summary>是否打印应收/实收金额行</summary>
        public bool ShowPayAmount { get; set; } = true;

        /// <summary>是否打印付款方式明细（多种支付时显示）</summary>
        public bool ShowPayType { get; set; } = true;

        /// <summary>是否打印医保支付信息</summary>
        public bool ShowYbPay { get; set; }

        /// <summary>是否打印找零金额</summary>
        public bool ShowCashChange { get; set; } = true;

        /// <summary>是否打印本单积分（本次得分/抵扣）</summary>
        public bool ShowPoints { get; set; } = true;

        #endregion


        #region 溯源码区

        /// <summary>是否打印溯源码</summary>
        public bool ShowTraceCode { get; set; } = true;

        /// <summary>溯源码位置：tail 单据末尾 / item 每个商品行下方</summary>
        public string TraceCodePosition { get; set; } = "tail";

        #endregion


        #region 页尾区

        /// <summary>是否打印备注</summary>
        public bool ShowRemark { get; set; }

        /// <summary>自定义广告语/温馨提示（多行，打印在印章上方）</summary>
        public string AdMsg { get; set; } = string.Empty;

        /// <summary>中文底部标识</summary>
        public string ChnTailTag { get; set; } = "谢谢惠顾，欢迎再来";

        /// <summary>英文底部标识（留空则不打印）</summary>
        public string EngTailTag { get; set; } = string.Empty;

        /// <summary>是否打印条码</summary>
        public bool ShowBarcode { get; set; } = true;

        /// <summary>是否打印二维码</summary>
        public bool ShowQrCode { get; set; } = false;

        /// <summary>二维码内容</summary>
        public string QrCodeContent { get; set; } = string.Empty;

        /// <summary>二维码说明文字</summary>
        public string QrCodeCaption { get; set; } = string.Empty;

        #endregion


        #region 输出与版式

        /// <summary>过账后自动打印</summary>
        public bool AutoPrint { get; set; } = true;

        /// <summary>打印份数</summary>
        public int CopyCount { get; set; } = 1;

        /// <summary>底部走纸行数</summary>
        public int FeedLines { get; set; } = 3;

        /// <summary>打印后切纸</summary>
        public bool AutoCut { get; set; } = true;

        /// <summary>是否自动打开钱箱</summary>
        public bool OpenCashDrawer { get; set; } = false;

        /// <summary>指定打印机名（留空则使用收银机默认打印机）</summary>
        public string PrinterName { get; set; } = string.Empty;

        #endregion


        /// <summary>
        /// 按票据类型返回默认配置
        /// </summary>
        public static ReceiptConfigDto CreateDefault(string receiptType)
        {
            // Starts from the property initializers (58 mm paper, size "m", title "销售清单", one
            // copy, auto print on) and overrides only a few fields per type. A receiptType that
            // matches none of the three constants, including null, gets those base defaults
            // unchanged. The checks use string ==, which is ordinal and case-sensitive, so a value
            // differing only in case from a constant also falls through to the base defaults.
            var c = new ReceiptConfigDto();
            // Sale return receipt: new title and tail text, and points are turned off because no
            // points line is wanted on a refund voucher; ShowOriginPrice is set to false, the same
            // as its default.
            if (receiptType == ConstDefinition.ReceiptTypeSaleReturn)
            {
                c.ChnTitle = "退货凭证";
                // EngTitle is assigned string.Empty in each branch; the base default is also
                // empty, so these branches print no English title.
                c.EngTitle = string.Empty;
                c.ChnTailTag = "退货已办理，请核对金额";
                c.ShowPoints = false;
                c.ShowOriginPrice = false;
            }
            else if (receiptType == ConstDefinition.ReceiptTypeShift)
            {
                // Shift handover receipt: the tail text asks both parties to sign, and CopyCount
                // goes from the default 1 to 2, so one post prints two copies.
                c.ChnTitle = "交接班单";
                c.EngTitle = string.Empty;
                c.ChnTailTag = "交接双方签字确认";
                c.CopyCount = 2;
                // Trace codes, member info and the barcode are turned off for the shift receipt,
                // since it lists no goods sold to a member; these three lines are repeated in the
                // daily branch.
                c.ShowTraceCode = false;
                c.ShowMember = false;
                c.ShowBarcode = false;
            }
            else if (receiptType == ConstDefinition.ReceiptTypeDaily)
            {
                // Daily settlement report: the Chinese tail tag is cleared, so no closing slogan
                // prints, while the title changes to the report name.
                c.ChnTitle = "日结报表";
                c.EngTitle = string.Empty;
                c.ChnTailTag = string.Empty;
                c.ShowTraceCode = false;
                c.ShowMember = false;
                c.ShowBarcode = false;
                // Of the three types, only the daily report turns AutoPrint off, so it does not
                // print automatically after posting as the others do.
                c.AutoPrint = false;
            }
            // Each call returns a new instance, so a caller can change the returned config without
            // affecting later calls.
            return c;
        }
    }


    /// <summary>
    /// 小票渲染结果 DTO（由后端根据模板配置 + 单据数据生成，下发给打印程序）。
    /// 打印程序只负责按行输出，不再自行判断字段是否打印。
    /// </summary>
    public class ReceiptRenderResultDto
    {
        /// <summary>打印行集合（保持顺序）</summary>
        public List<ReceiptLineDto> Lines { get; set; } = new List<ReceiptLineDto>();

        /// <summary>纸张宽度 mm：58/80</summary>
        public int PaperWidth { get; set; } = 58;

        /// <summary>纸张每行可打印字符数：58mm=32，80mm=48</summary>
        public int CharsPerLine { get; set; } = 32;

        /// <summary>字号：s / m / l</summary>
        public string FontSize { get; set; } = "m";

        /// <summary>打印份数</summary>
        public int CopyCount { get; set; } = 1;

        /// <summary>是否补打：true 时程序会在每联顶部额外打印"**补打单**"标识</summary>
        public bool IsReprint { get; set; } = false;

        /// <summary>打印后走纸行数</summary>
        public int FeedLines { get; set; } = 3;

        /// <summary>打印后切纸</summary>
        public bool AutoCut { get; set; } = true;

        /// <summary>打印结束后是否自动弹开钱箱（SaleOrder.OpenCashDrawer 为最终决策，由后端写入；模板配置的钱箱开关不再直接作用到这里）</summary>
        public bool OpenCashDrawer { get; set; } = false;

        /// <summary>指定打印机名（留空则使用收银机默认打印机）</summary>
        public string PrinterName { get; set; } = string.Empty;
    }
}
