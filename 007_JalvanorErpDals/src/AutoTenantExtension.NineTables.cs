/*
 * Restricts a FreeSql query that joins nine entity types to one tenant's rows. It adds a tenant-id
 * condition for each joined type that implements ITenant. A missing, blank or EmptyTenantId tenant
 * leaves the query as it was.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using System.Linq;
using System.Linq.Expressions;

namespace Jalvanor.Erp.Dals;

public static partial class AutoTenantExtension
{
    public static FreeSql.ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9> UseTenant<T1, T2, T3, T4, T5, T6, T7, T8, T9>(this FreeSql.ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9> select, ITenant input)
        where T1 : class
        where T2 : class
        where T3 : class
        where T4 : class
        where T5 : class
        where T6 : class
        where T7 : class
        where T8 : class
        where T9 : class
    {
        // A null input or a null TenantId both become an empty string, so the next check treats
        // them as "no tenant".
        var tenant = input?.TenantId ?? "";
        // With no usable tenant, nothing is added, so the query spans all tenants.
        if (string.IsNullOrWhiteSpace(tenant) || tenant == EmptyTenantId)
            return select;

        // The check runs on the type argument, not on row data. For example, if only T1 and T3
        // implement ITenant, just two conditions are added.
        if (typeof(ITenant).IsAssignableFrom(typeof(T1)))
        {
            // The cast only converts because the check above proved that T1 implements ITenant.
            select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9) => ((ITenant)t1).TenantId == tenant);
        }
        if (typeof(ITenant).IsAssignableFrom(typeof(T2)))
        {
            select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9) => ((ITenant)t2).TenantId == tenant);
        }
        if (typeof(ITenant).IsAssignableFrom(typeof(T3)))
        {
            select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9) => ((ITenant)t3).TenantId == tenant);
        }
        if (typeof(ITenant).IsAssignableFrom(typeof(T4)))
        {
            select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9) => ((ITenant)t4).TenantId == tenant);
        }
        if (typeof(ITenant).IsAssignableFrom(typeof(T5)))
        {
            select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9) => ((ITenant)t5).TenantId == tenant);
        }
        if (typeof(ITenant).IsAssignableFrom(typeof(T6)))
        {
            select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9) => ((ITenant)t6).TenantId == tenant);
        }
        if (typeof(ITenant).IsAssignableFrom(typeof(T7)))
        {
            select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9) => ((ITenant)t7).TenantId == tenant);
        }
        if (typeof(ITenant).IsAssignableFrom(typeof(T8)))
        {
            select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9) => ((ITenant)t8).TenantId == tenant);
        }
        if (typeof(ITenant).IsAssignableFrom(typeof(T9)))
        {
            select.Where((t1, t2, t3, t4, t5, t6, t7, t8, t9) => ((ITenant)t9).TenantId == tenant);
        }
        // Where's return value is ignored, so this relies on each Where call adding its condition
        // to this same query object.
        return select;
    }
}
