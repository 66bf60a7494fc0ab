/*
 * Saves and lists store information records through the shared FreeSql instance from OrmDb.
 */
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using FreeSql;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    public class StoreDal
    {
        protected static IFreeSql Orm => OrmDb.Instance.Fsql;

        public StoreInformation InsertOrUpdateModelStore(StoreInformation entity)
        {
            bool result = false;
            // Upsert keyed on Id, with the existence check and the write as separate statements;
            // the entity is returned when at least one row was affected, otherwise null.
            if (Orm.Select<StoreInformation>().Where(x => x.Id == entity.Id).Any())
            {
                result = Orm.Update<StoreInformation>().SetSource(entity).ExecuteAffrows() > 0;
            }
            else
            {
                result = Orm.Insert(entity).ExecuteAffrows() > 0;
            }
            if (result)
            {
                return entity;
            }
            return null;
        }

        public List<StoreInformation> GetStoreList(StoreParam model)
        {
            // The model argument is not read; every record with State equal to 1 is returned.
            return Orm.Select<StoreInformation>().Where(x => x.State == 1).ToList();
        }
    }
}
