/*
 * Paged reply whose List<data> binds to Yb1321A.data; unset counts stay 0.
 */
using System.Collections.Generic;
namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb1321A 
{
    public class DtoResult_1321_A
    {
        public int recordCounts { get; set; } 
        public int pages { get; set; } 
        public List<data> data { get; set; }
    }
}
