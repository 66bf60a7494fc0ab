/*
 * Adds paging to FreeSql select builders that join from one up to sixteen entity types, driven by
 * the pager settings inside an IPagerParam request. Every overload has the same body and differs
 * only in how many entity types the select carries. Each one reads input.PagerInfo, and if
 * PageIndex and PageSize are both positive it applies Page to the select and writes the matching
 * row count into the out parameter. Otherwise the select is left unpaged and the count is 0.
 * Callers should add their filters before calling UsePage, because the count is taken during the
 * call.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using FreeSql.Internal;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// Static extension holder, so any ISelect can call UsePage(input, out total) fluently in the
    /// middle of a query chain.
    /// </summary>
    public static class AutoPageExtension
    {
        /// <summary>
        /// Single-entity overload and the template for all the others: the shared rules traced here
        /// apply unchanged to every arity below.
        /// </summary>
        public static FreeSql.ISelect<T1> UsePage<T1>(this FreeSql.ISelect<T1> select, Jalvanor.Erp.Models.Params.Common.IPagerParam input, out long total) where T1 : class
        {
            // An out parameter must be assigned on every path, and 0 is what callers get whenever
            // paging is skipped. A total of 0 can therefore mean either no paging was applied or
            // no rows matched.
            total = 0;
            // The null-conditional lets a null input behave like a request without pager info
            // instead of throwing.
            var pagerInfo = input?.PagerInfo;
            // With no pager info the select is returned untouched and unpaged, so the caller reads
            // the full result set.
            if (pagerInfo == null)
                return select;
            // Both values must be strictly positive. For example, PageIndex 0 with PageSize 20, or
            // PageIndex 2 with PageSize 0, skips paging entirely and leaves total at 0.
            if (pagerInfo.PageIndex > 0 && pagerInfo.PageSize > 0)
            {
                // With PageIndex 3 and PageSize 20, Page(3, 20) is applied and total receives the
                // row count. Because Count returns its value through an out parameter, total is
                // settled before this call returns. Conditions chained onto select later are not
                // reflected in it.
                select.Page(pagerInfo.PageIndex, pagerInfo.PageSize).Count(out total);
            }
            // The same select instance comes back on every path, paged or not, so the caller keeps
            // chaining on it.
            return select;
        }
        /// <summary>
        /// Two-entity join variant; same null check, positivity rule and count behaviour as the
        /// single-entity overload.
        /// </summary>
        public static FreeSql.ISelect<T1,T2> UsePage<T1,T2>(this FreeSql.ISelect<T1,T2> select,Jalvanor.Erp.Models.Params.Common.IPagerParam input, out long total) where T1:class where T2:class
        {
            total = 0;
            var pagerInfo = input?.PagerInfo;
            if (pagerInfo == null)
                return select;
            if (pagerInfo.PageIndex > 0 && pagerInfo.PageSize > 0)
            {
                select.Page(pagerInfo.PageIndex, pagerInfo.PageSize).Count(out total);
            }
            return select;
        }
        /// <summary>
        /// Three-entity variant; total stays 0 unless both PageIndex and PageSize are above zero.
        /// </summary>
        public static FreeSql.ISelect<T1,T2,T3> UsePage<T1,T2,T3>(this FreeSql.ISelect<T1,T2,T3> select,Jalvanor.Erp.Models.Params.Common.IPagerParam input, out long total) where T1:class where T2:class where T3:class
        {
            total = 0;
            var pagerInfo = input?.PagerInfo;
            if (pagerInfo == null)
                return select;
            if (pagerInfo.PageIndex > 0 && pagerInfo.PageSize > 0)
            {
                select.Page(pagerInfo.PageIndex, pagerInfo.PageSize).Count(out total);
            }
            return select;
        }
        /// <summary>
        /// Four-entity variant; a null input or null PagerInfo returns the select unchanged.
        /// </summary>
        public static FreeSql.ISelect<T1,T2,T3,T4> UsePage<T1,T2,T3,T4>(this FreeSql.ISelect<T1,T2,T3,T4> select,Jalvanor.Erp.Models.Params.Common.IPagerParam input, out long total) where T1:class where T2:class where T3:class where T4:class
        {
            total = 0;
            var pagerInfo = input?.PagerInfo;
            if (pagerInfo == null)
                return select;
            if (pagerInfo.PageIndex > 0 && pagerInfo.PageSize > 0)
            {
                select.Page(pagerInfo.PageIndex, pagerInfo.PageSize).Count(out total);
            }
            return select;
        }
        /// <summary>
        /// Five-entity variant; every type parameter is constrained to a reference type, matching
        /// the select it extends.
        /// </summary>
        public static FreeSql.ISelect<T1,T2,T3,T4,T5> UsePage<T1,T2,T3,T4,T5>(this FreeSql.ISelect<T1,T2,T3,T4,T5> select,Jalvanor.Erp.Models.Params.Common.IPagerParam input, out long total) where T1:class where T2:class where T3:class where T4:class where T5:class
        {
            total = 0;
            var pagerInfo = input?.PagerInfo;
            if (pagerInfo == null)
                return select;
            if (pagerInfo.PageIndex > 0 && pagerInfo.PageSize > 0)
            {
                select.Page(pagerInfo.PageIndex, pagerInfo.PageSize).Count(out total);
            }
            return select;
        }
        /// <summary>
        /// Six-entity variant; the count is captured at call time, so joins and filters should
        /// already be on the select.
        /// </summary>
        public static FreeSql.ISelect<T1,T2,T3,T4,T5,T6> UsePage<T1,T2,T3,T4,T5,T6>(this FreeSql.ISelect<T1,T2,T3,T4,T5,T6> select,Jalvanor.Erp.Models.Params.Common.IPagerParam input, out long total) where T1:class where T2:class where T3:class where T4:class where T5:class where T6:class
        {
            total = 0;
            var pagerInfo = input?.PagerInfo;
            if (pagerInfo == null)
                return select;
            if (pagerInfo.PageIndex > 0 && pagerInfo.PageSize > 0)
            {
                select.Page(pagerInfo.PageIndex, pagerInfo.PageSize).Count(out total);
            }
            return select;
        }
        /// <summary>
        /// Seven-entity variant with the identical body; a change to the paging rule must be
        /// repeated in every overload to keep them consistent.
        /// </summary>
        public static FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7> UsePage<T1,T2,T3,T4,T5,T6,T7>(this FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7> select,Jalvanor.Erp.Models.Params.Common.IPagerParam input, out long total) where T1:class where T2:class where T3:class where T4:class where T5:class where T6:class where T7:class
        {
            total = 0;
            var pagerInfo = input?.PagerInfo;
            if (pagerInfo == null)
                return select;
            if (pagerInfo.PageIndex > 0 && pagerInfo.PageSize > 0)
            {
                select.Page(pagerInfo.PageIndex, pagerInfo.PageSize).Count(out total);
            }
            return select;
        }
        /// <summary>
        /// Eight-entity variant; returns the incoming select rather than a new object, paged only
        /// when both pager values are positive.
        /// </summary>
        public static FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7,T8> UsePage<T1,T2,T3,T4,T5,T6,T7,T8>(this FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7,T8> select,Jalvanor.Erp.Models.Params.Common.IPagerParam input, out long total) where T1:class where T2:class where T3:class where T4:class where T5:class where T6:class where T7:class where T8:class
        {
            total = 0;
            var pagerInfo = input?.PagerInfo;
            if (pagerInfo == null)
                return select;
            if (pagerInfo.PageIndex > 0 && pagerInfo.PageSize > 0)
            {
                select.Page(pagerInfo.PageIndex, pagerInfo.PageSize).Count(out total);
            }
            return select;
        }
        /// <summary>
        /// Nine-entity variant; a zero or negative page index leaves the query unpaged with total
        /// 0.
        /// </summary>
        public static FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7,T8,T9> UsePage<T1,T2,T3,T4,T5,T6,T7,T8,T9>(this FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7,T8,T9> select,Jalvanor.Erp.Models.Params.Common.IPagerParam input, out long total) where T1:class where T2:class where T3:class where T4:class where T5:class where T6:class where T7:class where T8:class where T9:class
        {
            total = 0;
            var pagerInfo = input?.PagerInfo;
            if (pagerInfo == null)
                return select;
            if (pagerInfo.PageIndex > 0 && pagerInfo.PageSize > 0)
            {
                select.Page(pagerInfo.PageIndex, pagerInfo.PageSize).Count(out total);
            }
            return select;
        }
        /// <summary>
        /// Ten-entity variant; same flow: read PagerInfo, validate both values, page, count, return
        /// the select.
        /// </summary>
        public static FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10> UsePage<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10>(this FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10> select,Jalvanor.Erp.Models.Params.Common.IPagerParam input, out long total) where T1:class where T2:class where T3:class where T4:class where T5:class where T6:class where T7:class where T8:class where T9:class where T10:class
        {
            total = 0;
            var pagerInfo = input?.PagerInfo;
            if (pagerInfo == null)
                return select;
            if (pagerInfo.PageIndex > 0 && pagerInfo.PageSize > 0)
            {
                select.Page(pagerInfo.PageIndex, pagerInfo.PageSize).Count(out total);
            }
            return select;
        }
        /// <summary>
        /// Eleven-entity variant; a zero or negative page size disables paging just like a zero or
        /// negative index.
        /// </summary>
        public static FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10,T11> UsePage<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10,T11>(this FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10,T11> select,Jalvanor.Erp.Models.Params.Common.IPagerParam input, out long total) where T1:class where T2:class where T3:class where T4:class where T5:class where T6:class where T7:class where T8:class where T9:class where T10:class where T11:class
        {
            total = 0;
            var pagerInfo = input?.PagerInfo;
            if (pagerInfo == null)
                return select;
            if (pagerInfo.PageIndex > 0 && pagerInfo.PageSize > 0)
            {
                select.Page(pagerInfo.PageIndex, pagerInfo.PageSize).Count(out total);
            }
            return select;
        }
        /// <summary>
        /// Twelve-entity variant; total reflects only the conditions present on the select when
        /// this method runs.
        /// </summary>
        public static FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10,T11,T12> UsePage<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10,T11,T12>(this FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10,T11,T12> select,Jalvanor.Erp.Models.Params.Common.IPagerParam input, out long total) where T1:class where T2:class where T3:class where T4:class where T5:class where T6:class where T7:class where T8:class where T9:class where T10:class where T11:class where T12:class
        {
            total = 0;
            var pagerInfo = input?.PagerInfo;
            if (pagerInfo == null)
                return select;
            if (pagerInfo.PageIndex > 0 && pagerInfo.PageSize > 0)
            {
                select.Page(pagerInfo.PageIndex, pagerInfo.PageSize).Count(out total);
            }
            return select;
        }
        /// <summary>
        /// Thirteen-entity variant; null input is tolerated and yields an unpaged select with total
        /// 0.
        /// </summary>
        public static FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10,T11,T12,T13> UsePage<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10,T11,T12,T13>(this FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10,T11,T12,T13> select,Jalvanor.Erp.Models.Params.Common.IPagerParam input, out long total) where T1:class where T2:class where T3:class where T4:class where T5:class where T6:class where T7:class where T8:class where T9:class where T10:class where T11:class where T12:class where T13:class
        {
            total = 0;
            var pagerInfo = input?.PagerInfo;
            if (pagerInfo == null)
                return select;
            if (pagerInfo.PageIndex > 0 && pagerInfo.PageSize > 0)
            {
                select.Page(pagerInfo.PageIndex, pagerInfo.PageSize).Count(out total);
            }
            return select;
        }
        /// <summary>
        /// Fourteen-entity variant; identical paging and counting steps as the smaller arities.
        /// </summary>
        public static FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10,T11,T12,T13,T14> UsePage<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10,T11,T12,T13,T14>(this FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10,T11,T12,T13,T14> select,Jalvanor.Erp.Models.Params.Common.IPagerParam input, out long total) where T1:class where T2:class where T3:class where T4:class where T5:class where T6:class where T7:class where T8:class where T9:class where T10:class where T11:class where T12:class where T13:class where T14:class
        {
            total = 0;
            var pagerInfo = input?.PagerInfo;
            if (pagerInfo == null)
                return select;
            if (pagerInfo.PageIndex > 0 && pagerInfo.PageSize > 0)
            {
                select.Page(pagerInfo.PageIndex, pagerInfo.PageSize).Count(out total);
            }
            return select;
        }
        /// <summary>
        /// Fifteen-entity variant; the out total is always assigned, either 0 or the count from
        /// Count.
        /// </summary>
        public static FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10,T11,T12,T13,T14,T15> UsePage<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10,T11,T12,T13,T14,T15>(this FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10,T11,T12,T13,T14,T15> select,Jalvanor.Erp.Models.Params.Common.IPagerParam input, out long total) where T1:class where T2:class where T3:class where T4:class where T5:class where T6:class where T7:class where T8:class where T9:class where T10:class where T11:class where T12:class where T13:class where T14:class where T15:class
        {
            total = 0;
            var pagerInfo = input?.PagerInfo;
            if (pagerInfo == null)
                return select;
            if (pagerInfo.PageIndex > 0 && pagerInfo.PageSize > 0)
            {
                select.Page(pagerInfo.PageIndex, pagerInfo.PageSize).Count(out total);
            }
            return select;
        }
        /// <summary>
        /// Sixteen-entity variant, the largest arity here; selects joining more entity types have
        /// no UsePage overload in this class.
        /// </summary>
        public static FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10,T11,T12,T13,T14,T15,T16> UsePage<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10,T11,T12,T13,T14,T15,T16>(this FreeSql.ISelect<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10,T11,T12,T13,T14,T15,T16> select,Jalvanor.Erp.Models.Params.Common.IPagerParam input, out long total) where T1:class where T2:class where T3:class where T4:class where T5:class where T6:class where T7:class where T8:class where T9:class where T10:class where T11:class where T12:class where T13:class where T14:class where T15:class where T16:class
        {
            total = 0;
            var pagerInfo = input?.PagerInfo;
            if (pagerInfo == null)
                return select;
            if (pagerInfo.PageIndex > 0 && pagerInfo.PageSize > 0)
            {
                select.Page(pagerInfo.PageIndex, pagerInfo.PageSize).Count(out total);
            }
            return select;
        }
    }
}
