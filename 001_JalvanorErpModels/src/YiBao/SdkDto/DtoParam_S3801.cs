/*
 * Models the 3801 request and its reply. The request carries one decimal count among string
 * fields, and the reply's data holds the returned trac_appy_evt_id.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 
    /// 3801.医药机构提供追溯申请 入参
    /// 定点零售药店上传药品追溯信息
    /// </summary>
    public class DtoParam_S3801
    {
        /// <summary>
        /// 医药机构药品编号
        /// </summary>
        public string med_list_codg { get; set; }
        public string medins_list_name { get; set; }
        public string begntime { get; set; }
        public string endtime { get; set; }
        public string fixmedins_bchno { get; set; }
        public string prodplac_type { get; set; }
        /// <summary>
        /// cnt is the only decimal here. Every other field is a string, including begntime and
        /// endtime, which are passed on unparsed.
        /// </summary>
        public decimal cnt { get; set; }
        public string spec { get; set; }
    }
    public class DtoResult_S3801
    {
        public DtoOutput_S3801 data { get; set; }
        /// <summary>
        /// The empty constructor leaves data null until it is assigned.
        /// </summary>
        public DtoResult_S3801()
        {
        }
    }
    public class DtoOutput_S3801
    {
        public string trac_appy_evt_id { get; set; }
    }
}
