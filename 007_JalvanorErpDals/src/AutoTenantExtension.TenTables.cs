/*
 * Narrows a FreeSql query over ten joined tables to one tenant. Each table type that implements
 * ITenant gets a condition that its TenantId equals the caller's tenant. Tables that don't
 * implement ITenant are left unfiltered.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    public static partial class AutoTenantExtension
    {
        public static FreeSql.ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> UseTenant<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(this FreeSql.ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> select, ITenant input)
            where T1 : class where T2 : class where T3 : class where T4 : class where T5 : class where T6 : class where T7 : class where T8 : class where T9 : class where T10 : class
        {
            // A null input or a null TenantId both become "", so the check below returns the query
            // unchanged.
            var tenant = input?.TenantId ?? "";
            // A blank, whitespace-only or EmptyTenantId value means no tenant scoping, and the
            // select comes back with no condition added.
            if (string.IsNullOrWhiteSpace(tenant) || tenant == EmptyTenantId)
            {
                return select;
            }
            // Each type argument is tested separately at runtime. If T1 and T3 implement ITenant,
            // two conditions are added, and a row must match the tenant in both tables. The cast
            // inside each lambda only runs for types that passed this check.
            if (typeof(ITenant).IsAssignableFrom(typeof(T1)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10) => ((ITenant)t1).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T2)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10) => ((ITenant)t2).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T3)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10) => ((ITenant)t3).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T4)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10) => ((ITenant)t4).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T5)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10) => ((ITenant)t5).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T6)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10) => ((ITenant)t6).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T7)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10) => ((ITenant)t7).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T8)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10) => ((ITenant)t8).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T9)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10) => ((ITenant)t9).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T10)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9, t10) => ((ITenant)t10).TenantId == tenant);
            }
            // The results of the Where calls above are discarded; the caller gets back the select
            // it passed in.
            return select;
        }
    }
}
