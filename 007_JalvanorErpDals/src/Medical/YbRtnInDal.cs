using FreeSql;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;


namespace Jalvanor.Erp.Dals.Medical
{
    /// <summary>
    /// 下载-退货数据 DAL
    /// </summary>
    public class YbRtnInDal
    {
    }
}
