/*
 * Restricts a FreeSql query that joins thirteen entity types to the rows of one tenant. For each
 * type argument that implements ITenant, it adds a Where condition comparing that table's TenantId
 * to the caller's tenant id. Types that do not implement ITenant get no condition. A null input, a
 * blank id or one equal to EmptyTenantId returns the query untouched. The added conditions are
 * chained onto one select, so FreeSql combines them with AND.
 */
using FreeSql;
using Jalvanor.Erp.Models.Common.Interfaces;
using System.Linq.Expressions;

namespace Jalvanor.Erp.Dals
{
    public static partial class AutoTenantExtension
    {
        /// <summary>
        /// Example: with tenant id "A" where only T1 and T3 implement ITenant, two conditions are
        /// added, t1.TenantId == "A" and t3.TenantId == "A". The other eleven tables stay
        /// unfiltered.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13> UseTenant<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13>
            (this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13> select, ITenant? input)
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
            where T13 : class
        {
            // A null input or a null TenantId both become an empty string, so the check below
            // handles them the same way as a blank id.
            var tenant = input?.TenantId ?? "";

            // With no usable tenant the query is left unscoped and every tenant's rows are
            // returned.
            if (string.IsNullOrWhiteSpace(tenant) || tenant == EmptyTenantId)
            {
                return select;
            }

            // The check is made on the type argument, not on row values. The cast in the lambda
            // below lets it compile for any T1, and the condition is only added when T1 implements
            // ITenant.
            if (typeof(ITenant).IsAssignableFrom(typeof(T1)))
            {
                // Each Where call returns the select that later steps and the final return must
                // use, so the result is assigned back to select.
                select = select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12, t13) => ((ITenant)t1).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T2)))
            {
                select = select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12, t13) => ((ITenant)t2).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T3)))
            {
                select = select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12, t13) => ((ITenant)t3).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T4)))
            {
                select = select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12, t13) => ((ITenant)t4).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T5)))
            {
                select = select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12, t13) => ((ITenant)t5).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T6)))
            {
                select = select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12, t13) => ((ITenant)t6).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T7)))
            {
                select = select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12, t13) => ((ITenant)t7).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T8)))
            {
                select = select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12, t13) => ((ITenant)t8).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T9)))
            {
                select = select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12, t13) => ((ITenant)t9).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T10)))
            {
                select = select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12, t13) => ((ITenant)t10).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T11)))
            {
                select = select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12, t13) => ((ITenant)t11).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T12)))
            {
                select = select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12, t13) => ((ITenant)t12).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T13)))
            {
                select = select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11, t12, t13) => ((ITenant)t13).TenantId == tenant);
            }
            // This is the original select with zero to thirteen tenant conditions added.
            return select;
        }
    }
}
