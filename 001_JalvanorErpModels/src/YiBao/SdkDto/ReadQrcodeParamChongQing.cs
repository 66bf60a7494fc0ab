/*
 * Holds the data node for the Chongqing electronic-voucher read as seven plain string properties
 * with no defaults, so unset ones stay null.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 重庆电子凭证读取（1162）的 data 节点
    /// </summary>
    public class ReadQrcodeParamChongQing
    {
        public string orgId { get; set; }
        public string businessType { get; set; }
        public string operatorId { get; set; }
        public string operatorName { get; set; }
        public string officeId { get; set; }
        public string officeName { get; set; }
        public string deviceType { get; set; }
    }
}
