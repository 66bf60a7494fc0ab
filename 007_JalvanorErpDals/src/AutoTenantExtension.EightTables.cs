/*
 * Adds tenant filtering to an eight-table FreeSql query. The tenant id is read from the given
 * ITenant. For each of the eight entity types that implements ITenant, a Where condition comparing
 * that table's TenantId with the id is attached to the same select. A null input, a blank id or
 * EmptyTenantId leaves the query unfiltered, and the select is returned so the call can be
 * chained.
 */
using System.Linq;
using FreeSql;
using Jalvanor.Erp.Models.Common.Interfaces;
using System.Linq.Expressions;

namespace Jalvanor.Erp.Dals
{
    public static partial class AutoTenantExtension
    {
        #region MyRegion
        /// <summary>
        /// 加租户条件自动写上
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <typeparam name="T3"></typeparam>
        /// <typeparam name="T4"></typeparam>
        /// <typeparam name="T5"></typeparam>
        /// <typeparam name="T6"></typeparam>
        /// <typeparam name="T7"></typeparam>
        /// <typeparam name="T8"></typeparam>
        /// <param name="select"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8> UseTenant<T1, T2, T3, T4, T5, T6, T7, T8>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8> select, ITenant input)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
            where T6 : class
            where T7 : class
            where T8 : class {
            (ISelect<T1, T2, T3, T4, T5, T6, T7, T8> Select,string tenant ) value1 = (select,input?.TenantId ?? "");
            //为空自动跳过
            if (string.IsNullOrWhiteSpace(value1.tenant)|| value1.tenant == EmptyTenantId) return select;

            // The check runs against the generic argument at runtime; without it, the cast to
            // ITenant in the expression would refer to a TenantId the entity does not have.
            if (typeof(ITenant).IsAssignableFrom(typeof(T1)))
            {
                // The result of Where is discarded, so the condition depends on being added to
                // select itself. Repeated calls combine: if T1 and T3 are tenant types and the id
                // is "A", both t1.TenantId == "A" and t3.TenantId == "A" must hold.
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8) => ((ITenant)t1).TenantId == value1.tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T2)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8) => ((ITenant)t2).TenantId == value1.tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T3)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8) => ((ITenant)t3).TenantId == value1.tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T4)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8) => ((ITenant)t4).TenantId == value1.tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T5)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8) => ((ITenant)t5).TenantId == value1.tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T6)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8) => ((ITenant)t6).TenantId == value1.tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T7)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8) => ((ITenant)t7).TenantId == value1.tenant);
            }
            if (typeof(ITenant).IsAssignableFrom(typeof(T8)))
            {
                select.Where((t1, t2, t3, t4, t5, t6, t7, t8) => ((ITenant)t8).TenantId == value1.tenant);
            }
            // This is the instance that was passed in, now carrying between zero and eight tenant
            // conditions.
            return select;
        }
        #endregion
    }
}
