/*
 * Replaces stored bill records: for each incoming entity it deletes existing rows with the same
 * bill key, then bulk-inserts the whole list inside one unit of work, so the deletes and inserts
 * commit together. The two methods differ only in entity type and key field.
 */
using FreeSql;
using Jalvanor.Erp.Models.Top;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    public class TaoBaoDal : BaseDal
    {

        public bool InsertTopBillChkInOutDoDomainList(List<TopBillChkInOutDoDomainEntity> list)
        {
            // The deletes and the insert all run through uow.Orm so they share one transaction,
            // and Commit is reached only if every statement before it returned without an
            // exception.
            using (var uow = BaseDal.Orm.CreateUnitOfWork())
            {
                foreach (var item in list)
                {
                    var del = uow.Orm.Delete<TopBillChkInOutDoDomainEntity>();
                    if (!string.IsNullOrWhiteSpace(item.BillId))
                    {
                        del = del.Where(it => it.BillId == item.BillId);
                    }
                    del.ExecuteAffrows();
                }
                // The result is true when the batch insert reports at least one affected row.
                var result = uow.Orm.Insert(list).ExecuteAffrows() > 0;
                uow.Commit();
                return result;
            }
        }

        public bool InsertTopBillUpOutDetailDoDomainList(List<TopBillUpOutDetailDoDomainEntity> list)
        {
            using (var uow = BaseDal.Orm.CreateUnitOfWork())
            {
                foreach (var item in list)
                {
                    var del = uow.Orm.Delete<TopBillUpOutDetailDoDomainEntity>();
                    if (!string.IsNullOrWhiteSpace(item.BillCode))
                    {
                        // This table is matched by BillCode rather than BillId.
                        del = del.Where(it => it.BillCode == item.BillCode);
                    }
                    del.ExecuteAffrows();
                }
                var result = uow.Orm.Insert(list).ExecuteAffrows() > 0;
                uow.Commit();
                return result;

            }
        }
    }
}
