using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 生成商品编码参数模型
    /// </summary>
    public class CreateGoodCodeParam : BaseParam
    {
    }
}
