/*
 * Paged reply whose list binds to the Yb1318 data type; unset counts stay 0.
 */
using System.Collections.Generic;
namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb1318 
{
    public class DtoResult_1318
    {
        public int recordCounts { get; set; } 
        public int pages { get; set; } 
        public List<data> data { get; set; }
    }
}
