/*
 * Holds one record of the 1321_A reply as a flat set of string properties, with no logic or
 * validation, and each stays null when its key is absent. Without attributes, a name-based
 * serializer binds each property to the key spelled exactly like it, so the mixed spellings below
 * must stay as they are.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb1321A 
{
    public class data
    {
        public string medListCodg { get; set; } 
        /// <summary>
        /// verName appears here but not in the Yb1320A data type, so code shared between the two
        /// record types cannot rely on it.
        /// </summary>
        public string verName { get; set; } 
        public string mcsName { get; set; } 
        public string udi { get; set; } 
        public string hiGennameCode { get; set; } 
        public string hiGenname { get; set; } 
        public string prodMol { get; set; } 
        public string specCode { get; set; } 
        public string spec { get; set; } 
        public string mcsType { get; set; } 
        public string specMol { get; set; } 
        public string matlCode { get; set; } 
        public string mcsMatl { get; set; } 
        public string pacspec { get; set; } 
        /// <summary>
        /// pacCnt and prodConvrat are strings, so parse them before computing and allow for null or
        /// non-numeric text.
        /// </summary>
        public string pacCnt { get; set; } 
        public string prodPacmatl { get; set; } 
        public string pacunt { get; set; } 
        public string prodConvrat { get; set; } 
        public string minUseunt { get; set; } 
        public string prodplacType { get; set; } 
        public string prodplacTypeName { get; set; } 
        public string prodstrd { get; set; } 
        public string prodexpy { get; set; } 
        public string perfStruComp { get; set; } 
        public string apbScp { get; set; } 
        public string prodIstr { get; set; } 
        public string prodImgNo { get; set; } 
        public string prodQltStd { get; set; } 
        public string manl { get; set; } 
        public string othCertMatl { get; set; } 
        /// <summary>
        /// Flag and Name pairs such as spedFlag/spedName or stlzFlag/stlzFlagName are independent
        /// strings, and nothing ties one to the other.
        /// </summary>
        public string spedFlag { get; set; } 
        public string spedName { get; set; } 
        public string combName { get; set; } 
        public string caseFlag { get; set; } 
        public string lmtUsedFlag { get; set; } 
        public string hiLmtScp { get; set; } 
        public string minSalunt { get; set; } 
        public string highvalMcsFlag { get; set; } 
        public string imptMatlHmorgnFlag { get; set; } 
        public string stlzFlag { get; set; } 
        public string stlzFlagName { get; set; } 
        public string imptItvtClssFlag { get; set; } 
        public string imptItvtClssName { get; set; } 
        public string dspoUsedFlag { get; set; } 
        public string dspoUsedFlagName { get; set; } 
        public string regerName { get; set; } 
        /// <summary>
        /// begndate and enddate are lower-case here, as in the Yb1320A record, unlike begnDate and
        /// endDate in DtoParam_1320_A.
        /// </summary>
        public string begndate { get; set; } 
        public string enddate { get; set; } 
        public string medEquMgtType { get; set; } 
        public string medEquMgtTypeName { get; set; } 
        public string regFilNo { get; set; } 
        public string regFilProdName { get; set; } 
        public string struComp { get; set; } 
        public string othCont { get; set; } 
        public string aprvDate { get; set; } 
        public string regerAddr { get; set; } 
        /// <summary>
        /// regcertExpy_begntime has an underscore while regcertExpyEndtime does not, and each binds
        /// its own exact key.
        /// </summary>
        public string regcertExpy_begntime { get; set; } 
        public string regcertExpyEndtime { get; set; } 
        public string prodentpCode { get; set; } 
        public string prodentpName { get; set; } 
        public string manuAddr { get; set; } 
        public string agntEntp { get; set; } 
        public string agntEntpAddr { get; set; } 
        /// <summary>
        /// manuNat_regn and crte_optinsNo likewise keep underscores that the names around them
        /// lack.
        /// </summary>
        public string manuNat_regn { get; set; } 
        public string aftsalSerins { get; set; } 
        public string regFilElecFile { get; set; } 
        public string prodImg { get; set; } 
        public string rid { get; set; } 
        public string crterId { get; set; } 
        public string crterName { get; set; } 
        /// <summary>
        /// Audit times such as crteTime, updtTime and optTime are unformatted strings, so parse
        /// them before comparing.
        /// </summary>
        public string crteTime { get; set; } 
        public string updtTime { get; set; } 
        public string crte_optinsNo { get; set; } 
        public string opterId { get; set; } 
        public string opterName { get; set; } 
        public string optTime { get; set; } 
        public string optinsNo { get; set; } 
        public string ver { get; set; }
    }
}
