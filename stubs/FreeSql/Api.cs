// Stand-in for FreeSql (not served): the entry types the project calls (IFreeSql, builder, Ado, Aop, unit of work, filters).
using System.Data;
using System.Data.Common;
using System.Linq.Expressions;
using System.Reflection;
using FreeSql;
using FreeSql.Internal;
using FreeSql.Internal.Model;

/// <summary>The ORM instance; only the members the project's own IFreeSql implementation forwards, the rest are extensions.</summary>
public interface IFreeSql : IDisposable
{
    IAdo Ado { get; }
    IAop Aop { get; }
    ICodeFirst CodeFirst { get; }
    IDbFirst DbFirst { get; }
    GlobalFilter GlobalFilter { get; }
    IInsert<T1> Insert<T1>() where T1 : class;
    IInsert<T1> Insert<T1>(T1 source) where T1 : class;
    IInsert<T1> Insert<T1>(T1[] source) where T1 : class;
    IInsert<T1> Insert<T1>(List<T1> source) where T1 : class;
    IInsert<T1> Insert<T1>(IEnumerable<T1> source) where T1 : class;
    IInsertOrUpdate<T1> InsertOrUpdate<T1>() where T1 : class;
    IUpdate<T1> Update<T1>() where T1 : class;
    IUpdate<T1> Update<T1>(object dywhere) where T1 : class;
    ISelect<T1> Select<T1>() where T1 : class;
    ISelect<T1> Select<T1>(object dywhere) where T1 : class;
    IDelete<T1> Delete<T1>() where T1 : class;
    IDelete<T1> Delete<T1>(object dywhere) where T1 : class;
    void Transaction(Action handler);
    void Transaction(IsolationLevel isolationLevel, Action handler);
}

public static class FreeSqlGlobalExtensions
{
    internal static FreeSqlOrm Impl(this IFreeSql fsql) => fsql as FreeSqlOrm ?? ((ISelectImpl)fsql.Select<object>()).Orm;
    public static ISelect<T1, T2> Select<T1, T2>(this IFreeSql fsql) where T1 : class where T2 : class => new SelectN<T1, T2>(fsql.Impl());
    public static ISelect<T1, T2, T3> Select<T1, T2, T3>(this IFreeSql fsql) where T1 : class where T2 : class where T3 : class => new SelectN<T1, T2, T3>(fsql.Impl());
    public static ISelect<T1, T2, T3, T4> Select<T1, T2, T3, T4>(this IFreeSql fsql) where T1 : class where T2 : class where T3 : class where T4 : class => new SelectN<T1, T2, T3, T4>(fsql.Impl());
    public static IInsertDict InsertDict(this IFreeSql fsql, Dictionary<string, object> source) => new InsertDictImpl(fsql.Impl(), source);
}

public static class FreeSqlDbContextExtensions
{
    public static IRepositoryUnitOfWork CreateUnitOfWork(this IFreeSql fsql) => new UnitOfWork(fsql.Impl(), 0);
    /// <summary>The timeout (seconds) applies to every command run through the unit of work.</summary>
    public static IRepositoryUnitOfWork CreateUnitOfWork(this IFreeSql fsql, int timeoutSeconds) => new UnitOfWork(fsql.Impl(), timeoutSeconds);
}

namespace FreeSql
{
    public enum DataType { MySql, SqlServer, PostgreSQL, Oracle, Sqlite, MsAccess }

    public class FreeSqlBuilder
    {
        DataType _type; string _conn; bool _sync;
        /// <summary>
        /// providerType is ignored, because this stub always connects through MySqlConnector,
        /// whereas FreeSql uses the given ADO.NET provider type.
        /// </summary>
        public FreeSqlBuilder UseConnectionString(DataType dataType, string connectionString, Type providerType = null) { _type = dataType; _conn = connectionString; return this; }
        public FreeSqlBuilder UseAutoSyncStructure(bool value) { _sync = value; return this; }
        /// <summary>
        /// This setting and the next one are ignored in this stub; FreeSql uses them to choose
        /// between values written into the SQL text and command parameters.
        /// </summary>
        public FreeSqlBuilder UseNoneCommandParameter(bool value) => this;
        public FreeSqlBuilder UseGenerateCommandParameterWithLambda(bool value) => this;
        public IFreeSql Build() => _type == DataType.MySql ? new FreeSqlOrm(new OrmShared(_conn, _sync), null)
            : throw new NotSupportedException($"FreeSql stand-in: only DataType.MySql is served, not {_type}.");
    }

    public interface IAdo
    {
        string ConnectionString { get; }
        /// <summary>Command timeout in seconds for Ado commands (0 = driver default).</summary>
        int CommandTimeout { get; set; }
        bool ExecuteConnectTest(int commandTimeout = 0);
        int ExecuteNonQuery(string cmdText, object parms = null);
        object ExecuteScalar(string cmdText, object parms = null);
        DataTable ExecuteDataTable(string cmdText, object parms = null);
        List<T> Query<T>(string cmdText, object parms = null);
        T QuerySingle<T>(string cmdText, object parms = null);
        Task<int> ExecuteNonQueryAsync(string cmdText, object parms = null, CancellationToken cancellationToken = default);
        Task<object> ExecuteScalarAsync(string cmdText, object parms = null, CancellationToken cancellationToken = default);
        Task<DataTable> ExecuteDataTableAsync(string cmdText, object parms = null, CancellationToken cancellationToken = default);
        Task<List<T>> QueryAsync<T>(string cmdText, object parms = null, CancellationToken cancellationToken = default);
        Task<T> QuerySingleAsync<T>(string cmdText, object parms = null, CancellationToken cancellationToken = default);
    }

    public interface IAop
    {
        EventHandler<Aop.CurdBeforeEventArgs> CurdBefore { get; set; }
        EventHandler<Aop.AuditValueEventArgs> AuditValue { get; set; }
        EventHandler<Aop.ConfigEntityPropertyEventArgs> ConfigEntityProperty { get; set; }
        EventHandler<Aop.CommandBeforeEventArgs> CommandBefore { get; set; }
        EventHandler<Aop.CommandAfterEventArgs> CommandAfter { get; set; }
    }

    public interface ICodeFirst
    {
        bool IsAutoSyncStructure { get; set; }
        void SyncStructure<TEntity>();
    }

    public interface IDbFirst { }

    public interface IUnitOfWork : IDisposable
    {
        IFreeSql Orm { get; }
        IsolationLevel? IsolationLevel { get; set; }
        DbTransaction GetOrBeginTransaction(bool enabledAutoCommit = true);
        void Commit();
        void Rollback();
    }

    public interface IRepositoryUnitOfWork : IUnitOfWork { }
}

namespace FreeSql.Internal
{
    /// <summary>Filters added to every Select/Update/Delete of entities implementing TInterface (unless DisableGlobalFilter).</summary>
    public class GlobalFilter
    {
        internal readonly List<(string Name, Type Type, LambdaExpression Where)> Items = new();
        public GlobalFilter Apply<TInterface>(string name, Expression<Func<TInterface, bool>> where)
        {
            lock (Items) { Items.RemoveAll(i => i.Name == name); Items.Add((name, typeof(TInterface), where)); }
            return this;
        }
    }
}

namespace FreeSql.Internal.Model
{
    public class TableInfo
    {
        public Type Type { get; set; }
        public string CsName { get; set; }
        public string DbName { get; set; }
    }
    public class ColumnInfo
    {
        public TableInfo Table { get; set; }
        public string CsName { get; set; }
        public string DbName { get; set; }
    }

    // Row types of multi-table queries: it.t1 .. it.t16.
    public class HzyTuple<T1, T2> { public T1 t1 { get; set; } public T2 t2 { get; set; } }
    public class HzyTuple<T1, T2, T3> : HzyTuple<T1, T2> { public T3 t3 { get; set; } }
    public class HzyTuple<T1, T2, T3, T4> : HzyTuple<T1, T2, T3> { public T4 t4 { get; set; } }
    public class HzyTuple<T1, T2, T3, T4, T5> : HzyTuple<T1, T2, T3, T4> { public T5 t5 { get; set; } }
    public class HzyTuple<T1, T2, T3, T4, T5, T6> : HzyTuple<T1, T2, T3, T4, T5> { public T6 t6 { get; set; } }
    public class HzyTuple<T1, T2, T3, T4, T5, T6, T7> : HzyTuple<T1, T2, T3, T4, T5, T6> { public T7 t7 { get; set; } }
    public class HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8> : HzyTuple<T1, T2, T3, T4, T5, T6, T7> { public T8 t8 { get; set; } }
    public class HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9> : HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8> { public T9 t9 { get; set; } }
    public class HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> : HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9> { public T10 t10 { get; set; } }
    public class HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> : HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> { public T11 t11 { get; set; } }
    public class HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> : HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> { public T12 t12 { get; set; } }
    public class HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13> : HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> { public T13 t13 { get; set; } }
    public class HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14> : HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13> { public T14 t14 { get; set; } }
    public class HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15> : HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14> { public T15 t15 { get; set; } }
    public class HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16> : HzyTuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15> { public T16 t16 { get; set; } }
}

namespace FreeSql.Internal.CommonProvider
{
    /// <summary>Base of every select builder; _orderby holds the ORDER BY terms added so far (member names), null when none.</summary>
    public abstract class Select0Provider
    {
        public string _orderby;
    }
}

namespace FreeSql.DatabaseModel
{
    public class DbTableInfo { public string Name { get; set; } }
}

namespace FreeSql.Aop
{
    public enum CurdType { Select, Delete, Update, Insert, InsertOrUpdate }
    public enum AuditValueType { Update, Insert, InsertOrUpdate }

    public class CurdBeforeEventArgs : EventArgs
    {
        public Type EntityType { get; internal set; }
        public TableInfo Table { get; internal set; }
        public CurdType CurdType { get; internal set; }
        public string Sql { get; internal set; }
        public DbParameter[] DbParms { get; internal set; }
    }

    public class AuditValueEventArgs : EventArgs
    {
        public AuditValueType AuditValueType { get; internal set; }
        public ColumnInfo Column { get; internal set; }
        public PropertyInfo Property { get; internal set; }
        public object Object { get; internal set; }
        object _value;
        public object Value { get => _value; set { _value = value; ValueIsChanged = true; } }
        public bool ValueIsChanged { get; private set; }
        internal AuditValueEventArgs(AuditValueType type, ColumnInfo column, PropertyInfo property, object value, object obj)
        { AuditValueType = type; Column = column; Property = property; _value = value; Object = obj; }
    }

    public class ConfigEntityPropertyEventArgs : EventArgs
    {
        public Type EntityType { get; internal set; }
        public PropertyInfo Property { get; internal set; }
        public DataAnnotations.ColumnAttribute ModifyResult { get; internal set; }
    }

    public class CommandBeforeEventArgs : EventArgs
    {
        public DbCommand Command { get; internal set; }
    }

    public class CommandAfterEventArgs : EventArgs
    {
        public DbCommand Command { get; internal set; }
        public Exception Exception { get; internal set; }
        public long ElapsedMilliseconds { get; internal set; }
    }
}
