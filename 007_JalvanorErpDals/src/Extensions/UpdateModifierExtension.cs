/*
 * Adds a FreeSql update extension that sets the entity's LastModifierId column from a given
 * creator record; a null input leaves the update unchanged.
 */
using System.Linq.Expressions;
using FreeSql;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Dals.Extensions
{
    public static class UpdateModifierExtension
    {
        public static IUpdate<T1> UseUpdateModifier<T1>(this IUpdate<T1> update, ICreator input) where T1 : BaseEntity
        {
            if (input is null)
            {
                return update;
            }

            update.Set(a => a.LastModifierId, input.LastModifierId);
            return update;
        }
    }
}
