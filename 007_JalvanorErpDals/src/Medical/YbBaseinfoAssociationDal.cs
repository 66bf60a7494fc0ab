/*
 * Reads one drug-association record by goods code, querying the YbGoodsBaseinfoAssociationDto type
 * directly through the shared ORM instance.
 */
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using System.Linq;

namespace Jalvanor.Erp.Dals.Medical
{
    /// <summary>
    /// yb_baseinfo_association（药品关联）读DAL
    /// </summary>
    public class YbBaseinfoAssociationDal
    {
        /// <summary>
        /// 按 GoodCode 查询药品关联信息（GoodCode 为空直接返回 null）
        /// </summary>
        public YbGoodsBaseinfoAssociationDto GetByGoodCode(string goodCode)
        {
            if (string.IsNullOrEmpty(goodCode))
            {
                return null;
            }
            // The goods code must match exactly, and only the first matching row is returned.
            return OrmDb.Instance.Fsql.Select<YbGoodsBaseinfoAssociationDto>()
                .Where(x => x.GoodCode == goodCode).First();
        }
    }
}
