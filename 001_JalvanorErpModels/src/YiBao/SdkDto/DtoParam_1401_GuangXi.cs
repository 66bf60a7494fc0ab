/*
 * Request and reply for 1401. DtoParam_1401_GuangXi wraps transNo, transType and timestamp around
 * a DataInput_1401 holding the institution code and person number. DtoResult_1401 returns a code,
 * a message and an OutPut of certificate and card fields.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    //入参
    public class DtoParam_1401_GuangXi
    {
        public string transNo { get; set; }
        public string transType { get; set; }
        public string timestamp { get; set; }

        public DataInput_1401 data { get; set; }
    }

    public class DataInput_1401
    {
        public string fixmedinsCode { get; set; }
        public string psnNo { get; set; }
    }

    //返回结果
    public class OutPut
    {
        /// <summary>
        /// OutPut is shared with DtoResult_1401_XinjingZzq, so changing it changes both replies.
        /// </summary>
        public string certno { get; set; }
        public string psnName { get; set; }
        public string cardNo { get; set; }
        public string insuplcAdmdvs { get; set; }
        public string cardSn { get; set; }
        public string psnCertType { get; set; }
        public string mdtrtCertNo { get; set; }
        public string mdtrtCertType { get; set; }
    }

    public class DtoResult_1401
    {
        public int code { get; set; }
        public string message { get; set; }
        public OutPut output { get; set; }
    }
}
