/*
 * Holds one electronic prescription flattened for display: header, patient, diagnosis and drug
 * lines in a single object. Every string property starts as an empty string and the drug list
 * starts as an empty list, so a partly filled instance has no null members. Numeric quantities are
 * decimals that start at zero, unlike the all-string request types used for the service calls.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.Dtos
{
    public class YbRxPreviewDto
    {
        public string HiRxno { get; set; } = string.Empty;
        public string RxTraceCode { get; set; } = string.Empty;
        public string FixmedinsCode { get; set; } = string.Empty;
        public string FixmedinsName { get; set; } = string.Empty;
        public string PrscTime { get; set; } = string.Empty;
        public string PrscDeptName { get; set; } = string.Empty;
        public string ValiEndTime { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to "0" rather than empty, so an instance whose flag is never set still carries
        /// a concrete value.
        /// </summary>
        public string LongRxFlag { get; set; } = "0";

        public string PatnName { get; set; } = string.Empty;
        public string PatnGender { get; set; } = string.Empty;
        public decimal PatnAge { get; set; } = 0;
        public string MedType { get; set; } = string.Empty;
        public string OtpIptFlag { get; set; } = string.Empty;

        public string MaindiagCode { get; set; } = string.Empty;
        public string MaindiagName { get; set; } = string.Empty;
        public string DiseCondDscr { get; set; } = string.Empty;
        public string AlgsHis { get; set; } = string.Empty;

        /// <summary>
        /// Starts as an empty list, so drug lines can be added or enumerated without a null check.
        /// Assigning null through the setter removes that guarantee.
        /// </summary>
        public List<YbRxDrugDto> Drugs { get; set; } = new List<YbRxDrugDto>();
        public string PdfRelativeUrl { get; set; } = string.Empty;
        public string FileSuffix { get; set; } = string.Empty;
    }

    /// <summary>
    /// One drug line of the preview. Counts, single doses and days are decimals, so a half dose
    /// such as 0.5 stays exact, while codes, units, names and times stay text.
    /// </summary>
    public class YbRxDrugDto
    {
        public string MedListCodg { get; set; } = string.Empty;
        public string FixmedinsHilistId { get; set; } = string.Empty;
        public string DrugProdname { get; set; } = string.Empty;
        public string DrugGenname { get; set; } = string.Empty;
        public string DrugDosform { get; set; } = string.Empty;
        public string DrugSpec { get; set; } = string.Empty;
        public string PrdrName { get; set; } = string.Empty;
        public string DrugDosunt { get; set; } = string.Empty;
        public decimal DrugCnt { get; set; }
        public string SinDosunt { get; set; } = string.Empty;
        public decimal SinDoscnt { get; set; }
        public string UsedFrquCodg { get; set; } = string.Empty;
        public string UsedFrquName { get; set; } = string.Empty;
        public string MedcWayDscr { get; set; } = string.Empty;
        public string MedcBegntime { get; set; } = string.Empty;
        public decimal MedcDays { get; set; }
        public string MedcEndtime { get; set; } = string.Empty;
        public decimal DrugTotlcnt { get; set; }
        public string DrugTotlcntEmp { get; set; } = string.Empty;
        public string BasMednFlag { get; set; } = string.Empty;
        public string OtcFlag { get; set; } = string.Empty;
        public string RxItemTypeName { get; set; } = string.Empty;
    }
}
