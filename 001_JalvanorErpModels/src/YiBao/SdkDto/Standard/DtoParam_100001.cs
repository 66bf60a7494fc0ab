/*
 * Request and reply shapes for call 100001. The request spells its identifiers psn_No, setl_Id and
 * mdtrt_Id, while the reply uses psnNo, setlId and mdtrtId, so one type cannot stand in for the
 * other.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto.Standard
{
    public class DtoParam_100001
    {
        public string psn_No { get; set; }
        public string setl_Id { get; set; }
        public string mdtrt_Id { get; set; }
    }

    public class DtoResult_100001
    {
        public string setlId { get; set; }
        public string mdtrtId { get; set; }
        public string psnNo { get; set; }
        public string polItemCode { get; set; }
        public string polItemName { get; set; }
        /// <summary>
        /// Amounts and proportions are strings, so parse them before any arithmetic.
        /// </summary>
        public string selfPayAmt { get; set; }
        public string selfPayProp { get; set; }
        public string fundPayAmt { get; set; }
        public string fundPayProp { get; set; }
        public string polItemPaySum { get; set; }
    }
}
