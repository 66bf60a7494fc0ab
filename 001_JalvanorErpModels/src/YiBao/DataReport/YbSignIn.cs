using Newtonsoft.Json;
namespace Jalvanor.Erp.Models.YiBao.DataReport
{
    /// <summary>
    /// This wrapper produces {"signIn":{...}}. The JsonProperty name must match the key the
    /// platform expects, whatever the C# name is.
    /// </summary>
    public class YbSignInWrap
    {
        [JsonProperty("signIn")]
        public YbSignIn signIn { get; set; }
    }

    /// <summary>
    /// Field names are snake_case wire keys, and mac and ip identify the machine signing in.
    /// </summary>
    public class YbSignIn
    {
        /// <summary>
        /// 机器MAC地址
        /// </summary>
        public string mac { get; set; }
        /// <summary>
        /// 离散网络下公网IP
        /// </summary>
        public string ip { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public string opter_no { get; set; }
    }

    /// <summary>
    /// This wrapper produces {"signOut":{...}}, mirroring YbSignInWrap.
    /// </summary>
    public class YbSignOutWrap
    {
        [JsonProperty("signOut")]
        public YbSignOut signOut { get; set; }
    }

    public class YbSignOut
    {
        /// <summary>
        /// 操作人
        /// </summary>
        public string opter_no { get; set; }
        /// <summary>
        /// 签到流水号
        /// </summary>
        public string sign_no { get; set; }
    }

    /// <summary>
    /// This class holds a single traceability code string. A batch of codes is represented as a
    /// list of these objects, not as one joined string.
    /// </summary>
    public class YbDrugTracCodg
    {
        /// <summary>
        /// 药品追溯码
        /// </summary>
        public string drug_trac_codg { get; set; }
    }

    /// <summary>
    /// Every field is a string, dates, prices and counts included. The caller must format them as
    /// the platform requires.
    /// </summary>
    public class YbPurcInfo
    {
        /// <summary>
        /// 医疗目录编码
        /// </summary>
        public string med_list_codg { get; set; }
        /// <summary>
        /// 入库编号
        /// </summary>
        public string prod_stoin_id { get; set; }
        /// <summary>
        /// 退货编号  
        /// </summary>
        public string prod_retn_id { get; set; }
        /// <summary>
        /// 商品类型 
        /// </summary>
        public string prod_type { get; set; }
        /// <summary>
        /// 订单编号
        /// </summary>
        public string ord_no { get; set; }
        /// <summary>
        /// 医药机构目录编码   
        /// </summary>
        public string fixmedins_hilist_id { get; set; }
        /// <summary>
        /// 医药机构目录名称
        /// </summary>
        public string fixmedins_hilist_name { get; set; }
        /// <summary>
        /// 医药机构批准文号
        /// </summary>
        public string fixmedins_bchno { get; set; }
        /// <summary>
        /// 药品通用名批准文号
        /// </summary>
        public string dynt_no { get; set; }
        /// <summary>
        /// 生产批号
        /// </summary>
        public string manu_lotnum { get; set; }
        /// <summary>
        /// 批准文号
        /// </summary>
        public string aprvno { get; set; }
        /// <summary>
        /// 条/监管码
        /// </summary>
        public string barcode { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        public string manu_date { get; set; }
        /// <summary>
        /// 有效期止
        /// </summary>
        public string expy_end { get; set; }
        /// <summary>
        /// 含税单价
        /// </summary>
        public string finl_trns_pric { get; set; }
        /// <summary>
        /// 采购/退货数量
        /// </summary>
        public string purc_retn_cnt { get; set; }
        /// <summary>
        /// 发票号
        /// </summary>
        public string purc_invo_no_one { get; set; }
        /// <summary>
        /// 发票联次
        /// </summary>
        public string invoiceseqno_one { get; set; }
        /// <summary>
        /// 发票号2
        /// </summary>
        public string purc_invo_no_two { get; set; }
        /// <summary>
        /// 发票联次2
        /// </summary>
        public string invoiceseqno_two { get; set; }
        /// <summary>
        /// 日期
        /// </summary>
        public string purc_retn_stoin_time { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string purc_retn_opter_name { get; set; }
        /// <summary>
        /// 时限信息
        /// </summary>
        public string prod_geay_flag { get; set; }
        /// <summary>
        /// 检验人
        /// </summary>
        public string inspperson { get; set; }
        /// <summary>
        /// 检验日期
        /// </summary>
        public string inspdate { get; set; }
        /// <summary>
        /// 医药机构供应商目录编码
        /// </summary>
        public string spler_code { get; set; }
        /// <summary>
        /// 医药机构供应商目录名称
        /// </summary>
        public string spler_name { get; set; }
        /// <summary>
        /// 医药机构供应商批准文号   
        /// </summary>
        public string spler_pmtno { get; set; }
        /// <summary>
        /// 生产厂家
        /// </summary>
        public string manufacturer { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 供应商地址
        /// </summary>
        public string sup_address { get; set; }
        /// <summary>
        /// 检测人                                             
        /// </summary>
        public string checkperson { get; set; }
        /// <summary>
        /// 检测日期
        /// </summary>
        public string checkdate { get; set; }
        /// <summary>
        /// 发票号码
        /// </summary>
        public string purc_invo_no { get; set; }
        /// <summary>
        /// 生产企业名称
        /// </summary>
        public string prdr_name { get; set; }
        /// <summary>
        /// 生产厂家名称
        /// </summary>
        public string prodentp_name { get; set; }
        /// <summary>
        /// 是否可配处方药
        /// </summary>
        public string rx_flag { get; set; }
        /// <summary>
        /// 购货票据类型代码       
        /// </summary>
        public string purc_invo_codg { get; set; }
        /// <summary>
        /// 药品采购凭证编号   
        /// </summary>
        public string medins_prod_purc_no { get; set; }
    }

    /// <summary>
    /// This wrapper produces {"purcinfo":{...}}, with the key in lowercase as written in
    /// JsonProperty.
    /// </summary>
    public class YbPurcInfoWrap
    {
        [JsonProperty("purcinfo")]
        public YbPurcInfo purcinfo { get; set; }
    }
}
