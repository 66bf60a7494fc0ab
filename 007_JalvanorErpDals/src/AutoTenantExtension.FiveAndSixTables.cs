/*
 * Adds tenant filtering to FreeSql selects that join five or six tables. Each overload reads the
 * tenant id from the given ITenant and returns the select untouched when that id is blank or
 * equals EmptyTenantId. Otherwise it adds one TenantId equality condition for each joined type
 * argument that implements ITenant, calling Where on the same select object, and returns that
 * object.
 */
using FreeSql;
using Jalvanor.Erp.Models.Common.Interfaces;
using System.Linq.Expressions;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 多租户自动增加条件扩展类 
    /// </summary>
    public static partial class AutoTenantExtension
    {
        public static ISelect<T1, T2, T3, T4, T5> UseTenant<T1, T2, T3, T4, T5>(this ISelect<T1, T2, T3, T4, T5> select, ITenant? input)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
        {
            // A null input and a null TenantId both become an empty string, so the blank check
            // below covers both.
            var tenant = input?.TenantId ?? "";
            // With no usable tenant, no condition is added and the select comes back exactly as it
            // was passed in.
            if (string.IsNullOrWhiteSpace(tenant) || tenant == EmptyTenantId)
            {
                return select;
            }

            // The test is on the type argument, not on row data. For example, if only T1 and T3
            // implement ITenant and the tenant is "A", exactly two conditions are added: t1 and t3
            // each need TenantId "A".
            if (typeof(ITenant).IsAssignableFrom(typeof(T1)))
            {
                // The cast is needed because T1 is only constrained to class, so TenantId can be
                // reached only through ITenant.
                select.Where((t1, t2, t3, t4, t5) => ((ITenant)t1).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T2)))
            {
                select.Where((t1, t2, t3, t4, t5) => ((ITenant)t2).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T3)))
            {
                select.Where((t1, t2, t3, t4, t5) => ((ITenant)t3).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T4)))
            {
                select.Where((t1, t2, t3, t4, t5) => ((ITenant)t4).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T5)))
            {
                select.Where((t1, t2, t3, t4, t5) => ((ITenant)t5).TenantId == tenant);
            }
            // The conditions were added through Where on this same select, which is returned here.
            return select;
        }
        /// <summary>
        /// Works like the five-table overload, with a sixth type argument checked the same way.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6> UseTenant<T1, T2, T3, T4, T5, T6>(this ISelect<T1, T2, T3, T4, T5, T6> select, ITenant? input)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
            where T6 : class
        {
            var tenant = input?.TenantId ?? "";
            if (string.IsNullOrWhiteSpace(tenant) || tenant == EmptyTenantId)
            {
                return select;
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T1)))
            {
                select.Where((t1, t2, t3, t4, t5, t6) => ((ITenant)t1).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T2)))
            {
                select.Where((t1, t2, t3, t4, t5, t6) => ((ITenant)t2).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T3)))
            {
                select.Where((t1, t2, t3, t4, t5, t6) => ((ITenant)t3).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T4)))
            {
                select.Where((t1, t2, t3, t4, t5, t6) => ((ITenant)t4).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T5)))
            {
                select.Where((t1, t2, t3, t4, t5, t6) => ((ITenant)t5).TenantId == tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T6)))
            {
                select.Where((t1, t2, t3, t4, t5, t6) => ((ITenant)t6).TenantId == tenant);
            }
            return select;
        }
    }
}
