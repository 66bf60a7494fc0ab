using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos.DataReport
{
    /// <summary>
    /// 零售药品信息采集–单张小票流水上报 API
    /// 最细粒度追溯：每个药品的生产批次、有效期、医保备案号
    /// 含装零拆零标记（IsChaiLing）
    /// </summary>
    public class YbReportLineDto
    {
        /// <summary>药品目录类型：1西药, 2中成药, 3中药, 4中药饮片, 5医疗器械, 6化学试剂, 7疫苗, 8材料</summary>
        public int DrugType { get; set; }

        /// <summary>商品属性：0药品, 1器械, 2一次性耗材, 3试剂</summary>
        public int GoodType { get; set; }

        /// <summary>单位售价 = 售出金额 / 数量</summary>
        public decimal Price { get; set; }

        /// <summary>实际销售数量（负数保留用于标记退货）</summary>
        public int Quantity { get; set; }

        // ========== 拆零标记 ==========
        /// <summary>拆零标记：true = 保留原始行（一件一行），false = 合并行</summary>
        public bool IsChaiLing { get; set; }

        /// <summary>是否医保结算：true = 医保小票，false = 纯自费客户
        /// </summary>
        public bool IsYbSettlement { get; set; }

        /// <summary>自费部分金额
        /// </summary>
        public decimal CashPayAmt { get; set; }

        // ========== 药品标识信息 ==========
        /// <summary>药品内部编码</summary>
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>药品通用名称（与注册证批准名称一致）</summary>
        public string GoodName { get; set; } = string.Empty;

        /// <summary>商品名（商标名称）</summary>
        public string ProductName { get; set; } = string.Empty;

        /// <summary>医保统一编码（医保药品[医疗服务项目]代码）</summary>
        public string MedListCodg { get; set; } = string.Empty;

        /// <summary>批准文号</summary>
        public string Aprvno { get; set; } = string.Empty;

        /// <summary>生产厂家名称</summary>
        public string Factory { get; set; } = string.Empty;

        /// <summary>规格</summary>
        public string Spec { get; set; } = string.Empty;

        /// <summary>计量单位（与销售单一致）</summary>
        public string Unit { get; set; } = string.Empty;

        /// <summary>条码</summary>
        public string GoodBarCode { get; set; } = string.Empty;

        // ========== 批次信息（最关键） ==========
        /// <summary>商品批次号</summary>
        public string BatchNo { get; set; } = string.Empty;

        /// <summary>生产日期</summary>
        public DateTime MftDate { get; set; } = DateTime.MinValue;

        /// <summary>有效期至</summary>
        public DateTime UsefulDate { get; set; } = DateTime.MinValue;

        // ========== 交易信息 ==========
        /// <summary>药销售单号</summary>
        public string OrderNo { get; set; } = string.Empty;

        /// <summary>销售时间</summary>
        public DateTime BillTime { get; set; } = DateTime.MinValue;

        /// <summary>操作人</summary>
        public string OperName { get; set; } = string.Empty;

        /// <summary>保险/客户标识ID</summary>
        public string SupplierId { get; set; } = string.Empty;

        /// <summary>保险/客户标识名称</summary>
        public string SupplierName { get; set; } = string.Empty;

        /// <summary>医保电子凭证号 / 医保个人编号
        /// 仅在IsYbSettlement=true时非空
        /// </summary>
        public string YbPsnNo { get; set; } = string.Empty;

        /// <summary>医保费用结算ID
        /// 仅在IsYbSettlement=true时非空
        /// </summary>
        public string YbSetlId { get; set; } = string.Empty;

        /// <summary>医保就诊ID
        /// 仅在IsYbSettlement=true时非空
        /// </summary>
        public string YbMdtrtId { get; set; } = string.Empty;

        // ========== 追溯信息 ==========
        /// <summary>进销存流水号列表</summary>
        public List<string> MonCodes { get; set; } = new List<string>();
    }
}
