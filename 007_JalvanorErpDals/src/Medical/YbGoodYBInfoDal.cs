/*
 * Bulk-inserts medicine catalogue rows and reports the largest stored local serial number.
 */
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals.Medical
{
    public class YbGoodYBInfoDal
    {
        /// <summary>
        /// 批量插入目录数据
        /// </summary>
        /// <param name="list">目录列表</param>
        /// <returns>插入行数</returns>
        public int Insert(List<YbGoodsBaseInfoDto> list)
        {
            // A null or empty list inserts nothing and returns 0.
            if (list == null || list.Count == 0)
            {
                return 0;
            }
            return OrmDb.Instance.Fsql.Insert(list).ExecuteAffrows();
        }

        /// <summary>
        /// 获取最大医药商品本地编码
        /// </summary>
        /// <returns>最大序列号</returns>
        public string GetMaxSerialNumber()
        {
            // Max over a text column compares values as strings. An empty table yields null, which
            // is returned as an empty string.
            return OrmDb.Instance.Fsql.Select<YbGoodsBaseInfoDto>()
                .Max(x => x.SerialNumber) ?? string.Empty;
        }
    }
}
