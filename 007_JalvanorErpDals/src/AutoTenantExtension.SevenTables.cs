/*
 * Narrows a seven-table FreeSql query to one tenant's rows. The caller's tenant id is read once.
 * Each joined entity type that implements ITenant gets its own Where clause comparing that
 * entity's TenantId to it, so the clauses add up. Types that don't implement ITenant are left
 * unfiltered.
 */
using System.Linq;
using System.Linq.Expressions;
using FreeSql;
namespace Jalvanor.Erp.Dals
{
	public static partial class AutoTenantExtension
	{
        public static ISelect<T1, T2, T3, T4, T5, T6, T7> UseTenant<T1, T2, T3, T4, T5, T6, T7>(this ISelect<T1, T2, T3, T4, T5, T6, T7> select, Jalvanor.Erp.Models.Common.Interfaces.ITenant input) where T1 : class where T2 : class where T3 : class where T4 : class where T5 : class where T6 : class where T7 : class
        {
            // A null input yields an empty string, which the next check treats as having no
            // tenant.
            string tenant = input?.TenantId ?? "";
            // When there is no usable tenant id, the query is returned unchanged and rows of every
            // tenant remain visible.
            if (string.IsNullOrWhiteSpace(tenant) || tenant == EmptyTenantId)
            {
                return select;
            }
            // The test is on the generic type, so the cast inside the lambda is reached only for
            // types that pass it. For example, if only T1 and T3 implement ITenant, exactly two
            // clauses are added.
            if (typeof(Jalvanor.Erp.Models.Common.Interfaces.ITenant).IsAssignableFrom(typeof(T1)))
                select = select.Where((t1, t2, t3, t4, t5, t6, t7) => ((Jalvanor.Erp.Models.Common.Interfaces.ITenant)t1).TenantId == tenant);
            if (typeof(Jalvanor.Erp.Models.Common.Interfaces.ITenant).IsAssignableFrom(typeof(T2)))
                select = select.Where((t1, t2, t3, t4, t5, t6, t7) => ((Jalvanor.Erp.Models.Common.Interfaces.ITenant)t2).TenantId == tenant);
            if (typeof(Jalvanor.Erp.Models.Common.Interfaces.ITenant).IsAssignableFrom(typeof(T3)))
                select = select.Where((t1, t2, t3, t4, t5, t6, t7) => ((Jalvanor.Erp.Models.Common.Interfaces.ITenant)t3).TenantId == tenant);
            if (typeof(Jalvanor.Erp.Models.Common.Interfaces.ITenant).IsAssignableFrom(typeof(T4)))
                select = select.Where((t1, t2, t3, t4, t5, t6, t7) => ((Jalvanor.Erp.Models.Common.Interfaces.ITenant)t4).TenantId == tenant);
            if (typeof(Jalvanor.Erp.Models.Common.Interfaces.ITenant).IsAssignableFrom(typeof(T5)))
                select = select.Where((t1, t2, t3, t4, t5, t6, t7) => ((Jalvanor.Erp.Models.Common.Interfaces.ITenant)t5).TenantId == tenant);
            if (typeof(Jalvanor.Erp.Models.Common.Interfaces.ITenant).IsAssignableFrom(typeof(T6)))
                select = select.Where((t1, t2, t3, t4, t5, t6, t7) => ((Jalvanor.Erp.Models.Common.Interfaces.ITenant)t6).TenantId == tenant);
            if (typeof(Jalvanor.Erp.Models.Common.Interfaces.ITenant).IsAssignableFrom(typeof(T7)))
                select = select.Where((t1, t2, t3, t4, t5, t6, t7) => ((Jalvanor.Erp.Models.Common.Interfaces.ITenant)t7).TenantId == tenant);
            return select;
        }
    }
}
