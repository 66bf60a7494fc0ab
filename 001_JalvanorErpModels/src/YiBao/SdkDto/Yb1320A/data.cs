/*
 * Holds one record of the 1320_A reply as a flat set of string properties, with no logic,
 * attributes or validation. Without attributes, a name-based serializer matches each property to
 * the key spelled exactly like it, so casing matters. This type uses drugstdcode, aprvno, begndate
 * and enddate, where DtoParam_1320_A uses drugStdCode, aprvNo, begnDate and endDate. Unset fields
 * stay null, so callers need null checks on every property.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb1320A 
{
    public class data
    {
        /// <summary>
        /// list_type is the only snake_case name here, and its spelling must stay as it is for
        /// binding.
        /// </summary>
        public string list_type { get; set; } 
        public string medListCodg { get; set; } 
        /// <summary>
        /// Names shared with DtoParam_1320_A, such as medListCodg, drugProdname, gennameCodg and
        /// drugGenname, have the same spelling there and can be copied across directly.
        /// </summary>
        public string drugProdname { get; set; } 
        public string gennameCodg { get; set; } 
        public string drugGenname { get; set; } 
        public string chemname { get; set; } 
        public string alis { get; set; } 
        public string engName { get; set; } 
        public string regName { get; set; } 
        public string drugstdcode { get; set; } 
        public string drugDosform { get; set; } 
        /// <summary>
        /// Code and Name pairs such as drugDosform and drugDosformName are independent strings, and
        /// nothing here keeps them consistent.
        /// </summary>
        public string drugDosformName { get; set; } 
        public string drugType { get; set; } 
        public string drugTypeName { get; set; } 
        public string drugSpec { get; set; } 
        public string drugSpecCode { get; set; } 
        public string regDosform { get; set; } 
        public string regSpec { get; set; } 
        public string regSpecCode { get; set; } 
        public string eachDos { get; set; } 
        public string usedFrqu { get; set; } 
        public string natDrugNo { get; set; } 
        public string usedMtd { get; set; } 
        public string tcmpatFlag { get; set; } 
        public string prodplacType { get; set; } 
        public string prodplacTypeName { get; set; } 
        public string prcuntType { get; set; } 
        public string otcFlag { get; set; } 
        public string otcFlagName { get; set; } 
        public string pacmatl { get; set; } 
        public string pacmatlName { get; set; } 
        public string pacspec { get; set; } 
        /// <summary>
        /// Counts and ratios such as pacCnt, minPacCnt and convrat are strings, so parse them
        /// before computing and allow for null or non-numeric text.
        /// </summary>
        public string pacCnt { get; set; } 
        public string efccAtd { get; set; } 
        public string rute { get; set; } 
        public string manl { get; set; } 
        /// <summary>
        /// begndate and enddate are separate from begntime and endtime at the end of the class, and
        /// each pair binds its own keys.
        /// </summary>
        public string begndate { get; set; } 
        public string enddate { get; set; } 
        public string minUseunt { get; set; } 
        public string minSalunt { get; set; } 
        public string minUnt { get; set; } 
        public string minPacCnt { get; set; } 
        public string minPrepunt { get; set; } 
        public string minpacuntName { get; set; } 
        public string minPrepuntName { get; set; } 
        public string convrat { get; set; } 
        public string drugExpy { get; set; } 
        public string minPrcunt { get; set; } 
        public string wubi { get; set; } 
        public string pinyin { get; set; } 
        public string subpckFcty { get; set; } 
        public string prodentpCode { get; set; } 
        public string prodentpName { get; set; } 
        public string spLmtpricDrugFlag { get; set; } 
        public string spDrugFlag { get; set; } 
        public string lmtUsescp { get; set; } 
        /// <summary>
        /// Flag properties are strings, not booleans, so compare the raw value instead of parsing
        /// it to bool.
        /// </summary>
        public string lmtUsedFlag { get; set; } 
        public string drugRegno { get; set; } 
        public string drugRegcertBegndate { get; set; } 
        public string drugRegcertEnddate { get; set; } 
        public string aprvno { get; set; } 
        public string aprvnoBegndate { get; set; } 
        public string aprvnoEnddate { get; set; } 
        public string mktStas { get; set; } 
        public string mktStasName { get; set; } 
        public string drugRegAppvletrElecacs { get; set; } 
        public string splmAppyAppvletrFile { get; set; } 
        public string natHiDruglistMemo { get; set; } 
        public string basMednFlag { get; set; } 
        public string advaltaxAdjmDrugFlag { get; set; } 
        public string advaltaxAdjmDrugName { get; set; } 
        public string lstdDruglistDrug { get; set; } 
        public string hiNegoDrugFlag { get; set; } 
        public string hiNegoDrugName { get; set; } 
        public string nhcDrugCodg { get; set; } 
        public string memo { get; set; } 
        public string valiFlag { get; set; } 
        public string rid { get; set; } 
        /// <summary>
        /// The audit fields crteTime, updtTime and optTime are strings with no enforced format, so
        /// parse them before ordering by time.
        /// </summary>
        public string crteTime { get; set; } 
        public string updtTime { get; set; } 
        public string crterId { get; set; } 
        public string crterName { get; set; } 
        public string crteOptinsNo { get; set; } 
        public string opterId { get; set; } 
        public string opterName { get; set; } 
        public string optTime { get; set; } 
        public string optinsNo { get; set; } 
        /// <summary>
        /// ver and rid also appear in DtoParam_1320_A with the same spelling.
        /// </summary>
        public string ver { get; set; } 
        /// <summary>
        /// From sindrugName onward, only cpndFlag has a property of the same name in
        /// DtoParam_1320_A.
        /// </summary>
        public string sindrugName { get; set; } 
        public string cpndFlag { get; set; } 
        public string qltReg { get; set; } 
        public string medPart { get; set; } 
        public string safeMtr { get; set; } 
        public string cnvlUsed { get; set; } 
        public string natfla { get; set; } 
        public string mertpm { get; set; } 
        public string cat { get; set; } 
        public string ethdrugType { get; set; } 
        public string dosform { get; set; } 
        public string ing { get; set; } 
        public string chrt { get; set; } 
        public string defs { get; set; } 
        public string tabo { get; set; } 
        public string mnan { get; set; } 
        public string stog { get; set; } 
        public string phamType { get; set; } 
        public string dosformName { get; set; } 
        public string prodentpAddr { get; set; } 
        public string natHiDruglistNo { get; set; } 
        public string begntime { get; set; } 
        public string endtime { get; set; }
    }
}
