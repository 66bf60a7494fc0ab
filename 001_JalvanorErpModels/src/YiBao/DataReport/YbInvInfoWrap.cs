using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.DataReport
{
    /// <summary>
    /// Every field is a string, including counts, prices, dates and flags. Callers must parse and
    /// format them themselves, and an absent value comes through as null rather than zero or a
    /// default date. Property names are the JSON keys as written, so none may be renamed without
    /// changing the payload.
    /// </summary>
    public class YbInvInfo
    {
        /// <summary>
        /// 医疗目录编码
        /// </summary>
        public string med_list_codg { get; set; }
        /// <summary>
        /// 进销存变化类型
        /// </summary>
        public string inv_chg_type { get; set; }
        /// <summary>
        /// 生产商进销存流水号
        /// </summary>
        public string prod_stoin_id { get; set; }
        /// <summary>
        /// 制剂对照标志
        /// </summary>
        public string prod_type { get; set; }
        /// <summary>
        /// 定点医药机构医疗目录编码
        /// </summary>
        public string fixmedins_hilist_id { get; set; }
        /// <summary>
        /// 定点医药机构医疗目录名称
        /// </summary>
        public string fixmedins_hilist_name { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string ord_no { get; set; }
        /// <summary>
        /// 医药机构批次号
        /// </summary>
        public string fixmedins_bchno { get; set; }
        /// <summary>
        /// Rx标志
        /// </summary>
        public string rx_flag { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public string inv_cnt { get; set; }
        /// <summary>
        /// 价格
        /// </summary>
        public string pric { get; set; }
        /// <summary>
        /// 入库时间
        /// </summary>
        public string indate { get; set; }
        /// <summary>
        /// 入库天数
        /// </summary>
        public string indaynum { get; set; }
        /// <summary>
        /// 截止日期
        /// </summary>
        public string expy_end { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        public string manu_date { get; set; }
        /// <summary>
        /// 生产批号
        /// </summary>
        public string manu_lotnum { get; set; }
        /// <summary>
        /// 条形码
        /// </summary>
        public string barcode { get; set; }
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string spler_code { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string spler_name { get; set; }
        /// <summary>
        /// 库房名称
        /// </summary>
        public string storageroomname { get; set; }
        /// <summary>
        /// 库存状况
        /// </summary>
        public string stockstatus { get; set; }
        /// <summary>
        /// 扩展
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public string cnt { get; set; }
        /// <summary>
        /// 进销存变更时间
        /// </summary>
        public string inv_chg_time { get; set; }
        /// <summary>
        /// 进销存变更人名称
        /// </summary>
        public string inv_chg_opter_name { get; set; }
        /// <summary>
        /// 进销存汇总日期
        /// </summary>
        public string invdate { get; set; }
        /// <summary>
        /// 批次号
        /// </summary>
        public string batch_number { get; set; }
        /// <summary>
        /// 追溯标志 0-否 1-是
        /// </summary>
        public string trdn_flag { get; set; }
        /// <summary>
        /// 药品全周期追溯码信息
        /// </summary>
        public List<YbDrugTracCodg> drugtracinfo { get; set; }
    }

    /// <summary>
    /// Serialized with the record under the key "invinfo", taken from the property name. Renaming
    /// the property changes that key.
    /// </summary>
    public class YbInvInfoWrap
    {
        public YbInvInfo invinfo { get; set; }
    }
}
