/*
 * Request and reply pair: DtoParam_SiChuan wraps tran_no and tran_time around DataInput_SiChuan,
 * and DtoResult_SiChuan returns a code, a message and Data.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    //入参
    public class DtoParam_SiChuan
    {
        public string tran_no { get; set; }
        public string tran_time { get; set; }
        public DataInput_SiChuan data { get; set; }
    }

    public class DataInput_SiChuan
    {
        /// <summary>
        /// Every input member is a string with no default, so any member left unset is null.
        /// </summary>
        public string fixmedins_code { get; set; }
        public string psn_no { get; set; }
        public string mdtrtarea_admvs { get; set; }
        public string local_type { get; set; }
        public string out_type { get; set; }
        public string opter { get; set; }
        public string opter_name { get; set; }
        public string office { get; set; }
        public string office_name { get; set; }
        public string business_type { get; set; }
        public string device_type { get; set; }
    }

    //返回结果
    public class DtoResult_SiChuan
    {
        public int code { get; set; }
        public string message { get; set; }
        public Data data { get; set; }
    }

    /// <summary>
    /// Data carries the same certificate and card fields as OutPut, but in snake_case and with
    /// card_token added. Under exact name matching, the two cannot share one type.
    /// </summary>
    public class Data
    {
        public string certno { get; set; }
        public string psn_name { get; set; }
        public string card_no { get; set; }
        public string insuplc_admdvs { get; set; }
        public string card_sn { get; set; }
        public string psn_cert_type { get; set; }
        public string mdtrt_cert_no { get; set; }
        public string mdtrt_cert_type { get; set; }
        public string card_token { get; set; }
    }
}
