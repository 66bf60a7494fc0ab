/*
 * Maps one drug row to the listspmx table through its Table attribute. Every column is a string,
 * including price, inventory and update time.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 药品
    /// 
    /// </summary>
    [Table("listspmx")]
    public class listspmx
    {
        public string medListCodg { get; set; }
        public string fixmedinsHilistId { get; set; }
        public string fixmedinsCode { get; set; }
        public string genname { get; set; }
        public string prodname { get; set; }
        public string spec { get; set; }
        public string prdr { get; set; }
        public string dosform { get; set; }
        public string aprvno { get; set; }
        public string barCode { get; set; }
        public string stasCodg { get; set; }
        public string stasName { get; set; }
        public string selPric { get; set; }
        public string inv { get; set; }
        public string pacunt { get; set; }
        public string drugTypeCodg { get; set; }
        public string drugTypeName { get; set; }
        public string drugstdcode { get; set; }

        /// <summary>
        /// updtTime is text, so sorting rows by it gives time order only if every value uses one
        /// fixed-width format.
        /// </summary>
        public string updtTime { get; set; }
    }
}
