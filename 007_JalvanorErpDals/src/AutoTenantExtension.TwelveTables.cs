/*
 * Narrows a FreeSql query that joins twelve entity types so it only returns rows belonging to the
 * caller's tenant. The tenant id comes from the input and is checked once. Each type parameter is
 * then tested with reflection, and every type that implements ITenant gets its own equality filter
 * on TenantId. The filters are chained onto the same query in order from T1 to T12, so the rows
 * must match on every tenant-aware table.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using FreeSql;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Dals
{
    public static partial class AutoTenantExtension
    {
        /// <summary>
        /// Extension for a twelve-table select. A filter is added only for the joined types that
        /// implement ITenant, so entity types without a tenant column can appear in the join
        /// without breaking it.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> UseTenant<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(
            this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> select,
            ITenant input)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
            where T6 : class
            where T7 : class
            where T8 : class
            where T9 : class
            where T10 : class
            where T11 : class
            where T12 : class
        {
            // 构建新查询
            var tenant = input?.TenantId ?? "";
            // A null input, a null or blank TenantId, or the EmptyTenantId value returns the query
            // untouched. In that case no tenant filter is applied at all, rather than a filter
            // matching empty ids.
            if (string.IsNullOrWhiteSpace(tenant) || tenant == EmptyTenantId) return select;

            // Holds the query as conditions are chained onto it; the result of each Where call is
            // carried into the next check.
            var newSelect = select;
            // The check runs against the generic type argument, not the row values, so it is
            // decided once while the query is built. The cast inside the lambda is needed because
            // T1 is only constrained to class, and the expression is translated into SQL rather
            // than run.
            if (typeof(ITenant).IsAssignableFrom(typeof(T1)))
            {
                // t1.TenantId == tenant
                newSelect = newSelect.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12) => ((ITenant)t1).TenantId == tenant);
            }   
            if (typeof(ITenant).IsAssignableFrom(typeof(T2)))
            {
                // t2.TenantId == tenant
                newSelect = newSelect.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12) => ((ITenant)t2).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T3)))
            {
                // t3.TenantId == tenant
                newSelect = newSelect.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12) => ((ITenant)t3).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T4)))
            {
                // t4.TenantId == tenant
                newSelect = newSelect.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12) => ((ITenant)t4).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T5)))
            {
                // t5.TenantId == tenant
                newSelect = newSelect.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12) => ((ITenant)t5).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T6)))
            {
                // t6.TenantId == tenant
                newSelect = newSelect.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12) => ((ITenant)t6).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T7)))
            {
                // t7.TenantId == tenant
                newSelect = newSelect.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12) => ((ITenant)t7).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T8)))
            {
                // t8.TenantId == tenant
                newSelect = newSelect.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12) => ((ITenant)t8).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T9)))
            {
                // t9.TenantId == tenant
                newSelect = newSelect.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12) => ((ITenant)t9).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T10)))
            {
                // t10.TenantId == tenant
                newSelect = newSelect.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12) => ((ITenant)t10).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T11)))
            {
                // t11.TenantId == tenant
                newSelect = newSelect.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12) => ((ITenant)t11).TenantId == tenant);
            }
            // Example: if only T1 and T12 implement ITenant, the query ends with two TenantId
            // conditions, one per table, and both must hold.
            if (typeof(ITenant).IsAssignableFrom(typeof(T12)))
            {
                // t12.TenantId == tenant
                newSelect = newSelect.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12) => ((ITenant)t12).TenantId == tenant);
            }
            // Returns the chained query, or the input query itself when no type parameter
            // implements ITenant.
            return newSelect;
        }
    }
}
