/*
 * Logs one prescription record as flat string fields. They run from patient name, age and gender
 * through hiRxno, rxTraceCode, the prescription time, file path and response, to institution,
 * diagnosis, disease and pharmacist fields, SaleNo and var1 to var3. Only ID gets a value on
 * construction.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 处方明细
    /// </summary>
    public class YbRxbillLog
    {

        #region Model
        /// <summary>
        /// Each new instance takes a fresh GUID in the default 36-character hyphenated form of
        /// 8-4-4-4-12 hex groups, until a loader overwrites it through ID.
        /// </summary>
        private string _id = System.Guid.NewGuid().ToString();

        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string patnName { get; set; }
        public string patnAge { get; set; }
        public string gend { get; set; }
        public string hiRxno { get; set; }
        public string rxTraceCode { get; set; }
        public string prscTime { get; set; }
        public string rxFilePath { get; set; }
        public string rxResponse { get; set; }
        public string rxChkBizSn { get; set; }
        public string SaleNo { get; set; }
        public string rx_fixmedins_code { get; set; }
        public string rx_fixmedins_name { get; set; }
        public string medType { get; set; }
        public string maindiagCode { get; set; }
        public string maindiagName { get; set; }
        public string diseCodg { get; set; }
        public string diseName { get; set; }
        public string diseCondDscr { get; set; }
        public string pharName { get; set; }
        public string pharCode { get; set; }
        public string pharCertno { get; set; }
        public string var1 { get; set; }
        public string var2 { get; set; }
        public string var3 { get; set; }

        #endregion Model
    }
}
