using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// Prescription captured with a sale, linked through SaleOrderNo. DeptID and DoctID are int
    /// properties mapped to varchar(64) columns, so the stored text has to parse as an integer when
    /// it is read back. OrderTime, Sex, Remark and CfNo have no Column attribute, so FreeSql's
    /// defaults decide their type and nullability; the non-nullable value types OrderTime and Sex
    /// are written as DateTime.MinValue and false when nothing is set. RcpContent is capped at 256
    /// characters; longer text is rejected or truncated depending on the database mode. Age is an
    /// int with a nullable column, so a missing age reads back as 0.
    /// </summary>
    [Table(Name = "qwx_trd_salemain_rcp")]
    public class TradeRcpforsaleEntity : BaseEntity
    {
        /// <summary>
        /// 销售单号
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string SaleOrderNo { get; set; }

        /// <summary>
        /// 开单时间/获取处方时间
        /// </summary>
        public DateTime OrderTime { get; set; }

        /// <summary>
        /// 是否院内处方
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsInnerRcp { get; set; }

        /// <summary>
        /// 客户姓名
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public String ClientName { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        public bool Sex { get; set; }

        /// <summary>
        /// 年龄
        /// </summary>
        [Column(IsNullable = true)]
        public int Age { get; set; }

        /// <summary>
        /// 身份证号码
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public String IDNum { get; set; }

        /// <summary>
        /// 联系方式
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public String Contact { get; set; }

        /// <summary>
        /// 客户地址
        /// </summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        public String Address { get; set; }

        /// <summary>
        /// 院内/医共体医院名
        /// </summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        public String HospitalName { get; set; }

        /// <summary>
        /// 科室id
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public int DeptID { get; set; }

        /// <summary>
        /// 科室名称
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public String DeptName { get; set; }

        /// <summary>
        /// 开方医生id
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public int DoctID { get; set; }

        /// <summary>
        /// 开方医生名称
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public String DoctName { get; set; }

        /// <summary>
        /// 处方内容
        /// </summary>
        [Column(DbType = "varchar(256)", IsNullable = true)]  // DbType = "varchar(64)"容量太小：Data truncated for column 'RcpContent' at row 1
        public String RcpContent { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public String Remark { get; set; }

        /// <summary>
        /// 政务服务事项办理单位
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string DeployId { get; set; }

        /// <summary>
        /// 政务服务事项办理单位名称
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string DeployName { get; set; }

        /// <summary>
        /// 开方医生所属党员会id
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string PartyMemberId { get; set; }

        /// <summary>
        /// 开方医生所属党员会名称
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string PartyMemberName { get; set; }

        /// <summary>
        /// 处方编号
        /// </summary>
        public string CfNo { get; set; }

        /// <summary>
        /// 审查执行人ID
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string OperatorId { get; set; }

        /// <summary>
        /// 审查执行人姓名
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string OperatorName { get; set; }
    }
}
