/*
 * Holds the details of one entity record as plain strings, covering identifiers, name, addresses,
 * region, organisation code, role type, legal person, phone and business license.
 */
namespace Jalvanor.Erp.Windows.Service.Services.AliHealth.Models
{
    public class EntDetailItem
    {
        /// <summary>
        /// Every property starts as string.Empty, so an unset value reads as empty rather than
        /// null.
        /// </summary>
        public string RefEntId { get; set; } = string.Empty;
        public string EntId { get; set; } = string.Empty;
        public string EntName { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string RegisterAddress { get; set; } = string.Empty;
        public string ProvinceName { get; set; } = string.Empty;
        public string CityName { get; set; } = string.Empty;
        public string AreaName { get; set; } = string.Empty;
        public string RegionCode { get; set; } = string.Empty;
        public string OrgCode { get; set; } = string.Empty;
        public string UserRoleTypeStr { get; set; } = string.Empty;
        public string LegalPerson { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        public string BusinessLicense { get; set; } = string.Empty;
    }
}
