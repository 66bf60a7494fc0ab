using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos.Payment
{
    /// <summary>
    /// 汇付 TABAPD0002 对账单下载(文件获取接口)的响应结果
    /// </summary>
    public class HuifuBillQueryResultDto
    {
        /// <summary>是否成功 (业务 stat=S 或网关 stat=S)</summary>
        public bool Ok { get; set; }

        /// <summary>业务提示消息 (来自 BusinessException 或业务 stat != S 的描述)</summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>返回的对账单文件列表 (按 fileType 分组)，由接口侧可选解压 ZIP 后回填</summary>
        public List<HuifuBillFileDto> Files { get; set; } = new List<HuifuBillFileDto>();
    }
}
