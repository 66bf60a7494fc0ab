/*
 * Holds a 2589 reply record as flat strings with no parsing or validation, so dates, flags and
 * times stay in whatever text form the reply used. Most fields come in parallel auther and user
 * sets: No, Certno, InsuRltsId, CertType, EmpNo, EmpName, InsuAdmdvs and Tel. The user side names
 * its person acctUserName, while the auther side uses autherName. The trailing fields record
 * creation and operation details.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoResult_2589
    {
        public string evtsn { get; set; }
        public string trt_dcla_detl_sn { get; set; }
        public string serv_matt_inst_id { get; set; }
        public string serv_matt_node_inst_id { get; set; }
        public string evt_inst_id { get; set; }
        public string evt_type { get; set; }
        public string dcla_souc { get; set; }
        public string autherNo { get; set; }
        public string userNo { get; set; }
        /// <summary>
        /// begndate and enddate are strings, so any range check needs parsing first.
        /// </summary>
        public string begndate { get; set; }
        public string enddate { get; set; }
        public string autherCertno { get; set; }
        public string userCertno { get; set; }
        public string autherInsuRltsId { get; set; }
        public string autherCertType { get; set; }
        public string autherName { get; set; }
        public string autherEmpNo { get; set; }
        public string autherEmpName { get; set; }
        public string autherInsuAdmdvs { get; set; }
        public string userInsuRltsId { get; set; }
        public string userCertType { get; set; }
        public string acctUserName { get; set; }
        public string userEmpNo { get; set; }
        public string userEmpName { get; set; }
        public string userInsuAdmdvs { get; set; }
        public string appyRea { get; set; }
        public string valiFlag { get; set; }
        public string memo { get; set; }
        public string poolareaNo { get; set; }
        public string userTel { get; set; }
        public string autherTel { get; set; }
        public string locAdmdvs { get; set; }
        public string taskId { get; set; }
        /// <summary>
        /// optTimeBegin and optTimeEnd are separate from optTime; nothing here links them.
        /// </summary>
        public string optTimeBegin { get; set; }
        public string optTimeEnd { get; set; }
        public string optChnl { get; set; }
        public string insuAdmdvs { get; set; }
        public string userAutherRlts { get; set; }
        public string crteWin { get; set; }
        public string currentUser { get; set; }
        public string crterMobile { get; set; }
        public string rchkFlag { get; set; }
        public string rid { get; set; }
        public string updtTime { get; set; }
        /// <summary>
        /// The crter and opter fields are independent; nothing here copies one set into the other.
        /// </summary>
        public string crterId { get; set; }
        public string crterName { get; set; }
        public string crteTime { get; set; }
        public string crteOptinsNo { get; set; }
        public string opterId { get; set; }
        public string opterName { get; set; }
        public string optTime { get; set; }
        public string optinsNo { get; set; }
    }
}
