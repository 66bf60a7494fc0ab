/*
 * Paged reply whose list binds to the Yb1317 data type; unset counts stay 0.
 */
using System.Collections.Generic;
namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb1317 
{
    public class DtoResult_1317
    {
        public int recordCounts { get; set; } 
        public int pages { get; set; } 
        public List<data> data { get; set; }
    }
}
