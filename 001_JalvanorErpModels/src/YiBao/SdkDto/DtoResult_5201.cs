/*
 * Result shape wrapping a list of mdtrtinfo entries for 5201.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoResult_5201
    { 
        public List<mdtrtinfo> mdtrtinfo { get; set; }

    } 
}
