/*
 * Variant of the 1401 call: the request adds businessType and sends the institution as akb020, and
 * the reply carries the shared OutPut under data instead of output.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    //返回结果
    public class DtoResult_1401_XinjingZzq
    {
        public int code { get; set; }
        public string message { get; set; }
        public OutPut data { get; set; }
    }

    //入参
    public class DtoParam_1401_XinjingZzq
    {
        public string transNo { get; set; }
        public string transType { get; set; }
        public string timestamp { get; set; }
        public string businessType { get; set; }
        public DataInput_1401_XinjiangZzq data { get; set; }
    }

    public class DataInput_1401_XinjiangZzq
    {
        public string akb020 { get; set; }
        public string psnNo { get; set; }
    }
}
