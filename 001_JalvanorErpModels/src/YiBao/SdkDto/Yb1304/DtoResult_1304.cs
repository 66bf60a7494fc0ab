/*
 * Paged reply whose data list uses the data type of this namespace; absent counts read 0 and
 * absent data reads null.
 */
using System.Collections.Generic;
using Jalvanor.Erp.Models.YiBao.SdkDto.Yb1304;
namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb1304 
{
    public class DtoResult_1304
    {
        public int recordCounts { get; set; } 
        public int pages { get; set; } 
        public List<data> data { get; set; }
    }
}
