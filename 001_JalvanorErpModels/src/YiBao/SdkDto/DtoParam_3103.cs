/*
 * Holds a warn_type plus a list of warns entries, each pairing a warn_rslt_id with dspo_way and
 * dspo_way_rea.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoParam_3103
    {
        public string warn_type{ get; set; }

        public List<warns> warns { get; set; }

    }
    public class warns
    {
        public string warn_rslt_id { get; set; }
        public string dspo_way { get; set; }
        public string dspo_way_rea { get; set; }

    }
}
