/*
 * Carries request metadata as strings: business and device type, office and operator IDs with
 * their names, and the organisation ID.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class NationEcTransParamDetail
    {
        public string businessType { get; set; }
        public string deviceType { get; set; }
        public string officeId { get; set; }
        public string officeName { get; set; }
        public string operatorId { get; set; }
        public string operatorName { get; set; }
        public string orgId { get; set; }

    }

}
