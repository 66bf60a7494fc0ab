/*
 * Paged reply whose List<data> binds to Yb1320A.data, the type declared beside it.
 */
using System.Collections.Generic;
namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb1320A 
{
    public class DtoResult_1320_A
    {
        public int recordCounts { get; set; } 
        public int pages { get; set; } 
        public List<data> data { get; set; }
    }
}
