/*
 * Result shape wrapping a list of feedetail entries for 5102.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoResult_5102
    { 
        public List<feedetail> feedetail { get; set; }

    } 
}
