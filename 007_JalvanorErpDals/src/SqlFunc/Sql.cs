using System;

namespace Jalvanor.Erp.Models.Common.Interfaces.SqlFunc
{
    /// <summary>
    /// SQL aggregates for grouped query conditions, e.g. Having(g => Sql.Sum(g.Value.Quantity) > 1).
    /// They are translated to SQL and cannot run in memory.
    /// </summary>
    public static class Sql
    {
        [LinqToDB.Sql.Expression("SUM({0})", ServerSideOnly = true, IsAggregate = true)]
        public static T Sum<T>(T value) => throw new NotSupportedException("Sql.Sum 只能在查询表达式中使用。");

        [LinqToDB.Sql.Expression("COUNT({0})", ServerSideOnly = true, IsAggregate = true)]
        public static int Count<T>(T value) => throw new NotSupportedException("Sql.Count 只能在查询表达式中使用。");
    }
}
