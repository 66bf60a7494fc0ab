/*
 * Declares the shapes for 3203 and its S3203 variant. DtoResult_3203 nests a result holding
 * clr_appy_evt_id. DtoResult_S3203 nests data_ym and mon_setl_eid.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoResult_3203
    { 
        public result result { get; set; } 

    } 
    
    public class result
    { 
        public string clr_appy_evt_id { get; set; } 

    }

    /// <summary>
    /// The two amounts are decimal, while mon_setl_cnt and both dates stay strings.
    /// </summary>
    public class DtoParam_S3203
    {
        public string clr_type { get; set; }

        public string mon_setl_cnt { get; set; }

        public decimal medfee_sumamt { get; set; }

        public decimal optins_pay_sumamt { get; set; }

        public string begndate { get; set; }

        public string enddate { get; set; }
    }

    public class result_S3203
    {
        public string data_ym { get; set; }

        public string mon_setl_eid { get; set; }
    }

    public class DtoResult_S3203
    {
        public result_S3203 result { get; set; }
    }
}
