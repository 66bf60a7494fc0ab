/*
 * Request and reply for 1324: the request sends a list_type, and the reply lists verinfos entries,
 * each a max_ver with its crte_time.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoParam_1324_A
    {
        public string list_type { get; set; }
    }

    public class verinfos
    {
        public string max_ver { get; set; }
        public string crte_time { get; set; }
    }

    public class DtoResult_1324_A
    {
        public List<verinfos> verinfos { get; set; }
    }
}
