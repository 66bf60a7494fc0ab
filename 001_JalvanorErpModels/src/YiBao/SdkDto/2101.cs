using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 医保结算-入参
    /// </summary>
    public class DtoParam_2101
    {

    }

    /// <summary>
    /// 医保结算-返回结果
    /// 解析：res.setldetail 
    /// 医保未结算，setldetail节点为空，全空； 
    /// 有结算记录，则存在：setldetail.length 条结算记录（该节点为数组List） 
    /// 注意：一个det_item_fee_sumamt可以对应多个setldetail详细结算结果 ，应避免重复
    /// </summary>
    public class DtoResult_2101
    {
        /// <summary>
        /// Per-item limit or deduction rows for this settlement; the list may be null or empty when
        /// the service returns none.
        /// </summary>
        public List<detlcutinfo_2101> detlcutinfo { get; set; }

        /// <summary>
        /// 结算基本信息
        /// </summary>
        public setlinfo_2101 setlinfo { get; set; }

        /// <summary>
        /// Empty or null when no settlement exists. One item fee total can map to several entries
        /// here, so summing the entries risks double counting.
        /// </summary>
        public List<setldetail_2101> setldetail { get; set; }
    }

    /// <summary>
    /// Regional input that adds cardholder identity and coverage-start fields to the common main
    /// input; all of them are marked required.
    /// </summary>
    public class DtoParam_2101_Main_HuNan : DtoParam_2101_Main
    {
        /// <summary>
        /// 社会保障卡号 Y 
        /// </summary>
        public string card_sn { get; set; }
        /// <summary>
        /// 人员证件类型 Y 
        /// 01：身份证 89：其他个人证件
        /// </summary>
        public string psn_cert_type { get; set; }
        /// <summary>
        /// 证件号码 Y 
        /// </summary>
        public string certno { get; set; }
        /// <summary>
        /// 人员类型 Y 
        /// 居民：2101101，在职职工：2101102，退休职工：2101103
        /// </summary>
        public string psn_type { get; set; }
        /// <summary>
        /// 人员姓名 Y 
        /// </summary>
        public string psn_name { get; set; }
        /// <summary>
        /// 医疗待遇开始时间 Y 
        /// 部分参保人员必须先拥有有效享受日期，才能发生相关交易。就医月度，享受日期必须 yyyyM
        /// </summary>
        public string begntime { get; set; }
    }
}
