using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.Xml.Serialization;

namespace Jalvanor.Erp.Models.Top
{
    ///<summary>
    ///表身：qwx_top_billupout_detail
    ///</summary>
    [Serializable]
    [Table(Name = "qwx_top_billupout_detail")]
    public class TopBillUpOutDetailDoDomainEntity : BaseEntity
    {
        /// <summary>
        /// 替营业执照XML映射字段_单据编号
        /// </summary>
        [XmlElement("bill_code")]
        public string BillCode { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_明细标识
        /// </summary>
        [XmlElement("bill_out_id")]
        public long BillOutId { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_出具日期
        /// </summary>
        [XmlElement("bill_time")]
        public string BillTime { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_出具日期格式化
        /// </summary>
        [XmlElement("bill_time_format")]
        public string BillTimeFormat { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_单据类型
        /// </summary>
        [XmlElement("bill_type")]
        public string BillType { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_赋码数量
        /// </summary>
        [XmlElement("code_count")]
        public long CodeCount { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_药品经营企业药品基础信息标识
        /// </summary>
        [XmlElement("drug_ent_base_info_id")]
        public string DrugEntBaseInfoId { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_有效期至
        /// </summary>
        [XmlElement("exprie_date")]
        public string ExprieDate { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_有效期至格式化
        /// </summary>
        [XmlElement("exprie_date_format")]
        public string ExprieDateFormat { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_出具单位名称
        /// </summary>
        [XmlElement("from_ent_name")]
        public string FromEntName { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_出具单位内部标识
        /// </summary>
        [XmlElement("from_ref_user_id")]
        public string FromRefUserId { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_出具单位唯一标识
        /// </summary>
        [XmlElement("from_user_id")]
        public string FromUserId { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_出具单位名称
        /// </summary>
        [XmlElement("from_user_name")]
        public string FromUserName { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_药品编号
        /// </summary>
        [XmlElement("physic_info")]
        public string PhysicInfo { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_药品名称
        /// </summary>
        [XmlElement("physic_name")]
        public string PhysicName { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_包装规格
        /// </summary>
        [XmlElement("pkg_spec")]
        public string PkgSpec { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_制剂单位总计
        /// </summary>
        [XmlElement("prepn_count")]
        public long PrepnCount { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_制剂规格
        /// </summary>
        [XmlElement("prepn_spec")]
        public string PrepnSpec { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_制剂单位
        /// </summary>
        [XmlElement("prepn_unit")]
        public long PrepnUnit { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_生产批号
        /// </summary>
        [XmlElement("produce_batch_no")]
        public string ProduceBatchNo { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_生产日期
        /// </summary>
        [XmlElement("produce_date")]
        public string ProduceDate { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_生产日期格式化
        /// </summary>
        [XmlElement("produce_date_format")]
        public string ProduceDateFormat { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_生产企业无
        /// </summary>
        [XmlElement("produce_ent_name")]
        public string ProduceEntName { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_状态
        /// </summary>
        [XmlElement("status")]
        public string Status { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_接收单位内部标识
        /// </summary>
        [XmlElement("to_ref_user_id")]
        public string ToRefUserId { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_接受单位唯一标识
        /// </summary>
        [XmlElement("to_user_id")]
        public string ToUserId { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_接收单位名称
        /// </summary>
        [XmlElement("to_user_name")]
        public string ToUserName { get; set; }
    }
}
