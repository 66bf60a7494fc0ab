/*
 * Flat record of string fields that ties trac_appy_evt_id and med_list_codg to goods details and a
 * batch number. Times and the IsImport and IsMonCode flags are strings too, so no format or value
 * is checked.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class YbMoncodeReportDto
    {
        /// <summary>
        /// Id has no default and stays null until assigned.
        /// </summary>
        public string Id { get; set; }

        public string trac_appy_evt_id { get; set; }

        public string med_list_codg { get; set; }

        public string GoodCode { get; set; }

        public string BatchNo { get; set; }

        public string begntime { get; set; }

        public string endtime { get; set; }

        public string ReportTime { get; set; }

        public string GoodName { get; set; }

        public string ApvNo { get; set; }

        public string IsImport { get; set; }

        public string Unit { get; set; }

        public string Factory { get; set; }

        public string Style { get; set; }

        public string IsMonCode { get; set; }

        public string GoodType { get; set; }
    }
}
