/*
 * Holds two paging counters, size and record_counts, both ints that default to zero.
 */
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb5262_5267
{ 
    [Serializable]
    public class page_info
    {
        public int size { get; set; }
        public int record_counts { get; set; }
    }
}
