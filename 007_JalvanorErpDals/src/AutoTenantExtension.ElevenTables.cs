/*
 * Restricts an eleven-table FreeSql query to one tenant by adding a TenantId equality condition
 * for each joined entity type that implements ITenant. It reads the tenant from the input, returns
 * the query unfiltered when there is none, then tests each type argument in turn and adds one
 * Where per matching table to the same select.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using FreeSql;

namespace Jalvanor.Erp.Dals
{
    public static partial class AutoTenantExtension
    {
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> UseTenant<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> select, ITenant input)
            where T1 : class where T2 : class where T3 : class where T4 : class where T5 : class where T6 : class where T7 : class where T8 : class where T9 : class where T10 : class where T11 : class
        {
            // A null input and a null TenantId both become an empty string, so both take the same
            // early exit below.
            var tenant = input?.TenantId ?? "";

            // Blank or whitespace ids and the EmptyTenantId value mean no tenant scoping, and the
            // query is returned as passed in.
            if (string.IsNullOrWhiteSpace(tenant) || tenant == EmptyTenantId)
            {
                return select;
            }

            // The check uses the declared type argument, not the loaded rows, so the ITenant cast
            // in each lambda is only built for tenant-aware types. For example, with tenant "A"
            // and only T1 and T3 tenant-aware, two conditions are added: t1.TenantId == "A" and
            // t3.TenantId == "A".
            if (typeof(ITenant).IsAssignableFrom(typeof(T1)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11) => ((ITenant)t1).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T2)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11) => ((ITenant)t2).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T3)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11) => ((ITenant)t3).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T4)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11) => ((ITenant)t4).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T5)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11) => ((ITenant)t5).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T6)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11) => ((ITenant)t6).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T7)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11) => ((ITenant)t7).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T8)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11) => ((ITenant)t8).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T9)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11) => ((ITenant)t9).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T10)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11) => ((ITenant)t10).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T11)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10, t11) => ((ITenant)t11).TenantId == tenant);
            }

            // The caller gets back the same select instance, so it can keep chaining onto it.
            return select;
        }
    }
}
