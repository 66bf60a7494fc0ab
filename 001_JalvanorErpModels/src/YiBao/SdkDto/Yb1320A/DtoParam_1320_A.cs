/*
 * Query for call 1320_A. Every filter is an optional string that stays null when unset, and two
 * paging fields follow.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb1320A 
{
    public class DtoParam_1320_A
    {
        public string medListCodg { get; set; } 
        public string gennameCodg { get; set; } 
        public string drugGenname { get; set; } 
        public string regName { get; set; } 
        public string drugProdname { get; set; } 
        public string tcmherbName { get; set; } 
        public string cpndFlag { get; set; } 
        /// <summary>
        /// Dates and times here are plain strings, and no format is checked.
        /// </summary>
        public string begnDate { get; set; } 
        public string endDate { get; set; } 
        public string ver { get; set; } 
        public string verName { get; set; } 
        public string updtTime { get; set; } 
        public string drugDosform { get; set; } 
        public string rid { get; set; } 
        public string aprvNo { get; set; } 
        public string drugStdCode { get; set; } 
        public string pinyin { get; set; } 
        /// <summary>
        /// pageNum is an int, so it holds 0 rather than null when unset, while pageSize is a string
        /// and stays null.
        /// </summary>
        public int pageNum { get; set; } 
        public string pageSize { get; set; } 
    }
}
