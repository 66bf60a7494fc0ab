/*
 * Bulk-imports goods records keyed by goods code: a code that already exists is left unchanged and
 * only new codes are inserted.
 */
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Dals
{
    public class DataImportDal : BaseDal
    {
        public int ImportGoodsBaseinfo(List<GoodsBaseinfoEntity> list)
        {
            try
            {
                // The return value counts rows actually inserted, so skipped codes do not count.
                if (list == null || list.Count == 0) 
                {
                    return 0;
                }

                // 按物料编码批量新增，已存在的物料编码跳过
                return Orm.InsertOrUpdate<GoodsBaseinfoEntity>()
                    .SetSource(list, it => it.GoodCode)
                    .IfExistsDoNothing()
                    .ExecuteAffrows();
            }
            catch (Exception e) { 
               throw e;
            }
        }
    }
}
