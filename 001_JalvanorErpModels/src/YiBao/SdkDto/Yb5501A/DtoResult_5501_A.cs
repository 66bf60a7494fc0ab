/*
 * Holds record and page counts beside the data list; unset counts read zero and the list reads
 * null.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb5501A
{

    /// <summary>
    /// 5501A
    /// </summary>
    public class DtoResult_5501_A
    {
        public int recordCounts { get; set; }

        public int pages { get; set; }

        public List<data> data { get; set; }
    }
}
