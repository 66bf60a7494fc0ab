/*
 * Narrows FreeSql delete, update and select builders to the rows of one tenant, taking the tenant
 * id from any ITenant passed in. Each overload first reads the id, falling back to an empty string
 * when the input or its id is null. It returns the builder untouched when that id is blank or
 * equals EmptyTenantId. Otherwise, for every generic entity type that implements ITenant, it
 * builds an expression tree comparing that entity's TenantId with the id, passes it to the
 * builder's Where, and returns the same builder so calls can be chained. The select overloads
 * cover one to four types, each checked separately in order.
 */
using FreeSql;
using Jalvanor.Erp.Models.Common.Interfaces;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Jalvanor.Erp.Dals
{
    public static partial class AutoTenantExtension
    {
        /// <summary>
        /// An id equal to this field is handled like a blank one: each overload below returns its
        /// builder with no tenant condition.
        /// </summary>
        private static readonly string EmptyTenantId;
        /// <summary>
        /// Limits a delete to the caller's tenant. Example: input.TenantId "A01" with T1
        /// implementing ITenant yields the condition ((ITenant)t1).TenantId == "A01". A null input,
        /// a null id or "  " leaves the delete as it was, with no condition.
        /// </summary>
        public static IDelete<T1> UseTenant<T1>(this IDelete<T1> delete, ITenant input) where T1 : class
        {
            // The null-conditional and ?? fallback make tenant an empty string rather than null
            // when input or its TenantId is null, so the blank check below covers both cases.
            var tenant= input?.TenantId ?? "";
            if (string.IsNullOrWhiteSpace(tenant) || tenant== EmptyTenantId)
            {
                return delete;
            }

            Type tenantType = typeof(ITenant);
            Type entityType = typeof(T1);
            // Only entity types that implement ITenant get a condition; for any other T1 the
            // builder passes through with no filter.
            if (tenantType.IsAssignableFrom(entityType))
            {
                ParameterExpression param1 = Expression.Parameter(typeof(T1), "t1");
                // Casting t1 to ITenant lets the getter be taken from the interface, so it works
                // for any implementing type. Wrapping the tenant in an object's property gives the
                // expression the same shape as a captured local in t1 => t1.TenantId == tenant.
                BinaryExpression body = Expression.Equal(Expression.Property(Expression.Convert(param1, typeof(ITenant)), typeof(ITenant).GetMethod("get_TenantId")), Expression.Property(Expression.Constant(new
                {
                    value = tenant
                }), "value"));
                // The lambda t1 => ((ITenant)t1).TenantId == tenant is handed to this builder's
                // Where. The method then returns the builder it was given, not the value Where
                // returns.
                @delete.Where(Expression.Lambda<Func<T1, bool>>(body, new ParameterExpression[]
                {
                    param1
                }));
            }

            return delete;
        }
        /// <summary>
        /// Same tenant rule as the delete overload, applied to an update so its Where carries the
        /// tenant comparison.
        /// </summary>
        public static IUpdate<T1> UseTenant<T1>(this IUpdate<T1> update, ITenant input) where T1 : class
        {
            // As in the delete overload, a null input or id becomes an empty string and ends up in
            // the early return.
            var tenant = input?.TenantId ?? "";
            if (string.IsNullOrWhiteSpace(tenant) || tenant == EmptyTenantId)
            {
                return update;
            }

            Type tenantType = typeof(ITenant);
            Type entityType = typeof(T1);
            if (tenantType.IsAssignableFrom(entityType))
            {
                // @delete here is just another reference to the update builder; the condition goes
                // onto that same object.
                IUpdate<T1> @delete = update;
                ParameterExpression param1 = Expression.Parameter(typeof(T1), "t1");
                // The interface cast makes TenantId reachable on a generic T1. The property access
                // stands in for a captured variable.
                BinaryExpression body = Expression.Equal(Expression.Property(Expression.Convert(param1, typeof(ITenant)), typeof(ITenant).GetMethod("get_TenantId")), Expression.Property(Expression.Constant(new
                {
                    value = tenant
                }), "value"));
                @delete.Where(Expression.Lambda<Func<T1, bool>>(body, new ParameterExpression[]
                {
                    param1
                }));
            }

            return update;
        }
        /// <summary>
        /// Single-entity query version: a blank id, or one equal to EmptyTenantId, returns the
        /// query without any tenant condition.
        /// </summary>
        public static ISelect<T1> UseTenant<T1>(this ISelect<T1> select, ITenant input) where T1 : class
        {
            var tenant = input?.TenantId ?? "";
            if (string.IsNullOrWhiteSpace(tenant) || tenant == EmptyTenantId)
            {
                return select;
            }

            Type tenantType = typeof(ITenant);
            Type entityType = typeof(T1);
            if (tenantType.IsAssignableFrom(entityType))
            {
                ISelect<T1> @delete = select;
                ParameterExpression param1 = Expression.Parameter(typeof(T1), "t1");
                // Reads TenantId through the ITenant getter on the converted t1 and compares it
                // with the id, which is wrapped as an anonymous object's property, as in the
                // delete overload.
                BinaryExpression body = Expression.Equal(Expression.Property(Expression.Convert(param1, typeof(ITenant)), typeof(ITenant).GetMethod("get_TenantId")), Expression.Property(Expression.Constant(new
                {
                    value = tenant
                }), "value"));
                @delete.Where(Expression.Lambda<Func<T1, bool>>(body, new ParameterExpression[]
                {
                    param1
                }));
            }

            return select;
        }
        /// <summary>
        /// Two-type query where T1 and T2 are checked separately. If both implement ITenant, two
        /// conditions are added, one per entity; if neither does, none are added.
        /// </summary>
        public static ISelect<T1, T2> UseTenant<T1, T2>(this ISelect<T1, T2> select, ITenant input) where T1 : class where T2 : class
        {
            var tenant = input?.TenantId ?? "";
            if (string.IsNullOrWhiteSpace(tenant) || tenant == EmptyTenantId)
            {
                return select;
            }
            Type tenantType = typeof(ITenant);
            Type entityType = typeof(T1);
            if (tenantType.IsAssignableFrom(entityType))
            {
                ISelect<T1, T2> @delete = select;
                // The lambda must declare both parameters to match the two-type Where signature,
                // even though its body only reads t1.
                ParameterExpression param1 = Expression.Parameter(typeof(T1), "t1");
                ParameterExpression param2 = Expression.Parameter(typeof(T2), "t2");
                BinaryExpression body = Expression.Equal(Expression.Property(Expression.Convert(param1, typeof(ITenant)), typeof(ITenant).GetMethod("get_TenantId")), Expression.Property(Expression.Constant(new
                {
                    value = tenant
                }), "value"));
                @delete.Where(Expression.Lambda<Func<T1, T2, bool>>(body, new ParameterExpression[]
                {
                    param1,
                    param2
                }));
            }
            // Reuses entityType for the second check; this block runs whether or not T1 matched.
            entityType = typeof(T2);
            if (tenantType.IsAssignableFrom(entityType))
            {
                ISelect<T1, T2> @delete = select;
                // Fresh parameter expressions are created for this lambda, since the ones from the
                // T1 block are scoped to that block.
                ParameterExpression param1 = Expression.Parameter(typeof(T1), "t1");
                ParameterExpression param2 = Expression.Parameter(typeof(T2), "t2");
                // Here the Convert targets param2, so the condition compares the second entity's
                // TenantId.
                BinaryExpression body = Expression.Equal(Expression.Property(Expression.Convert(param2, typeof(ITenant)), typeof(ITenant).GetMethod("get_TenantId")), Expression.Property(Expression.Constant(new
                {
                    value = tenant
                }), "value"));
                @delete.Where(Expression.Lambda<Func<T1, T2, bool>>(body, new ParameterExpression[]
                {
                    param1,
                    param2
                }));
            }
            return select;
        }
        /// <summary>
        /// Three-type query with the same check repeated for T1, T2 and T3 in that order. Example:
        /// with T1 and T3 implementing ITenant and T2 not, two conditions are added, one on t1 and
        /// one on t3.
        /// </summary>
        public static ISelect<T1, T2, T3> UseTenant<T1, T2, T3>(this ISelect<T1, T2, T3> select, ITenant input) where T1 : class where T2 : class where T3 : class
        {
            var tenant = input?.TenantId ?? "";
            if (string.IsNullOrWhiteSpace(tenant) || tenant == EmptyTenantId)
            {
                return select;
            }
            Type tenantType = typeof(ITenant);
            Type entityType = typeof(T1);
            if (tenantType.IsAssignableFrom(entityType))
            {
                ISelect<T1, T2, T3> @delete = select;
                ParameterExpression param1 = Expression.Parameter(typeof(T1), "t1");
                ParameterExpression param2 = Expression.Parameter(typeof(T2), "t2");
                ParameterExpression param3 = Expression.Parameter(typeof(T3), "t3");
                BinaryExpression body = Expression.Equal(Expression.Property(Expression.Convert(param1, typeof(ITenant)), typeof(ITenant).GetMethod("get_TenantId")), Expression.Property(Expression.Constant(new
                {
                    value = tenant
                }), "value"));
                // Every lambda lists t1, t2 and t3 in declaration order so their positions match
                // the type arguments of Func<T1, T2, T3, bool>; the body touches only one of them.
                @delete.Where(Expression.Lambda<Func<T1, T2, T3, bool>>(body, new ParameterExpression[]
                {
                        param1,
                        param2,
                        param3
                }));
            }
            entityType = typeof(T2);
            if (tenantType.IsAssignableFrom(entityType))
            {
                ISelect<T1, T2, T3> @delete = select;
                ParameterExpression param1 = Expression.Parameter(typeof(T1), "t1");
                ParameterExpression param2 = Expression.Parameter(typeof(T2), "t2");
                ParameterExpression param3 = Expression.Parameter(typeof(T3), "t3");
                // param2 is the one converted, so this condition targets the second entity.
                BinaryExpression body = Expression.Equal(Expression.Property(Expression.Convert(param2, typeof(ITenant)), typeof(ITenant).GetMethod("get_TenantId")), Expression.Property(Expression.Constant(new
                {
                    value = tenant
                }), "value"));
                @delete.Where(Expression.Lambda<Func<T1, T2, T3, bool>>(body, new ParameterExpression[]
                {
                        param1,
                        param2,
                        param3
                }));
            }
            entityType = typeof(T3);
            if (tenantType.IsAssignableFrom(entityType))
            {
                ISelect<T1, T2, T3> @delete = select;
                ParameterExpression param1 = Expression.Parameter(typeof(T1), "t1");
                ParameterExpression param2 = Expression.Parameter(typeof(T2), "t2");
                ParameterExpression param3 = Expression.Parameter(typeof(T3), "t3");
                // This last block converts param3, putting the tenant test on the third entity.
                BinaryExpression body = Expression.Equal(Expression.Property(Expression.Convert(param3, typeof(ITenant)), typeof(ITenant).GetMethod("get_TenantId")), Expression.Property(Expression.Constant(new
                {
                    value = tenant
                }), "value"));
                @delete.Where(Expression.Lambda<Func<T1, T2, T3, bool>>(body, new ParameterExpression[]
                {
                        param1,
                        param2,
                        param3
                }));
            }
            // Returns the builder that was passed in, now carrying up to three tenant conditions.
            return select;
        }
        /// <summary>
        /// Four-type query with the same rule: each of T1 to T4 that implements ITenant adds one
        /// condition on its own entity, checked in that order, and the builder is returned after
        /// all four checks.
        /// </summary>
        public static ISelect<T1, T2, T3, T4> UseTenant<T1, T2, T3, T4>(this ISelect<T1, T2, T3, T4> select, ITenant input) where T1 : class where T2 : class where T3 : class where T4 : class
        {
            var tenant = input?.TenantId ?? "";
            if (string.IsNullOrWhiteSpace(tenant) || tenant == EmptyTenantId)
            {
                return select;
            }
            Type tenantType = typeof(ITenant);
            Type entityType = typeof(T1);
            if (tenantType.IsAssignableFrom(entityType))
            {
                ISelect<T1, T2, T3, T4> @delete = select;
                ParameterExpression param1 = Expression.Parameter(typeof(T1), "t1");
                ParameterExpression param2 = Expression.Parameter(typeof(T2), "t2");
                ParameterExpression param3 = Expression.Parameter(typeof(T3), "t3");
                ParameterExpression param4 = Expression.Parameter(typeof(T4), "t4");
                // Body for the first entity; the other three parameters appear only in the
                // lambda's parameter list.
                BinaryExpression body = Expression.Equal(Expression.Property(Expression.Convert(param1, typeof(ITenant)), typeof(ITenant).GetMethod("get_TenantId")), Expression.Property(Expression.Constant(new
                {
                    value = tenant
                }), "value"));
                @delete.Where(Expression.Lambda<Func<T1, T2, T3, T4, bool>>(body, new ParameterExpression[]
                {
                        param1,
                        param2,
                        param3,
                        param4
                }));
            }
            entityType = typeof(T2);
            if (tenantType.IsAssignableFrom(entityType))
            {
                ISelect<T1, T2, T3, T4> @delete = select;
                ParameterExpression param1 = Expression.Parameter(typeof(T1), "t1");
                ParameterExpression param2 = Expression.Parameter(typeof(T2), "t2");
                ParameterExpression param3 = Expression.Parameter(typeof(T3), "t3");
                ParameterExpression param4 = Expression.Parameter(typeof(T4), "t4");
                // Converts param2, so this condition compares the second entity's TenantId.
                BinaryExpression body = Expression.Equal(Expression.Property(Expression.Convert(param2, typeof(ITenant)), typeof(ITenant).GetMethod("get_TenantId")), Expression.Property(Expression.Constant(new
                {
                    value = tenant
                }), "value"));
                @delete.Where(Expression.Lambda<Func<T1, T2, T3, T4, bool>>(body, new ParameterExpression[]
                {
                        param1,
                        param2,
                        param3,
                        param4
                }));
            }
            entityType = typeof(T3);
            if (tenantType.IsAssignableFrom(entityType))
            {
                ISelect<T1, T2, T3, T4> @delete = select;
                ParameterExpression param1 = Expression.Parameter(typeof(T1), "t1");
                ParameterExpression param2 = Expression.Parameter(typeof(T2), "t2");
                ParameterExpression param3 = Expression.Parameter(typeof(T3), "t3");
                ParameterExpression param4 = Expression.Parameter(typeof(T4), "t4");
                // Converts param3, so this condition compares the third entity's TenantId.
                BinaryExpression body = Expression.Equal(Expression.Property(Expression.Convert(param3, typeof(ITenant)), typeof(ITenant).GetMethod("get_TenantId")), Expression.Property(Expression.Constant(new
                {
                    value = tenant
                }), "value"));
                @delete.Where(Expression.Lambda<Func<T1, T2, T3, T4, bool>>(body, new ParameterExpression[]
                {
                        param1,
                        param2,
                        param3,
                        param4
                }));
            }
            entityType = typeof(T4);
            if (tenantType.IsAssignableFrom(entityType))
            {
                ISelect<T1, T2, T3, T4> @delete = select;
                ParameterExpression param1 = Expression.Parameter(typeof(T1), "t1");
                ParameterExpression param2 = Expression.Parameter(typeof(T2), "t2");
                ParameterExpression param3 = Expression.Parameter(typeof(T3), "t3");
                ParameterExpression param4 = Expression.Parameter(typeof(T4), "t4");
                // Converts param4, putting the tenant test on the fourth entity.
                BinaryExpression body = Expression.Equal(Expression.Property(Expression.Convert(param4, typeof(ITenant)), typeof(ITenant).GetMethod("get_TenantId")), Expression.Property(Expression.Constant(new
                {
                    value = tenant
                }), "value"));
                @delete.Where(Expression.Lambda<Func<T1, T2, T3, T4, bool>>(body, new ParameterExpression[]
                {
                        param1,
                        param2,
                        param3,
                        param4
                }));
            }
            // Returns the builder that was passed in, now carrying up to four tenant conditions,
            // one for each type argument that implements ITenant.
            return select;
        }
    }
}
