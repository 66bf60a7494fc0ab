using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.Xml.Serialization;

namespace Jalvanor.Erp.Models.Top
{
    /// <summary>
    /// 表头：qwx_top_billchkinout
    /// </summary>
    [Serializable]
    [Table(Name = "qwx_top_billchkinout")]
    public class TopBillChkInOutDoDomainEntity : BaseEntity
    {

        /// <summary>
        /// 替营业执照XML映射字段_经办人企业内部标识
        /// </summary>
        [XmlElement("agent_ref_user_id")]
        public string AgentRefUserId { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_经办人姓名
        /// </summary>
        [XmlElement("agent_user_name")]
        public string AgentUserName { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_单据编号
        /// </summary>
        [XmlElement("bill_code")]
        public string BillCode { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_单据唯一标识
        /// </summary>
        [XmlElement("bill_id")]
        public string BillId { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_单据日期
        /// </summary>
        [XmlElement("bill_time")]
        public string BillTime { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_单据类型
        /// </summary>
        [XmlElement("bill_type")]
        public string BillType { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_单据类型名称
        /// </summary>
        [XmlElement("bill_type_name")]
        public string BillTypeName { get; set; }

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
        /// 替营业执照XML映射字段_执行日期
        /// </summary>
        [XmlElement("process_date")]
        public string ProcessDate { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_生产日期
        /// </summary>
        [XmlElement("produce_date")]
        public string ProduceDate { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_生产企业标识
        /// </summary>
        [XmlElement("produce_ent_id")]
        public string ProduceEntId { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_执业企业内部标识
        /// </summary>
        [XmlElement("ref_user_id")]
        public string RefUserId { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_执业企业名称
        /// </summary>
        [XmlElement("ref_user_name")]
        public string RefUserName { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_子过程标识
        /// </summary>
        [XmlElement("sub_process_flag")]
        public string SubProcessFlag { get; set; }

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

        /// <summary>
        /// 替营业执照XML映射字段_上传文件名称
        /// </summary>
        [XmlElement("upload_file_name")]
        public string UploadFileName { get; set; }

        /// <summary>
        /// 替营业执照XML映射字段_用户角色类别
        /// </summary>
        [XmlElement("user_role_type")]
        public string UserRoleType { get; set; }
    }
}
