using Jalvanor.Erp.Models.YiBao.SdkDto;

namespace Jalvanor.Erp.Models.YiBao.DataReport
{
    /// <summary>
    /// 数据上报通用报文头；input 先放空串，由调用方按接口替换为入参 JSON 对象。
    /// </summary>
    public class YbDataReportHeader : DtoParam
    {
        /// <summary>入参信息节点</summary>
        public string input { get; set; }
    }
}
