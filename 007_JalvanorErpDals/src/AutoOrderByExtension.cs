/*
 * Adds ORDER BY clauses to FreeSql ISelect queries over one entity or over joins of two to sixteen
 * entities. The UseOrderBy overloads read a sort field name and a direction from
 * IPagerParam.PagerInfo and look up a public property of that name by reflection. They build an it
 * => (object)member lambda, optionally wrapped in a string.Format call that appends a collation
 * clause, and apply it ascending or descending. For joins, FindTupleType chooses which tN member
 * of HzyTuple holds the property. UseOrderByDefault and UseOrderByDescendingDefault add a
 * caller-chosen fallback order unless the provider's _orderby already reports that member's name,
 * so a paged sort must be applied before them to be noticed.
 */
using FreeSql;
using FreeSql.Internal.CommonProvider;
using FreeSql.Internal.Model;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// Holds only static extension methods and keeps no state of its own. The only shared state is
    /// the query builder passed in. The single-table group has four public methods. Each join
    /// group, from two to sixteen tables, repeats those four with HzyTuple&lt;T1..Tn&gt; as the
    /// lambda parameter and adds a private FindTupleType. Behaviour stays the same across join
    /// sizes only while every group is edited the same way.
    /// </summary>
    public static class AutoOrderByExtension
    {
        // -------------------------------------------------------
        // 单表扩展方法
        // -------------------------------------------------------

        /// <summary>
        /// 如果 PagerInfo 中存在该字段排序则按照 Dto 字段排序（不再重复添加），否则使用自定义字段排序
        /// </summary>
        public static ISelect<T> UseOrderByDefault<T, TMember>(this ISelect<T> select, Expression<Func<T, TMember>> column)
            where T : class
        {
            // result is the incoming query itself. Returning it from inside the check adds no
            // ordering, and the fallback OrderBy at the end is applied to the same object.
            ISelect<T> result = select;
            // The try covers only the inspection of FreeSql's provider internals. If the cast, the
            // _orderby read or Contains throws, the exception is dropped and the fallback ordering
            // is still added below.
            try
            {
                // Select0Provider comes from FreeSql.Internal.CommonProvider. When select is some
                // other ISelect<T> implementation, the as cast yields null, the duplicate check is
                // skipped, and the fallback is always added.
                Select0Provider? sp = select as Select0Provider;
                // A null _orderby is treated as no ordering recorded yet, so control goes straight
                // to adding the fallback.
                if (sp is not null && sp._orderby is not null)
                {
                    // Only a plain member-access body such as it => it.CreateTime is inspected.
                    // Other shapes, such as it => it.Price * it.Qty or a body wrapped in a
                    // Convert, skip the check, so their ordering is added even if that column is
                    // already sorted.
                    if (column.Body is MemberExpression memberExpr)
                    {
                        // Member.Name is only the last segment of the access path: CreateTime for
                        // it => it.CreateTime, and Name for a nested it => it.Customer.Name.
                        string fieldName = memberExpr.Member.Name;
                        // Only the name is passed to Contains, never the direction, so an existing
                        // descending order on CreateTime suppresses this ascending default just as
                        // an ascending one would. The check sees only orderings already applied,
                        // so UseOrderBy has to run before this call for the skip to happen.
                        if (sp._orderby.Contains(fieldName))
                            return result;
                    }
                }
            }
            catch { }
            // Reached when no match was reported or the check threw. This OrderBy is outside the
            // try, so an exception raised while FreeSql adds the ordering reaches the caller.
            return result.OrderBy(column);
        }

        /// <summary>
        /// 如果 PagerInfo 中存在该字段排序则按照 Dto 字段排序（不再重复添加），否则使用自定义字段排序
        /// </summary>
        public static ISelect<T> UseOrderByDescendingDefault<T, TMember>(this ISelect<T> select, Expression<Func<T, TMember>> column)
            where T : class
        {
            // Same decision as the ascending default above. Only the final call differs, adding
            // the member in descending order.
            ISelect<T> result = select;
            // As above, a failure while reading the provider state does not stop the default from
            // being added. It only skips the duplicate test.
            try
            {
                // Any builder that is not a Select0Provider gets the descending default
                // unconditionally.
                Select0Provider? sp = select as Select0Provider;
                // A null _orderby means nothing is recorded to compare against, so the descending
                // fallback is applied.
                if (sp is not null && sp._orderby is not null)
                {
                    // Bodies that are not a bare member access, such as method calls or
                    // arithmetic, are never compared and always get the descending order.
                    if (column.Body is MemberExpression memberExpr)
                    {
                        // For it => it.UpdateTime this is UpdateTime. Any owner object in the path
                        // is ignored.
                        string fieldName = memberExpr.Member.Name;
                        // A paged sort on the same name in either direction counts as present, so
                        // the default does not add a second, conflicting key for that column.
                        if (sp._orderby.Contains(fieldName))
                            return result;
                    }
                }
            }
            catch { }
            // Added when no match is reported. Exceptions from OrderByDescending itself are not
            // caught here.
            return result.OrderByDescending(column);
        }

        /// <summary>
        /// 如果 PagerInfo 中配置了排序字段，则按照该字段排序
        /// </summary>
        /// <typeparam name="T">实体类型</typeparam>
        public static ISelect<T> UseOrderBy<T>(this ISelect<T> select, IPagerParam input, Func<IPagerParam, bool> IsChinese)
            where T : class
        {
            // The predicate runs once, before any null check and outside any try. It receives
            // input even when input or PagerInfo is null, and an exception from it, or a null
            // delegate, reaches the caller rather than being swallowed.
            bool isChinese = IsChinese(input);
            // All sorting work happens in the bool overload below. This overload only turns the
            // predicate into a flag.
            return select.UseOrderBy(input, isChinese);
        }

        /// <summary>
        /// 如果 PagerInfo 中配置了排序字段，则按照该字段排序
        /// </summary>
        public static ISelect<T> UseOrderBy<T>(this ISelect<T> select, IPagerParam input, bool IsChinese = false)
            where T : class
        {
            // Everything from here to the OrderBy call sits inside this try. A bad sort name, a
            // reflection error, an expression-building error or a failure in FreeSql's OrderBy is
            // swallowed, and the method falls through to return select unchanged.
            try
            {
                // A null input or a null PagerInfo means no sort was requested. The query is
                // returned without any ordering added.
                if (input?.PagerInfo is null) return select;

                // Null, empty and whitespace-only names such as " " also mean no sort.
                if (string.IsNullOrWhiteSpace(input.PagerInfo?.SortFieldName))
                    return select;

                // The name is used exactly as given, with no trimming. " Name" with a leading
                // space fails the property lookup below and leads to no ordering.
                string sortFieldName = input.PagerInfo.SortFieldName;
                Type entityType = typeof(T);
                // GetProperty searches public properties by exact, case-sensitive name. For an
                // entity with Name, a request for "name" finds nothing and the query is returned
                // as is, and public fields are not matched. If more than one property has the
                // name, for instance one hidden with new in a derived class, GetProperty throws
                // and the catch leaves the query unchanged.
                if (entityType.GetProperty(sortFieldName) is null)
                    return select;

                // SortOrder.None stops here, before any expression is built, so a named field with
                // no direction adds nothing.
                if (input is null || input.PagerInfo.SortOrder == SortOrder.None)
                    return select;

                // The lambda built below has the form it => ..., where it stands for one T row.
                ParameterExpression pe = Expression.Parameter(entityType, "it");
                // GetProperty has already confirmed a public property with exactly this name, so
                // this access binds to it. SortFieldName "CreateTime" gives it.CreateTime.
                MemberExpression me = Expression.PropertyOrField(pe, sortFieldName);
                UnaryExpression ue;
                // The flag only chooses between the two lambda bodies below. The sort direction
                // comes from SortOrder.
                if (IsChinese)
                {
                    // Builds string.Format("{0} collate chinese_prc_cs_as_ks_ws ",
                    // (object)it.Field). The member is boxed to match the (string, object)
                    // overload fetched by GetMethod, and the string result is converted to object
                    // for the lambda's return type. For Name the lambda reads it =>
                    // (object)string.Format("{0} collate ...", (object)it.Name), constant passed
                    // as-is with its trailing space. How that call becomes SQL is left to
                    // FreeSql's expression translation.
                    ue = Expression.Convert(
                            Expression.Call(typeof(string).GetMethod("Format", new[] { typeof(string), typeof(object) }),
                                          Expression.Constant("{0} collate chinese_prc_cs_as_ks_ws "),
                                          Expression.Convert(me, typeof(object))),
                        typeof(object));
                }
                else
                {
                    // Boxing is needed even without the collation. Expression.Lambda<Func<T,
                    // object?>> rejects a body of a value type such as int or DateTime, so
                    // it.Quantity becomes (object)it.Quantity. For a string property it is a plain
                    // reference conversion.
                    ue = Expression.Convert(me, typeof(object));
                }

                // With object as the key type, one lambda shape serves properties of every type,
                // and the direction is chosen afterwards.
                Expression<Func<T, object?>> lambda = Expression.Lambda<Func<T, object?>>(ue, pe);

                // Only Asc and Desc are acted on. None was filtered out above, and any other
                // SortOrder value skips both branches and reaches the final return with nothing
                // added.
                if (input.PagerInfo.SortOrder == SortOrder.Asc)
                    return select.OrderBy(lambda);
                else if (input.PagerInfo.SortOrder == SortOrder.Desc)
                    return select.OrderByDescending(lambda);
            }
            catch { }
            // Reached after a swallowed exception or when SortOrder matched neither branch. The
            // caller gets back the same query object it passed in.
            return select;
        }

        // -------------------------------------------------------
        // 多表扩展方法 —— T1, T2
        // -------------------------------------------------------

        public static ISelect<T1, T2> UseOrderByDefault<T1, T2, TMember>(this ISelect<T1, T2> select, Expression<Func<HzyTuple<T1, T2>, TMember>> column)
            where T1 : class
            where T2 : class
        {
            // Join version of the ascending fallback. column is written against HzyTuple<T1, T2>,
            // e.g. it => it.t1.CreateTime, and it is added only when the duplicate check below
            // reports no match.
            try
            {
                // Unlike the single-table version, select itself is returned, with no separate
                // local. A builder that is not a Select0Provider skips the check.
                Select0Provider? sp = select as Select0Provider;
                // A null _orderby leads straight to adding the fallback.
                if (sp is not null && sp._orderby is not null)
                {
                    // For it => it.t2.Name the body is the outer access to Name, whose own
                    // Expression is it.t2. Only that outer member is examined.
                    if (column.Body is MemberExpression memberExpr)
                    {
                        // The t1 or t2 alias is discarded along with the rest of the path, so the
                        // test cannot tell t1.Name from t2.Name.
                        string fieldName = memberExpr.Member.Name;
                        // A reported match leaves the earlier ordering as the only key for this
                        // name.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Outside the try: errors while FreeSql records this ordering propagate to the caller.
            return select.OrderBy(column);
        }

        /// <summary>
        /// Descending fallback for a two-table join. Apart from the final call it behaves exactly
        /// like the ascending one above, including the name-only test.
        /// </summary>
        public static ISelect<T1, T2> UseOrderByDescendingDefault<T1, T2, TMember>(this ISelect<T1, T2> select, Expression<Func<HzyTuple<T1, T2>, TMember>> column)
            where T1 : class
            where T2 : class
        {
            // Only the inspection of provider state is guarded. A failure there falls through to
            // adding the order.
            try
            {
                Select0Provider? sp = select as Select0Provider;
                // No recorded ordering means the descending default is always added.
                if (sp is not null && sp._orderby is not null)
                {
                    // A body such as it => it.t1.Total + it.t2.Total is a binary node, so it skips
                    // the check and is always appended.
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // Direction does not take part in the match. An ascending paged sort on
                        // the same name still suppresses this descending default.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Added in descending order when no existing entry was found. Exceptions from this
            // call are not caught.
            return select.OrderByDescending(column);
        }

        /// <summary>
        /// Two-table wrapper that turns the collation predicate into a flag and delegates.
        /// </summary>
        public static ISelect<T1, T2> UseOrderBy<T1, T2>(this ISelect<T1, T2> select, IPagerParam input, Func<IPagerParam, bool> IsChinese)
            where T1 : class
            where T2 : class
        {
            // Evaluated eagerly and unguarded. The predicate sees input as given, null included,
            // and whatever it throws escapes this method.
            bool isChinese = IsChinese(input);
            // Resolves to the bool overload below, which does the lookup and the ordering.
            return select.UseOrderBy(input, isChinese);
        }

        /// <summary>
        /// Unlike the single-table version, this overload has no SortOrder.None exit. With None the
        /// lambda is still built, but neither direction branch applies, so the result is again the
        /// unchanged query.
        /// </summary>
        public static ISelect<T1, T2> UseOrderBy<T1, T2>(this ISelect<T1, T2> select, IPagerParam input, bool IsChinese = false)
            where T1 : class
            where T2 : class
        {
            // All resolution and ordering steps are guarded. Any exception ends at the unchanged
            // return at the bottom.
            try
            {
                // No PagerInfo means no sort request.
                if (input?.PagerInfo is null) return select;

                // Whitespace or empty names are treated like a missing name.
                if (string.IsNullOrWhiteSpace(input.PagerInfo?.SortFieldName))
                    return select;

                // Used without trimming or case folding, so it has to match a property name
                // exactly.
                string sortFieldName = input.PagerInfo.SortFieldName;
                // FindTupleType checks T1 first, then T2. The first entity with a public property
                // of that name supplies the tuple member to read.
                var tupleType = FindTupleType<T1, T2>(sortFieldName);
                // null means neither entity declares the property, so the request is ignored and
                // the query returned as is.
                if (tupleType is null) return select;

                // The parameter is the whole joined row HzyTuple<T1, T2>, not a single entity.
                ParameterExpression pe = Expression.Parameter(typeof(HzyTuple<T1, T2>), "it");
                // Two member accesses: first the tuple member whose name FindTupleType returned in
                // Item2, such as "t2", then the sort field on that entity, giving it.t2.Name. If
                // HzyTuple has no member of that name, PropertyOrField throws and the catch
                // returns the query unchanged.
                MemberExpression me = Expression.PropertyOrField(Expression.PropertyOrField(pe, tupleType.Item2), sortFieldName);
                UnaryExpression ue;
                // The collation wrapper goes around the member wherever in the tuple it was found.
                if (IsChinese)
                {
                    // Same string.Format construction as the single-table overload, applied to
                    // it.tN.Field instead of it.Field.
                    ue = Expression.Convert(
                            Expression.Call(typeof(string).GetMethod("Format", new[] { typeof(string), typeof(object) }),
                                          Expression.Constant("{0} collate chinese_prc_cs_as_ks_ws "),
                                          Expression.Convert(me, typeof(object))),
                        typeof(object));
                }
                else
                {
                    // Boxing lets a value-typed column such as an int Quantity on t2 satisfy the
                    // object-returning lambda.
                    ue = Expression.Convert(me, typeof(object));
                }

                // The lambda takes the joined tuple, matching the element type of this two-table
                // select.
                Expression<Func<HzyTuple<T1, T2>, object?>> lambda = Expression.Lambda<Func<HzyTuple<T1, T2>, object?>>(ue, pe);

                // Asc maps to OrderBy and Desc to OrderByDescending. None and any other value add
                // nothing.
                if (input.PagerInfo.SortOrder == SortOrder.Asc)
                    return select.OrderBy(lambda);
                else if (input.PagerInfo.SortOrder == SortOrder.Desc)
                    return select.OrderByDescending(lambda);
            }
            catch { }
            // Also the landing point after any swallowed exception, so a failed sort looks the
            // same to the caller as no sort.
            return select;
        }

        /// <summary>在 T1, T2 中查找排序字段对应的类型和参数名</summary>
        private static Tuple<Type, string>? FindTupleType<T1, T2>(string fieldname)
        {
            // Checked in declaration order, so the order is the priority. If both T1 and T2 have a
            // property named Id, the result is always t1, and this path cannot reach T2's Id.
            if (typeof(T1).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T1), "t1");
            // Reached only when T1 lacks the name. Item2 "t2" must match the member name HzyTuple
            // uses for the second entity, since it is passed straight to PropertyOrField.
            if (typeof(T2).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T2), "t2");
            // Neither type has a public property of that exact name. The caller treats null as a
            // request to ignore.
            return null;
        }

        // -------------------------------------------------------
        // 多表扩展方法 —— T1, T2, T3
        // -------------------------------------------------------

        public static ISelect<T1, T2, T3> UseOrderByDefault<T1, T2, T3, TMember>(this ISelect<T1, T2, T3> select, Expression<Func<HzyTuple<T1, T2, T3>, TMember>> column)
            where T1 : class
            where T2 : class
            where T3 : class
        {
            // Three-table ascending fallback. The column lambda reaches an entity through its
            // tuple member, e.g. it => it.t3.SortNo, and is added only when the duplicate check
            // reports no match.
            try
            {
                // An ISelect<T1, T2, T3> that is not a Select0Provider yields null here, which
                // skips the check.
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // On a match, the ordering already on the builder stays the only key for
                        // this name.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Runs outside the try. A FreeSql error while adding the ordering is not swallowed.
            return select.OrderBy(column);
        }

        /// <summary>
        /// Descending fallback for three tables: the same name-only check against _orderby, then
        /// OrderByDescending when nothing matches.
        /// </summary>
        public static ISelect<T1, T2, T3> UseOrderByDescendingDefault<T1, T2, T3, TMember>(this ISelect<T1, T2, T3> select, Expression<Func<HzyTuple<T1, T2, T3>, TMember>> column)
            where T1 : class
            where T2 : class
            where T3 : class
        {
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // The alias part of the path, t1 to t3, is not part of the test, only the
                        // final member name.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // A descending order is appended for any column whose name was not reported as already
            // ordered.
            return select.OrderByDescending(column);
        }

        /// <summary>
        /// Three-table wrapper: computes the collation flag from input through the predicate, then
        /// hands off to the bool overload.
        /// </summary>
        public static ISelect<T1, T2, T3> UseOrderBy<T1, T2, T3>(this ISelect<T1, T2, T3> select, IPagerParam input, Func<IPagerParam, bool> IsChinese)
            where T1 : class
            where T2 : class
            where T3 : class
        {
            // The predicate is called with input exactly as given, null included, and outside any
            // try.
            bool isChinese = IsChinese(input);
            return select.UseOrderBy(input, isChinese);
        }

        /// <summary>
        /// Resolves SortFieldName to one of t1..t3 and orders by it. A missing input, an unknown
        /// name or an exception leaves the query unchanged.
        /// </summary>
        public static ISelect<T1, T2, T3> UseOrderBy<T1, T2, T3>(this ISelect<T1, T2, T3> select, IPagerParam input, bool IsChinese = false)
            where T1 : class
            where T2 : class
            where T3 : class
        {
            try
            {
                // Without PagerInfo there is nothing to read, so the query is returned untouched.
                if (input?.PagerInfo is null) return select;

                if (string.IsNullOrWhiteSpace(input.PagerInfo?.SortFieldName))
                    return select;

                string sortFieldName = input.PagerInfo.SortFieldName;
                // Searches T1, then T2, then T3. If only T3 declares SortNo, the result is
                // (typeof(T3), "t3").
                var tupleType = FindTupleType<T1, T2, T3>(sortFieldName);
                if (tupleType is null) return select;

                ParameterExpression pe = Expression.Parameter(typeof(HzyTuple<T1, T2, T3>), "it");
                // For that example the body is it.t3.SortNo. The inner access selects the joined
                // entity from the tuple and the outer one reads the field.
                MemberExpression me = Expression.PropertyOrField(Expression.PropertyOrField(pe, tupleType.Item2), sortFieldName);
                UnaryExpression ue;
                // The collation wrapping does not depend on which tN was chosen.
                if (IsChinese)
                {
                    ue = Expression.Convert(
                            Expression.Call(typeof(string).GetMethod("Format", new[] { typeof(string), typeof(object) }),
                                          Expression.Constant("{0} collate chinese_prc_cs_as_ks_ws "),
                                          Expression.Convert(me, typeof(object))),
                        typeof(object));
                }
                else
                {
                    ue = Expression.Convert(me, typeof(object));
                }

                Expression<Func<HzyTuple<T1, T2, T3>, object?>> lambda = Expression.Lambda<Func<HzyTuple<T1, T2, T3>, object?>>(ue, pe);

                // With SortOrder.None there is no early exit in the join overloads. The request
                // reaches this test, matches neither branch and ends at the unchanged return
                // below.
                if (input.PagerInfo.SortOrder == SortOrder.Asc)
                    return select.OrderBy(lambda);
                else if (input.PagerInfo.SortOrder == SortOrder.Desc)
                    return select.OrderByDescending(lambda);
            }
            catch { }
            // Covers unmatched directions and swallowed exceptions alike.
            return select;
        }

        /// <summary>
        /// At most three GetProperty lookups, stopping at the first hit. A name shared by T2 and T3
        /// resolves to t2.
        /// </summary>
        private static Tuple<Type, string>? FindTupleType<T1, T2, T3>(string fieldname)
        {
            if (typeof(T1).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T1), "t1");
            if (typeof(T2).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T2), "t2");
            // Only reached when neither T1 nor T2 has the name.
            if (typeof(T3).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T3), "t3");
            // No joined entity has the property, so the sort request is dropped by the caller.
            return null;
        }

        // -------------------------------------------------------
        // 多表扩展方法 —— T1, T2, T3, T4
        // -------------------------------------------------------

        public static ISelect<T1, T2, T3, T4> UseOrderByDefault<T1, T2, T3, T4, TMember>(this ISelect<T1, T2, T3, T4> select, Expression<Func<HzyTuple<T1, T2, T3, T4>, TMember>> column)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
        {
            // Four-table ascending fallback, guarded by the same duplicate-name check against the
            // provider's _orderby.
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    // A wrapped body such as it => (object)it.t4.Qty is a Convert node, not a
                    // MemberExpression, so the check is skipped and the order is always appended.
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Appended when no match is reported. Errors here reach the caller.
            return select.OrderBy(column);
        }

        /// <summary>
        /// Four-table descending fallback. Only its last call differs from the ascending one above.
        /// </summary>
        public static ISelect<T1, T2, T3, T4> UseOrderByDescendingDefault<T1, T2, T3, T4, TMember>(this ISelect<T1, T2, T3, T4> select, Expression<Func<HzyTuple<T1, T2, T3, T4>, TMember>> column)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
        {
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // The tuple alias plays no part in the test, only the member name handed
                        // to Contains.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Descending fallback applied outside the guarded block.
            return select.OrderByDescending(column);
        }

        /// <summary>
        /// Four-table flag wrapper. A null IsChinese delegate throws here, since the call is not
        /// guarded.
        /// </summary>
        public static ISelect<T1, T2, T3, T4> UseOrderBy<T1, T2, T3, T4>(this ISelect<T1, T2, T3, T4> select, IPagerParam input, Func<IPagerParam, bool> IsChinese)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
        {
            bool isChinese = IsChinese(input);
            // The computed flag is passed on. The bool overload does not call the predicate again.
            return select.UseOrderBy(input, isChinese);
        }

        /// <summary>
        /// Paged sort across four joined entities, with the same guards and fallthrough as the
        /// smaller joins.
        /// </summary>
        public static ISelect<T1, T2, T3, T4> UseOrderBy<T1, T2, T3, T4>(this ISelect<T1, T2, T3, T4> select, IPagerParam input, bool IsChinese = false)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
        {
            try
            {
                // A missing request adds no ordering at all. Use the default methods for a
                // fallback.
                if (input?.PagerInfo is null) return select;

                // Blank names are not looked up.
                if (string.IsNullOrWhiteSpace(input.PagerInfo?.SortFieldName))
                    return select;

                string sortFieldName = input.PagerInfo.SortFieldName;
                // The lookup tries T1 to T4 in order. With the field only on T4, Item2 is "t4".
                var tupleType = FindTupleType<T1, T2, T3, T4>(sortFieldName);
                if (tupleType is null) return select;

                ParameterExpression pe = Expression.Parameter(typeof(HzyTuple<T1, T2, T3, T4>), "it");
                // PropertyOrField is applied first to the tuple parameter with the alias, then to
                // the entity with the field name. FindTupleType's GetProperty already confirmed
                // the second step, while the first relies on HzyTuple having a member named t4.
                MemberExpression me = Expression.PropertyOrField(Expression.PropertyOrField(pe, tupleType.Item2), sortFieldName);
                UnaryExpression ue;
                if (IsChinese)
                {
                    ue = Expression.Convert(
                            Expression.Call(typeof(string).GetMethod("Format", new[] { typeof(string), typeof(object) }),
                                          Expression.Constant("{0} collate chinese_prc_cs_as_ks_ws "),
                                          Expression.Convert(me, typeof(object))),
                        typeof(object));
                }
                else
                {
                    // Without the collation the body is just the boxed member, e.g.
                    // (object)it.t4.Qty.
                    ue = Expression.Convert(me, typeof(object));
                }

                Expression<Func<HzyTuple<T1, T2, T3, T4>, object?>> lambda = Expression.Lambda<Func<HzyTuple<T1, T2, T3, T4>, object?>>(ue, pe);

                // The direction is read here, after the lambda is built, so None still costs one
                // expression build.
                if (input.PagerInfo.SortOrder == SortOrder.Asc)
                    return select.OrderBy(lambda);
                else if (input.PagerInfo.SortOrder == SortOrder.Desc)
                    return select.OrderByDescending(lambda);
            }
            catch { }
            // Unchanged query for None, unknown directions and caught exceptions.
            return select;
        }

        /// <summary>
        /// Returns the matching Type together with the alias string of the first table among T1 to
        /// T4 that declares the property.
        /// </summary>
        private static Tuple<Type, string>? FindTupleType<T1, T2, T3, T4>(string fieldname)
        {
            if (typeof(T1).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T1), "t1");
            if (typeof(T2).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T2), "t2");
            if (typeof(T3).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T3), "t3");
            // T4 is consulted last, so it only wins for names none of T1 to T3 declare.
            if (typeof(T4).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T4), "t4");
            // No match among four tables yields null.
            return null;
        }

        // -------------------------------------------------------
        // 多表扩展方法 —— T1, T2, T3, T4, T5
        // -------------------------------------------------------

        public static ISelect<T1, T2, T3, T4, T5> UseOrderByDefault<T1, T2, T3, T4, T5, TMember>(this ISelect<T1, T2, T3, T4, T5> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5>, TMember>> column)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
        {
            // Five-table ascending fallback. The default is skipped only when a Select0Provider
            // reports the member's name in _orderby.
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    // For it => it.t5.Code the body qualifies and Code is the name tested.
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Fallback order added. Exceptions here are not swallowed.
            return select.OrderBy(column);
        }

        /// <summary>
        /// Five-table descending fallback, with the same name-only check.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5> UseOrderByDescendingDefault<T1, T2, T3, T4, T5, TMember>(this ISelect<T1, T2, T3, T4, T5> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5>, TMember>> column)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
        {
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // A paged sort on Code in either direction blocks this descending default
                        // on Code.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Runs outside the try, like every default method's final call.
            return select.OrderByDescending(column);
        }

        /// <summary>
        /// Five-table flag wrapper around the bool overload.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5> UseOrderBy<T1, T2, T3, T4, T5>(this ISelect<T1, T2, T3, T4, T5> select, IPagerParam input, Func<IPagerParam, bool> IsChinese)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
        {
            // One evaluation per call. The flag is fixed before any PagerInfo checks run.
            bool isChinese = IsChinese(input);
            return select.UseOrderBy(input, isChinese);
        }

        /// <summary>
        /// Paged sort for five joined entities.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5> UseOrderBy<T1, T2, T3, T4, T5>(this ISelect<T1, T2, T3, T4, T5> select, IPagerParam input, bool IsChinese = false)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
        {
            try
            {
                // A null input or PagerInfo returns the query unchanged.
                if (input?.PagerInfo is null) return select;

                if (string.IsNullOrWhiteSpace(input.PagerInfo?.SortFieldName))
                    return select;

                string sortFieldName = input.PagerInfo.SortFieldName;
                // Up to five GetProperty lookups. If Code exists only on T5, the alias is "t5".
                var tupleType = FindTupleType<T1, T2, T3, T4, T5>(sortFieldName);
                if (tupleType is null) return select;

                ParameterExpression pe = Expression.Parameter(typeof(HzyTuple<T1, T2, T3, T4, T5>), "it");
                // Builds it.t5.Code for that example. Reflection errors at this step end in the
                // catch.
                MemberExpression me = Expression.PropertyOrField(Expression.PropertyOrField(pe, tupleType.Item2), sortFieldName);
                UnaryExpression ue;
                // When set, the member is formatted together with the collation clause before
                // being used as the sort key.
                if (IsChinese)
                {
                    ue = Expression.Convert(
                            Expression.Call(typeof(string).GetMethod("Format", new[] { typeof(string), typeof(object) }),
                                          Expression.Constant("{0} collate chinese_prc_cs_as_ks_ws "),
                                          Expression.Convert(me, typeof(object))),
                        typeof(object));
                }
                else
                {
                    ue = Expression.Convert(me, typeof(object));
                }

                Expression<Func<HzyTuple<T1, T2, T3, T4, T5>, object?>> lambda = Expression.Lambda<Func<HzyTuple<T1, T2, T3, T4, T5>, object?>>(ue, pe);

                // Asc or Desc applies the lambda, anything else adds nothing.
                if (input.PagerInfo.SortOrder == SortOrder.Asc)
                    return select.OrderBy(lambda);
                else if (input.PagerInfo.SortOrder == SortOrder.Desc)
                    return select.OrderByDescending(lambda);
            }
            catch { }
            // Same shared exit as the other overloads.
            return select;
        }

        /// <summary>
        /// Priority runs from T1 to T5, and the first declaring entity decides the alias.
        /// </summary>
        private static Tuple<Type, string>? FindTupleType<T1, T2, T3, T4, T5>(string fieldname)
        {
            if (typeof(T1).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T1), "t1");
            if (typeof(T2).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T2), "t2");
            if (typeof(T3).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T3), "t3");
            if (typeof(T4).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T4), "t4");
            // Reached only after T1 to T4 all lack the name.
            if (typeof(T5).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T5), "t5");
            // null when none of the five types declares the property.
            return null;
        }

        // -------------------------------------------------------
        // 多表扩展方法 —— T1, T2, T3, T4, T5, T6
        // -------------------------------------------------------

        public static ISelect<T1, T2, T3, T4, T5, T6> UseOrderByDefault<T1, T2, T3, T4, T5, T6, TMember>(this ISelect<T1, T2, T3, T4, T5, T6> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6>, TMember>> column)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
            where T6 : class
        {
            // Six-table ascending fallback using the shared duplicate check.
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    // Only a direct member access is tested. Other bodies skip straight to the
                    // OrderBy below.
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Added when no match is reported. The caller sees any FreeSql error from this call.
            return select.OrderBy(column);
        }

        /// <summary>
        /// Six-table descending fallback, mirroring the ascending method above.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6> UseOrderByDescendingDefault<T1, T2, T3, T4, T5, T6, TMember>(this ISelect<T1, T2, T3, T4, T5, T6> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6>, TMember>> column)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
            where T6 : class
        {
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // A match returns select with no new key, so the earlier ordering alone
                        // decides the order for that name.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Unguarded descending call reached on no match.
            return select.OrderByDescending(column);
        }

        /// <summary>
        /// Six-table wrapper that evaluates the collation predicate and delegates.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6> UseOrderBy<T1, T2, T3, T4, T5, T6>(this ISelect<T1, T2, T3, T4, T5, T6> select, IPagerParam input, Func<IPagerParam, bool> IsChinese)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
            where T6 : class
        {
            bool isChinese = IsChinese(input);
            return select.UseOrderBy(input, isChinese);
        }

        /// <summary>
        /// Paged sort for six joined entities. Steps match the smaller joins: check input, resolve
        /// the table, build the lambda, apply the direction.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6> UseOrderBy<T1, T2, T3, T4, T5, T6>(this ISelect<T1, T2, T3, T4, T5, T6> select, IPagerParam input, bool IsChinese = false)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
            where T6 : class
        {
            try
            {
                if (input?.PagerInfo is null) return select;

                // Blank names short-circuit before any reflection.
                if (string.IsNullOrWhiteSpace(input.PagerInfo?.SortFieldName))
                    return select;

                string sortFieldName = input.PagerInfo.SortFieldName;
                // Searches T1 to T6. A field declared on both T3 and T6 resolves to t3.
                var tupleType = FindTupleType<T1, T2, T3, T4, T5, T6>(sortFieldName);
                if (tupleType is null) return select;

                ParameterExpression pe = Expression.Parameter(typeof(HzyTuple<T1, T2, T3, T4, T5, T6>), "it");
                // With that result the body is it.t3.Field. The sixth entity's column of the same
                // name is not reachable here.
                MemberExpression me = Expression.PropertyOrField(Expression.PropertyOrField(pe, tupleType.Item2), sortFieldName);
                UnaryExpression ue;
                // Collation applies to whichever member was resolved.
                if (IsChinese)
                {
                    ue = Expression.Convert(
                            Expression.Call(typeof(string).GetMethod("Format", new[] { typeof(string), typeof(object) }),
                                          Expression.Constant("{0} collate chinese_prc_cs_as_ks_ws "),
                                          Expression.Convert(me, typeof(object))),
                        typeof(object));
                }
                else
                {
                    ue = Expression.Convert(me, typeof(object));
                }

                Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6>, object?>> lambda = Expression.Lambda<Func<HzyTuple<T1, T2, T3, T4, T5, T6>, object?>>(ue, pe);

                // Direction is applied last. A None request builds the lambda and then discards
                // it.
                if (input.PagerInfo.SortOrder == SortOrder.Asc)
                    return select.OrderBy(lambda);
                else if (input.PagerInfo.SortOrder == SortOrder.Desc)
                    return select.OrderByDescending(lambda);
            }
            catch { }
            // Returned untouched after an exception or an unmatched direction.
            return select;
        }

        /// <summary>
        /// Six ordered lookups at most, stopping at the first hit.
        /// </summary>
        private static Tuple<Type, string>? FindTupleType<T1, T2, T3, T4, T5, T6>(string fieldname)
        {
            if (typeof(T1).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T1), "t1");
            if (typeof(T2).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T2), "t2");
            if (typeof(T3).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T3), "t3");
            if (typeof(T4).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T4), "t4");
            if (typeof(T5).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T5), "t5");
            // T6 is tried only after T1 to T5 fail.
            if (typeof(T6).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T6), "t6");
            // None of the six types matched.
            return null;
        }

        // -------------------------------------------------------
        // 多表扩展方法 —— T1, T2, T3, T4, T5, T6, T7
        // -------------------------------------------------------

        public static ISelect<T1, T2, T3, T4, T5, T6, T7> UseOrderByDefault<T1, T2, T3, T4, T5, T6, T7, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7>, TMember>> column)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
            where T6 : class
            where T7 : class
        {
            // Seven-table ascending fallback. The builder's recorded ordering decides whether it
            // is needed.
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // Contains receives only the final member name, e.g. Status for it =>
                        // it.t7.Status.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Appended on no match, outside the try.
            return select.OrderBy(column);
        }

        /// <summary>
        /// Seven-table descending fallback.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7> UseOrderByDescendingDefault<T1, T2, T3, T4, T5, T6, T7, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7>, TMember>> column)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
            where T6 : class
            where T7 : class
        {
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // Any reported match, whatever direction was recorded, suppresses this
                        // default.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Descending key appended. Errors are not caught.
            return select.OrderByDescending(column);
        }

        /// <summary>
        /// Seven-table wrapper. The predicate decides the collation flag for the delegated call.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7> UseOrderBy<T1, T2, T3, T4, T5, T6, T7>(this ISelect<T1, T2, T3, T4, T5, T6, T7> select, IPagerParam input, Func<IPagerParam, bool> IsChinese)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
            where T6 : class
            where T7 : class
        {
            bool isChinese = IsChinese(input);
            return select.UseOrderBy(input, isChinese);
        }

        /// <summary>
        /// Paged sort across seven joined entities.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7> UseOrderBy<T1, T2, T3, T4, T5, T6, T7>(this ISelect<T1, T2, T3, T4, T5, T6, T7> select, IPagerParam input, bool IsChinese = false)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
            where T6 : class
            where T7 : class
        {
            try
            {
                // No PagerInfo means nothing is read.
                if (input?.PagerInfo is null) return select;

                if (string.IsNullOrWhiteSpace(input.PagerInfo?.SortFieldName))
                    return select;

                string sortFieldName = input.PagerInfo.SortFieldName;
                // T1 to T7 are checked in order. With Status only on T7 the alias is "t7".
                var tupleType = FindTupleType<T1, T2, T3, T4, T5, T6, T7>(sortFieldName);
                if (tupleType is null) return select;

                ParameterExpression pe = Expression.Parameter(typeof(HzyTuple<T1, T2, T3, T4, T5, T6, T7>), "it");
                // Gives it.t7.Status for that example.
                MemberExpression me = Expression.PropertyOrField(Expression.PropertyOrField(pe, tupleType.Item2), sortFieldName);
                UnaryExpression ue;
                // Collation flag from the caller or the predicate wrapper.
                if (IsChinese)
                {
                    ue = Expression.Convert(
                            Expression.Call(typeof(string).GetMethod("Format", new[] { typeof(string), typeof(object) }),
                                          Expression.Constant("{0} collate chinese_prc_cs_as_ks_ws "),
                                          Expression.Convert(me, typeof(object))),
                        typeof(object));
                }
                else
                {
                    ue = Expression.Convert(me, typeof(object));
                }

                Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7>, object?>> lambda = Expression.Lambda<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7>, object?>>(ue, pe);

                // Asc or Desc selects the call, other values add nothing.
                if (input.PagerInfo.SortOrder == SortOrder.Asc)
                    return select.OrderBy(lambda);
                else if (input.PagerInfo.SortOrder == SortOrder.Desc)
                    return select.OrderByDescending(lambda);
            }
            catch { }
            // Shared no-op exit.
            return select;
        }

        /// <summary>
        /// Seven ordered lookups at most. The earliest declaring table wins.
        /// </summary>
        private static Tuple<Type, string>? FindTupleType<T1, T2, T3, T4, T5, T6, T7>(string fieldname)
        {
            if (typeof(T1).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T1), "t1");
            if (typeof(T2).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T2), "t2");
            if (typeof(T3).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T3), "t3");
            if (typeof(T4).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T4), "t4");
            if (typeof(T5).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T5), "t5");
            if (typeof(T6).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T6), "t6");
            // Last candidate among seven.
            if (typeof(T7).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T7), "t7");
            // null once all seven types lack the name.
            return null;
        }

        // -------------------------------------------------------
        // 多表扩展方法 —— T1, T2, T3, T4, T5, T6, T7, T8
        // -------------------------------------------------------

        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8> UseOrderByDefault<T1, T2, T3, T4, T5, T6, T7, T8, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8>, TMember>> column)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
            where T6 : class
            where T7 : class
            where T8 : class
        {
            // Eight-table ascending fallback guarded by the name check.
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    // Non-member bodies are not compared, so their ordering is always added.
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Appended when the check did not return early.
            return select.OrderBy(column);
        }

        /// <summary>
        /// Eight-table descending fallback. Its behaviour matches the ascending method except for
        /// the direction.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8> UseOrderByDescendingDefault<T1, T2, T3, T4, T5, T6, T7, T8, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8>, TMember>> column)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
            where T6 : class
            where T7 : class
            where T8 : class
        {
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // Alias-independent name match against the recorded ordering.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Descending order appended outside the guard.
            return select.OrderByDescending(column);
        }

        /// <summary>
        /// Eight-table wrapper around the bool overload.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8> UseOrderBy<T1, T2, T3, T4, T5, T6, T7, T8>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8> select, IPagerParam input, Func<IPagerParam, bool> IsChinese)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
            where T6 : class
            where T7 : class
            where T8 : class
        {
            bool isChinese = IsChinese(input);
            return select.UseOrderBy(input, isChinese);
        }

        /// <summary>
        /// Paged sort for eight joined entities.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8> UseOrderBy<T1, T2, T3, T4, T5, T6, T7, T8>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8> select, IPagerParam input, bool IsChinese = false)
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
            where T6 : class
            where T7 : class
            where T8 : class
        {
            try
            {
                if (input?.PagerInfo is null) return select;

                // A whitespace-only name is treated as absent.
                if (string.IsNullOrWhiteSpace(input.PagerInfo?.SortFieldName))
                    return select;

                string sortFieldName = input.PagerInfo.SortFieldName;
                // Up to eight reflection lookups run, stopping at the first table that declares
                // the name.
                var tupleType = FindTupleType<T1, T2, T3, T4, T5, T6, T7, T8>(sortFieldName);
                if (tupleType is null) return select;

                ParameterExpression pe = Expression.Parameter(typeof(HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8>), "it");
                // Binds it.tN.Field with the alias returned in Item2. A name HzyTuple lacks throws
                // into the catch.
                MemberExpression me = Expression.PropertyOrField(Expression.PropertyOrField(pe, tupleType.Item2), sortFieldName);
                UnaryExpression ue;
                // The wrapper only changes the lambda body, not the chosen table or the direction.
                if (IsChinese)
                {
                    ue = Expression.Convert(
                            Expression.Call(typeof(string).GetMethod("Format", new[] { typeof(string), typeof(object) }),
                                          Expression.Constant("{0} collate chinese_prc_cs_as_ks_ws "),
                                          Expression.Convert(me, typeof(object))),
                        typeof(object));
                }
                else
                {
                    ue = Expression.Convert(me, typeof(object));
                }

                Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8>, object?>> lambda = Expression.Lambda<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8>, object?>>(ue, pe);

                // Direction is applied here. None falls through.
                if (input.PagerInfo.SortOrder == SortOrder.Asc)
                    return select.OrderBy(lambda);
                else if (input.PagerInfo.SortOrder == SortOrder.Desc)
                    return select.OrderByDescending(lambda);
            }
            catch { }
            // Unchanged query after any failure or unmatched direction.
            return select;
        }

        /// <summary>
        /// Ordered search over eight entity types.
        /// </summary>
        private static Tuple<Type, string>? FindTupleType<T1, T2, T3, T4, T5, T6, T7, T8>(string fieldname)
        {
            if (typeof(T1).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T1), "t1");
            if (typeof(T2).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T2), "t2");
            if (typeof(T3).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T3), "t3");
            if (typeof(T4).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T4), "t4");
            if (typeof(T5).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T5), "t5");
            if (typeof(T6).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T6), "t6");
            if (typeof(T7).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T7), "t7");
            // Checked only after T1 to T7.
            if (typeof(T8).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T8), "t8");
            // No entity among eight declares the property.
            return null;
        }

        // -------------------------------------------------------
        // 多表扩展方法 —— T1, T2, T3, T4, T5, T6, T7, T8, T9
        // -------------------------------------------------------

        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9> UseOrderByDefault<T1, T2, T3, T4, T5, T6, T7, T8, T9, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9>, TMember>> column)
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
            // Nine-table ascending fallback with the same duplicate check.
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // A match leaves the query exactly as it arrived.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Appended on no match. Not guarded.
            return select.OrderBy(column);
        }

        /// <summary>
        /// Nine-table descending fallback.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9> UseOrderByDescendingDefault<T1, T2, T3, T4, T5, T6, T7, T8, T9, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9>, TMember>> column)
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
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // Only the member name is compared. Alias and direction are ignored.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Descending key appended, with errors propagating.
            return select.OrderByDescending(column);
        }

        /// <summary>
        /// Nine-table wrapper that fixes the collation flag once.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9> UseOrderBy<T1, T2, T3, T4, T5, T6, T7, T8, T9>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9> select, IPagerParam input, Func<IPagerParam, bool> IsChinese)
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
            bool isChinese = IsChinese(input);
            return select.UseOrderBy(input, isChinese);
        }

        /// <summary>
        /// Paged sort for nine joined entities.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9> UseOrderBy<T1, T2, T3, T4, T5, T6, T7, T8, T9>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9> select, IPagerParam input, bool IsChinese = false)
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
            try
            {
                if (input?.PagerInfo is null) return select;

                // Blank names return the query unchanged.
                if (string.IsNullOrWhiteSpace(input.PagerInfo?.SortFieldName))
                    return select;

                string sortFieldName = input.PagerInfo.SortFieldName;
                // Searches T1 to T9. A field present only on T9 gives alias "t9".
                var tupleType = FindTupleType<T1, T2, T3, T4, T5, T6, T7, T8, T9>(sortFieldName);
                if (tupleType is null) return select;

                ParameterExpression pe = Expression.Parameter(typeof(HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9>), "it");
                // Builds it.t9.Field in that case.
                MemberExpression me = Expression.PropertyOrField(Expression.PropertyOrField(pe, tupleType.Item2), sortFieldName);
                UnaryExpression ue;
                // Collation wrapping is optional and independent of the table found.
                if (IsChinese)
                {
                    ue = Expression.Convert(
                            Expression.Call(typeof(string).GetMethod("Format", new[] { typeof(string), typeof(object) }),
                                          Expression.Constant("{0} collate chinese_prc_cs_as_ks_ws "),
                                          Expression.Convert(me, typeof(object))),
                        typeof(object));
                }
                else
                {
                    ue = Expression.Convert(me, typeof(object));
                }

                Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9>, object?>> lambda = Expression.Lambda<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9>, object?>>(ue, pe);

                // Only Asc and Desc lead to an ordering.
                if (input.PagerInfo.SortOrder == SortOrder.Asc)
                    return select.OrderBy(lambda);
                else if (input.PagerInfo.SortOrder == SortOrder.Desc)
                    return select.OrderByDescending(lambda);
            }
            catch { }
            // Shared exit with nothing added.
            return select;
        }

        /// <summary>
        /// Nine ordered checks at most.
        /// </summary>
        private static Tuple<Type, string>? FindTupleType<T1, T2, T3, T4, T5, T6, T7, T8, T9>(string fieldname)
        {
            if (typeof(T1).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T1), "t1");
            if (typeof(T2).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T2), "t2");
            if (typeof(T3).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T3), "t3");
            if (typeof(T4).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T4), "t4");
            if (typeof(T5).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T5), "t5");
            if (typeof(T6).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T6), "t6");
            if (typeof(T7).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T7), "t7");
            if (typeof(T8).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T8), "t8");
            // T9 is the final candidate.
            if (typeof(T9).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T9), "t9");
            // null after nine misses.
            return null;
        }

        // -------------------------------------------------------
        // 多表扩展方法 —— T1, T2, T3, T4, T5, T6, T7, T8, T9, T10
        // -------------------------------------------------------

        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> UseOrderByDefault<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>, TMember>> column)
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
        {
            // Ten-table ascending fallback, skipped when the member name is already reported in
            // _orderby.
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // Because only the name is tested, a recorded order on t2.Id also blocks a
                        // default on t10.Id.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Appended when not skipped. Errors propagate.
            return select.OrderBy(column);
        }

        /// <summary>
        /// Ten-table descending fallback.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> UseOrderByDescendingDefault<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>, TMember>> column)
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
        {
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // A match keeps the existing ordering as the only one for that name.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Unguarded descending call.
            return select.OrderByDescending(column);
        }

        /// <summary>
        /// Ten-table flag wrapper.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> UseOrderBy<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> select, IPagerParam input, Func<IPagerParam, bool> IsChinese)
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
        {
            bool isChinese = IsChinese(input);
            return select.UseOrderBy(input, isChinese);
        }

        /// <summary>
        /// Paged sort for ten joined entities.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> UseOrderBy<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> select, IPagerParam input, bool IsChinese = false)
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
        {
            try
            {
                if (input?.PagerInfo is null) return select;

                // Empty or blank names are not looked up.
                if (string.IsNullOrWhiteSpace(input.PagerInfo?.SortFieldName))
                    return select;

                string sortFieldName = input.PagerInfo.SortFieldName;
                // Tries T1 through T10 in order. The alias can be up to "t10".
                var tupleType = FindTupleType<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(sortFieldName);
                if (tupleType is null) return select;

                ParameterExpression pe = Expression.Parameter(typeof(HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>), "it");
                // Two-step member access through the tuple alias, then the field.
                MemberExpression me = Expression.PropertyOrField(Expression.PropertyOrField(pe, tupleType.Item2), sortFieldName);
                UnaryExpression ue;
                // When set, the member is wrapped in the collation format before ordering.
                if (IsChinese)
                {
                    ue = Expression.Convert(
                            Expression.Call(typeof(string).GetMethod("Format", new[] { typeof(string), typeof(object) }),
                                          Expression.Constant("{0} collate chinese_prc_cs_as_ks_ws "),
                                          Expression.Convert(me, typeof(object))),
                        typeof(object));
                }
                else
                {
                    ue = Expression.Convert(me, typeof(object));
                }

                Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>, object?>> lambda = Expression.Lambda<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>, object?>>(ue, pe);

                // The direction picks the call, and None adds nothing.
                if (input.PagerInfo.SortOrder == SortOrder.Asc)
                    return select.OrderBy(lambda);
                else if (input.PagerInfo.SortOrder == SortOrder.Desc)
                    return select.OrderByDescending(lambda);
            }
            catch { }
            // Returned unchanged on any swallowed error.
            return select;
        }

        /// <summary>
        /// Ordered search over ten types. The returned alias for the tenth is "t10", two digits.
        /// </summary>
        private static Tuple<Type, string>? FindTupleType<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(string fieldname)
        {
            if (typeof(T1).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T1), "t1");
            if (typeof(T2).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T2), "t2");
            if (typeof(T3).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T3), "t3");
            if (typeof(T4).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T4), "t4");
            if (typeof(T5).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T5), "t5");
            if (typeof(T6).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T6), "t6");
            if (typeof(T7).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T7), "t7");
            if (typeof(T8).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T8), "t8");
            if (typeof(T9).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T9), "t9");
            // Tried only after the first nine fail.
            if (typeof(T10).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T10), "t10");
            // No match among ten.
            return null;
        }

        // -------------------------------------------------------
        // 多表扩展方法 —— T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11
        // -------------------------------------------------------

        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> UseOrderByDefault<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>, TMember>> column)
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
        {
            // Eleven-table ascending fallback.
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // The test uses the bare member name from the lambda body.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Appended on no match, outside the try.
            return select.OrderBy(column);
        }

        /// <summary>
        /// Eleven-table descending fallback.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> UseOrderByDescendingDefault<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>, TMember>> column)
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
        {
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // Direction is not compared, so any recorded order for this name blocks
                        // the default.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Descending fallback appended, with errors reaching the caller.
            return select.OrderByDescending(column);
        }

        /// <summary>
        /// Eleven-table wrapper around the bool overload.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> UseOrderBy<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> select, IPagerParam input, Func<IPagerParam, bool> IsChinese)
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
        {
            bool isChinese = IsChinese(input);
            return select.UseOrderBy(input, isChinese);
        }

        /// <summary>
        /// Paged sort for eleven joined entities.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> UseOrderBy<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> select, IPagerParam input, bool IsChinese = false)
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
        {
            try
            {
                if (input?.PagerInfo is null) return select;

                // Blank names stop here.
                if (string.IsNullOrWhiteSpace(input.PagerInfo?.SortFieldName))
                    return select;

                string sortFieldName = input.PagerInfo.SortFieldName;
                // Up to eleven lookups run. With the field only on T11, the alias is "t11".
                var tupleType = FindTupleType<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(sortFieldName);
                if (tupleType is null) return select;

                ParameterExpression pe = Expression.Parameter(typeof(HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>), "it");
                // Gives it.t11.Field for that case.
                MemberExpression me = Expression.PropertyOrField(Expression.PropertyOrField(pe, tupleType.Item2), sortFieldName);
                UnaryExpression ue;
                // The collation wrapper is chosen by the flag alone.
                if (IsChinese)
                {
                    ue = Expression.Convert(
                            Expression.Call(typeof(string).GetMethod("Format", new[] { typeof(string), typeof(object) }),
                                          Expression.Constant("{0} collate chinese_prc_cs_as_ks_ws "),
                                          Expression.Convert(me, typeof(object))),
                        typeof(object));
                }
                else
                {
                    ue = Expression.Convert(me, typeof(object));
                }

                Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>, object?>> lambda = Expression.Lambda<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>, object?>>(ue, pe);

                // Asc or Desc orders the query, other values leave it as is.
                if (input.PagerInfo.SortOrder == SortOrder.Asc)
                    return select.OrderBy(lambda);
                else if (input.PagerInfo.SortOrder == SortOrder.Desc)
                    return select.OrderByDescending(lambda);
            }
            catch { }
            // Unchanged query after failure or an unmatched direction.
            return select;
        }

        /// <summary>
        /// Ordered search over eleven entity types.
        /// </summary>
        private static Tuple<Type, string>? FindTupleType<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(string fieldname)
        {
            if (typeof(T1).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T1), "t1");
            if (typeof(T2).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T2), "t2");
            if (typeof(T3).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T3), "t3");
            if (typeof(T4).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T4), "t4");
            if (typeof(T5).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T5), "t5");
            if (typeof(T6).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T6), "t6");
            if (typeof(T7).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T7), "t7");
            if (typeof(T8).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T8), "t8");
            if (typeof(T9).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T9), "t9");
            if (typeof(T10).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T10), "t10");
            // Last of eleven candidates.
            if (typeof(T11).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T11), "t11");
            // null when none of the eleven declares the name.
            return null;
        }

        // -------------------------------------------------------
        // 多表扩展方法 —— T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12
        // -------------------------------------------------------

        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> UseOrderByDefault<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>, TMember>> column)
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
            // Twelve-table ascending fallback.
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // Name-only match against the provider's recorded ordering.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Appended when no match is found.
            return select.OrderBy(column);
        }

        /// <summary>
        /// Twelve-table descending fallback.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> UseOrderByDescendingDefault<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>, TMember>> column)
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
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // A match suppresses the descending default.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Not guarded by the try above.
            return select.OrderByDescending(column);
        }

        /// <summary>
        /// Twelve-table wrapper evaluating the collation predicate once.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> UseOrderBy<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> select, IPagerParam input, Func<IPagerParam, bool> IsChinese)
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
            bool isChinese = IsChinese(input);
            return select.UseOrderBy(input, isChinese);
        }

        /// <summary>
        /// Paged sort for twelve joined entities.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> UseOrderBy<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> select, IPagerParam input, bool IsChinese = false)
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
            try
            {
                if (input?.PagerInfo is null) return select;

                // Blank names return early.
                if (string.IsNullOrWhiteSpace(input.PagerInfo?.SortFieldName))
                    return select;

                string sortFieldName = input.PagerInfo.SortFieldName;
                // T1 to T12 are checked in that order.
                var tupleType = FindTupleType<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(sortFieldName);
                if (tupleType is null) return select;

                ParameterExpression pe = Expression.Parameter(typeof(HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>), "it");
                // Member path through the chosen alias, e.g. it.t12.Field.
                MemberExpression me = Expression.PropertyOrField(Expression.PropertyOrField(pe, tupleType.Item2), sortFieldName);
                UnaryExpression ue;
                // Optional collation wrapper around the resolved member.
                if (IsChinese)
                {
                    ue = Expression.Convert(
                            Expression.Call(typeof(string).GetMethod("Format", new[] { typeof(string), typeof(object) }),
                                          Expression.Constant("{0} collate chinese_prc_cs_as_ks_ws "),
                                          Expression.Convert(me, typeof(object))),
                        typeof(object));
                }
                else
                {
                    ue = Expression.Convert(me, typeof(object));
                }

                Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>, object?>> lambda = Expression.Lambda<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>, object?>>(ue, pe);

                // The direction switch. None and unknown values add nothing.
                if (input.PagerInfo.SortOrder == SortOrder.Asc)
                    return select.OrderBy(lambda);
                else if (input.PagerInfo.SortOrder == SortOrder.Desc)
                    return select.OrderByDescending(lambda);
            }
            catch { }
            // Shared no-op return.
            return select;
        }

        /// <summary>
        /// Ordered search over twelve types. The first declaring entity supplies the alias.
        /// </summary>
        private static Tuple<Type, string>? FindTupleType<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(string fieldname)
        {
            if (typeof(T1).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T1), "t1");
            if (typeof(T2).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T2), "t2");
            if (typeof(T3).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T3), "t3");
            if (typeof(T4).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T4), "t4");
            if (typeof(T5).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T5), "t5");
            if (typeof(T6).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T6), "t6");
            if (typeof(T7).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T7), "t7");
            if (typeof(T8).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T8), "t8");
            if (typeof(T9).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T9), "t9");
            if (typeof(T10).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T10), "t10");
            if (typeof(T11).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T11), "t11");
            // Final candidate of twelve.
            if (typeof(T12).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T12), "t12");
            // No match among twelve.
            return null;
        }

        // -------------------------------------------------------
        // 多表扩展方法 —— T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13
        // -------------------------------------------------------

        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13> UseOrderByDefault<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13>, TMember>> column)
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
            // Thirteen-table ascending fallback, using the same check as the smaller joins.
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // Skips the default when the bare name is reported.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Appended otherwise. Errors propagate.
            return select.OrderBy(column);
        }

        /// <summary>
        /// Thirteen-table descending fallback.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13> UseOrderByDescendingDefault<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13>, TMember>> column)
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
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // Any recorded order on this name blocks the descending default.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Descending call outside the guard.
            return select.OrderByDescending(column);
        }

        /// <summary>
        /// Thirteen-table wrapper.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13> UseOrderBy<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13> select, IPagerParam input, Func<IPagerParam, bool> IsChinese)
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
            bool isChinese = IsChinese(input);
            return select.UseOrderBy(input, isChinese);
        }

        /// <summary>
        /// Paged sort for thirteen joined entities.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13> UseOrderBy<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13> select, IPagerParam input, bool IsChinese = false)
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
            try
            {
                if (input?.PagerInfo is null) return select;

                // Blank names are ignored.
                if (string.IsNullOrWhiteSpace(input.PagerInfo?.SortFieldName))
                    return select;

                string sortFieldName = input.PagerInfo.SortFieldName;
                // Searches T1 to T13. A name on T13 only gives alias "t13".
                var tupleType = FindTupleType<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13>(sortFieldName);
                if (tupleType is null) return select;

                ParameterExpression pe = Expression.Parameter(typeof(HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13>), "it");
                // Resolves to it.t13.Field in that case.
                MemberExpression me = Expression.PropertyOrField(Expression.PropertyOrField(pe, tupleType.Item2), sortFieldName);
                UnaryExpression ue;
                // Flag-controlled collation wrapper.
                if (IsChinese)
                {
                    ue = Expression.Convert(
                            Expression.Call(typeof(string).GetMethod("Format", new[] { typeof(string), typeof(object) }),
                                          Expression.Constant("{0} collate chinese_prc_cs_as_ks_ws "),
                                          Expression.Convert(me, typeof(object))),
                        typeof(object));
                }
                else
                {
                    ue = Expression.Convert(me, typeof(object));
                }

                Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13>, object?>> lambda = Expression.Lambda<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13>, object?>>(ue, pe);

                // Asc or Desc only.
                if (input.PagerInfo.SortOrder == SortOrder.Asc)
                    return select.OrderBy(lambda);
                else if (input.PagerInfo.SortOrder == SortOrder.Desc)
                    return select.OrderByDescending(lambda);
            }
            catch { }
            // Unchanged query on every other path.
            return select;
        }

        /// <summary>
        /// Ordered search over thirteen types.
        /// </summary>
        private static Tuple<Type, string>? FindTupleType<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13>(string fieldname)
        {
            if (typeof(T1).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T1), "t1");
            if (typeof(T2).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T2), "t2");
            if (typeof(T3).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T3), "t3");
            if (typeof(T4).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T4), "t4");
            if (typeof(T5).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T5), "t5");
            if (typeof(T6).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T6), "t6");
            if (typeof(T7).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T7), "t7");
            if (typeof(T8).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T8), "t8");
            if (typeof(T9).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T9), "t9");
            if (typeof(T10).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T10), "t10");
            if (typeof(T11).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T11), "t11");
            if (typeof(T12).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T12), "t12");
            // Thirteenth and last candidate.
            if (typeof(T13).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T13), "t13");
            // null after thirteen misses.
            return null;
        }

        // -------------------------------------------------------
        // 多表扩展方法 —— T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14
        // -------------------------------------------------------

        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14> UseOrderByDefault<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14>, TMember>> column)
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
            where T14 : class
        {
            // Fourteen-table ascending fallback.
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // Bare-name match against _orderby.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Appended when no match is reported.
            return select.OrderBy(column);
        }

        /// <summary>
        /// Fourteen-table descending fallback.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14> UseOrderByDescendingDefault<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14>, TMember>> column)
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
            where T14 : class
        {
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // A match leaves the query unchanged.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Unguarded descending call.
            return select.OrderByDescending(column);
        }

        /// <summary>
        /// Fourteen-table flag wrapper.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14> UseOrderBy<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14> select, IPagerParam input, Func<IPagerParam, bool> IsChinese)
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
            where T14 : class
        {
            bool isChinese = IsChinese(input);
            return select.UseOrderBy(input, isChinese);
        }

        /// <summary>
        /// Paged sort for fourteen joined entities.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14> UseOrderBy<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14> select, IPagerParam input, bool IsChinese = false)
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
            where T14 : class
        {
            try
            {
                if (input?.PagerInfo is null) return select;

                // Blank names return early.
                if (string.IsNullOrWhiteSpace(input.PagerInfo?.SortFieldName))
                    return select;

                string sortFieldName = input.PagerInfo.SortFieldName;
                // Tries T1 through T14 in order.
                var tupleType = FindTupleType<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14>(sortFieldName);
                if (tupleType is null) return select;

                ParameterExpression pe = Expression.Parameter(typeof(HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14>), "it");
                // Alias then field, e.g. it.t14.Field.
                MemberExpression me = Expression.PropertyOrField(Expression.PropertyOrField(pe, tupleType.Item2), sortFieldName);
                UnaryExpression ue;
                // Collation applies only when the flag is set.
                if (IsChinese)
                {
                    ue = Expression.Convert(
                            Expression.Call(typeof(string).GetMethod("Format", new[] { typeof(string), typeof(object) }),
                                          Expression.Constant("{0} collate chinese_prc_cs_as_ks_ws "),
                                          Expression.Convert(me, typeof(object))),
                        typeof(object));
                }
                else
                {
                    ue = Expression.Convert(me, typeof(object));
                }

                Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14>, object?>> lambda = Expression.Lambda<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14>, object?>>(ue, pe);

                // The direction decides the call, and other values add nothing.
                if (input.PagerInfo.SortOrder == SortOrder.Asc)
                    return select.OrderBy(lambda);
                else if (input.PagerInfo.SortOrder == SortOrder.Desc)
                    return select.OrderByDescending(lambda);
            }
            catch { }
            // Unchanged query after errors or unmatched directions.
            return select;
        }

        /// <summary>
        /// Ordered search over fourteen types.
        /// </summary>
        private static Tuple<Type, string>? FindTupleType<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14>(string fieldname)
        {
            if (typeof(T1).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T1), "t1");
            if (typeof(T2).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T2), "t2");
            if (typeof(T3).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T3), "t3");
            if (typeof(T4).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T4), "t4");
            if (typeof(T5).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T5), "t5");
            if (typeof(T6).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T6), "t6");
            if (typeof(T7).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T7), "t7");
            if (typeof(T8).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T8), "t8");
            if (typeof(T9).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T9), "t9");
            if (typeof(T10).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T10), "t10");
            if (typeof(T11).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T11), "t11");
            if (typeof(T12).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T12), "t12");
            if (typeof(T13).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T13), "t13");
            // Last of fourteen.
            if (typeof(T14).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T14), "t14");
            // No match among fourteen.
            return null;
        }

        // -------------------------------------------------------
        // 多表扩展方法 —— T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15
        // -------------------------------------------------------

        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15> UseOrderByDefault<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15>, TMember>> column)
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
            where T14 : class
            where T15 : class
        {
            // Fifteen-table ascending fallback.
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // Name-only test. A match skips the default.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Appended otherwise, outside the try.
            return select.OrderBy(column);
        }

        /// <summary>
        /// Fifteen-table descending fallback.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15> UseOrderByDescendingDefault<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15>, TMember>> column)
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
            where T14 : class
            where T15 : class
        {
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // Any recorded order for the name suppresses this default.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Descending call not covered by the catch.
            return select.OrderByDescending(column);
        }

        /// <summary>
        /// Fifteen-table wrapper.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15> UseOrderBy<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15> select, IPagerParam input, Func<IPagerParam, bool> IsChinese)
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
            where T14 : class
            where T15 : class
        {
            bool isChinese = IsChinese(input);
            return select.UseOrderBy(input, isChinese);
        }

        /// <summary>
        /// Paged sort for fifteen joined entities.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15> UseOrderBy<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15> select, IPagerParam input, bool IsChinese = false)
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
            where T14 : class
            where T15 : class
        {
            try
            {
                if (input?.PagerInfo is null) return select;

                // Blank names stop here.
                if (string.IsNullOrWhiteSpace(input.PagerInfo?.SortFieldName))
                    return select;

                string sortFieldName = input.PagerInfo.SortFieldName;
                // Searches T1 to T15. A field declared on several entities resolves to the
                // lowest-numbered one.
                var tupleType = FindTupleType<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15>(sortFieldName);
                if (tupleType is null) return select;

                ParameterExpression pe = Expression.Parameter(typeof(HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15>), "it");
                // Builds it.tN.Field with the alias found.
                MemberExpression me = Expression.PropertyOrField(Expression.PropertyOrField(pe, tupleType.Item2), sortFieldName);
                UnaryExpression ue;
                // Optional collation wrapper.
                if (IsChinese)
                {
                    ue = Expression.Convert(
                            Expression.Call(typeof(string).GetMethod("Format", new[] { typeof(string), typeof(object) }),
                                          Expression.Constant("{0} collate chinese_prc_cs_as_ks_ws "),
                                          Expression.Convert(me, typeof(object))),
                        typeof(object));
                }
                else
                {
                    ue = Expression.Convert(me, typeof(object));
                }

                Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15>, object?>> lambda = Expression.Lambda<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15>, object?>>(ue, pe);

                // Asc or Desc only.
                if (input.PagerInfo.SortOrder == SortOrder.Asc)
                    return select.OrderBy(lambda);
                else if (input.PagerInfo.SortOrder == SortOrder.Desc)
                    return select.OrderByDescending(lambda);
            }
            catch { }
            // Shared unchanged return.
            return select;
        }

        /// <summary>
        /// Ordered search over fifteen types.
        /// </summary>
        private static Tuple<Type, string>? FindTupleType<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15>(string fieldname)
        {
            if (typeof(T1).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T1), "t1");
            if (typeof(T2).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T2), "t2");
            if (typeof(T3).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T3), "t3");
            if (typeof(T4).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T4), "t4");
            if (typeof(T5).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T5), "t5");
            if (typeof(T6).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T6), "t6");
            if (typeof(T7).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T7), "t7");
            if (typeof(T8).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T8), "t8");
            if (typeof(T9).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T9), "t9");
            if (typeof(T10).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T10), "t10");
            if (typeof(T11).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T11), "t11");
            if (typeof(T12).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T12), "t12");
            if (typeof(T13).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T13), "t13");
            if (typeof(T14).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T14), "t14");
            // Fifteenth candidate, reached after fourteen misses.
            if (typeof(T15).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T15), "t15");
            // null when no entity matches.
            return null;
        }

        // -------------------------------------------------------
        // 多表扩展方法 —— T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16
        // -------------------------------------------------------

        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16> UseOrderByDefault<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16>, TMember>> column)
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
            where T14 : class
            where T15 : class
            where T16 : class
        {
            // Sixteen-table ascending fallback, the largest join size handled here, using the same
            // duplicate check as every other arity.
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // The alias is not part of the test. Only the member name is compared.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Appended on no match. Errors propagate to the caller.
            return select.OrderBy(column);
        }

        /// <summary>
        /// Sixteen-table descending fallback.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16> UseOrderByDescendingDefault<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16, TMember>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16> select, Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16>, TMember>> column)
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
            where T14 : class
            where T15 : class
            where T16 : class
        {
            try
            {
                Select0Provider? sp = select as Select0Provider;
                if (sp is not null && sp._orderby is not null)
                {
                    if (column.Body is MemberExpression memberExpr)
                    {
                        string fieldName = memberExpr.Member.Name;
                        // A match returns the query without a new key.
                        if (sp._orderby.Contains(fieldName))
                            return select;
                    }
                }
            }
            catch { }
            // Descending call outside the guard.
            return select.OrderByDescending(column);
        }

        /// <summary>
        /// Sixteen-table flag wrapper. The predicate runs once, unguarded.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16> UseOrderBy<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16> select, IPagerParam input, Func<IPagerParam, bool> IsChinese)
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
            where T14 : class
            where T15 : class
            where T16 : class
        {
            bool isChinese = IsChinese(input);
            return select.UseOrderBy(input, isChinese);
        }

        /// <summary>
        /// Paged sort for sixteen joined entities, following the same steps as every smaller join.
        /// </summary>
        public static ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16> UseOrderBy<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16>(this ISelect<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16> select, IPagerParam input, bool IsChinese = false)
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
            where T14 : class
            where T15 : class
            where T16 : class
        {
            try
            {
                if (input?.PagerInfo is null) return select;

                // Blank names leave the query as it is.
                if (string.IsNullOrWhiteSpace(input.PagerInfo?.SortFieldName))
                    return select;

                string sortFieldName = input.PagerInfo.SortFieldName;
                // Up to sixteen GetProperty lookups. A name on T16 only gives alias "t16".
                var tupleType = FindTupleType<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16>(sortFieldName);
                if (tupleType is null) return select;

                ParameterExpression pe = Expression.Parameter(typeof(HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16>), "it");
                // Resolves to it.t16.Field in that case. A missing tuple member throws into the
                // catch.
                MemberExpression me = Expression.PropertyOrField(Expression.PropertyOrField(pe, tupleType.Item2), sortFieldName);
                UnaryExpression ue;
                // Collation wrapping is optional here as everywhere else.
                if (IsChinese)
                {
                    ue = Expression.Convert(
                            Expression.Call(typeof(string).GetMethod("Format", new[] { typeof(string), typeof(object) }),
                                          Expression.Constant("{0} collate chinese_prc_cs_as_ks_ws "),
                                          Expression.Convert(me, typeof(object))),
                        typeof(object));
                }
                else
                {
                    ue = Expression.Convert(me, typeof(object));
                }

                Expression<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16>, object?>> lambda = Expression.Lambda<Func<HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16>, object?>>(ue, pe);

                // Asc or Desc applies the lambda, and None is discarded.
                if (input.PagerInfo.SortOrder == SortOrder.Asc)
                    return select.OrderBy(lambda);
                else if (input.PagerInfo.SortOrder == SortOrder.Desc)
                    return select.OrderByDescending(lambda);
            }
            catch { }
            // Unchanged query after any swallowed exception.
            return select;
        }

        /// <summary>
        /// Ordered search over sixteen types. Earlier tables win ties on shared names.
        /// </summary>
        private static Tuple<Type, string>? FindTupleType<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16>(string fieldname)
        {
            if (typeof(T1).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T1), "t1");
            if (typeof(T2).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T2), "t2");
            if (typeof(T3).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T3), "t3");
            if (typeof(T4).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T4), "t4");
            if (typeof(T5).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T5), "t5");
            if (typeof(T6).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T6), "t6");
            if (typeof(T7).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T7), "t7");
            if (typeof(T8).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T8), "t8");
            if (typeof(T9).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T9), "t9");
            if (typeof(T10).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T10), "t10");
            if (typeof(T11).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T11), "t11");
            if (typeof(T12).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T12), "t12");
            if (typeof(T13).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T13), "t13");
            if (typeof(T14).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T14), "t14");
            if (typeof(T15).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T15), "t15");
            // The last of sixteen candidates.
            if (typeof(T16).GetProperty(fieldname) is not null)
                return Tuple.Create(typeof(T16), "t16");
            // null after sixteen misses. The caller then ignores the sort request.
            return null;
        }
    }
}
