using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoParam_drugListBatchSync
    {
        /// <summary>
        /// Null until assigned; nothing here creates the list.
        /// </summary>
        public List<FixMedinsDrugUpdateDTOList> fixMedinsDrugUpdateDTOList { get; set; }
    }



    [Table("FixMedinsDrugUpdateDTOList")]
    public class FixMedinsDrugUpdateDTOList
    {
        public string fixmedinsCode { get; set; }
        public string fixmedinsHilistId { get; set; }
        public string medListCodg { get; set; }
        public string stasCodg { get; set; }
        public string selPric { get; set; }
        public string inv { get; set; }
        public string rxFlag { get; set; }
        public string ValiFlag { get; set; }
    }
}
