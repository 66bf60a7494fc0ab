// Stand-in for FreeSql (not served): the IFreeSql instance, attribute mapping, Ado, transactions and table sync, on linq2db over MySqlConnector.
using System.Collections;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using FreeSql.Aop;
using FreeSql.DataAnnotations;
using FreeSql.Internal;
using FreeSql.Internal.Model;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider;
using LinqToDB.DataProvider.MySql;
using LinqToDB.Interceptors;
using LinqToDB.Mapping;
using LinqToDB.Metadata;
using MySqlConnector;
using ColumnAttribute = FreeSql.DataAnnotations.ColumnAttribute;
using TableAttribute = FreeSql.DataAnnotations.TableAttribute;

namespace FreeSql
{
    internal sealed class AopImpl : IAop
    {
        public EventHandler<CurdBeforeEventArgs> CurdBefore { get; set; }
        public EventHandler<AuditValueEventArgs> AuditValue { get; set; }
        public EventHandler<ConfigEntityPropertyEventArgs> ConfigEntityProperty { get; set; }
        public EventHandler<CommandBeforeEventArgs> CommandBefore { get; set; }
        public EventHandler<CommandAfterEventArgs> CommandAfter { get; set; }
    }

    /// <summary>State shared by an instance and the scoped instances of its units of work.</summary>
    internal sealed class OrmShared
    {
        internal static readonly IDataProvider Provider = MySqlTools.GetDataProvider(MySqlVersion.MySql57, MySqlProvider.MySqlConnector, null, null, null);
        static readonly MappingSchema Schema = CreateSchema();
        public readonly string ConnectionString;
        public bool AutoSync;
        public int AdoTimeout;
        public readonly AopImpl Aop = new();
        public readonly GlobalFilter Filter = new();
        public readonly DataOptions Options;
        public readonly ConcurrentDictionary<Type, bool> Synced = new();
        public readonly ThreadLocal<DbTransaction> Ambient = new();

        public OrmShared(string connectionString, bool autoSync)
        {
            ConnectionString = connectionString; AutoSync = autoSync;
            Options = new DataOptions().UseConnectionString(Provider, connectionString).UseMappingSchema(Schema)
                .UseCompareNulls(CompareNulls.LikeSqlExceptParameters);
        }

        static MappingSchema CreateSchema()
        {
            var ms = new MappingSchema("FreeSqlStandIn");
            ms.AddMetadataReader(new AttributeReader());
            return ms;
        }
    }

    internal sealed class FreeSqlOrm : IFreeSql
    {
        internal readonly OrmShared S;
        internal readonly UnitOfWork Uow;
        public FreeSqlOrm(OrmShared shared, UnitOfWork uow) { S = shared; Uow = uow; }

        public IAdo Ado => new AdoImpl(this);
        public IAop Aop => S.Aop;
        public ICodeFirst CodeFirst => new CodeFirstImpl(this);
        /// <summary>
        /// Always null in this stub; FreeSql returns an object for reading the database's own table
        /// structure.
        /// </summary>
        public IDbFirst DbFirst => null;
        public GlobalFilter GlobalFilter => S.Filter;

        public IInsert<T1> Insert<T1>() where T1 : class => new InsertImpl<T1>(this, Enumerable.Empty<T1>());
        public IInsert<T1> Insert<T1>(T1 source) where T1 : class => new InsertImpl<T1>(this, new[] { source });
        public IInsert<T1> Insert<T1>(T1[] source) where T1 : class => new InsertImpl<T1>(this, source);
        public IInsert<T1> Insert<T1>(List<T1> source) where T1 : class => new InsertImpl<T1>(this, source);
        public IInsert<T1> Insert<T1>(IEnumerable<T1> source) where T1 : class => new InsertImpl<T1>(this, source);
        public IInsertOrUpdate<T1> InsertOrUpdate<T1>() where T1 : class => new InsertOrUpdateImpl<T1>(this);
        public IUpdate<T1> Update<T1>() where T1 : class => new UpdateImpl<T1>(this);
        public IUpdate<T1> Update<T1>(object dywhere) where T1 : class => new UpdateImpl<T1>(this).WhereDynamic(dywhere);
        public ISelect<T1> Select<T1>() where T1 : class => new Select1<T1>(this);
        public ISelect<T1> Select<T1>(object dywhere) where T1 : class => new Select1<T1>(this).WhereDynamic(dywhere);
        public IDelete<T1> Delete<T1>() where T1 : class => new DeleteImpl<T1>(this);
        public IDelete<T1> Delete<T1>(object dywhere) where T1 : class => new DeleteImpl<T1>(this).WhereDynamic(dywhere);

        public void Transaction(Action handler) => Transaction(IsolationLevel.Unspecified, handler);

        /// <summary>Thread-bound transaction: every call on this instance from the same thread joins it.</summary>
        public void Transaction(IsolationLevel isolationLevel, Action handler)
        {
            if (S.Ambient.Value != null) { handler(); return; }
            using var conn = new MySqlConnection(S.ConnectionString);
            conn.Open();
            using var tx = conn.BeginTransaction(isolationLevel);
            S.Ambient.Value = tx;
            try { handler(); tx.Commit(); }
            catch { tx.Rollback(); throw; }
            finally { S.Ambient.Value = null; }
        }

        /// <summary>
        /// Releases nothing here, whereas FreeSql's Dispose frees its connection pool.
        /// </summary>
        public void Dispose() { }

        /// <summary>A linq2db connection for one operation, inside the explicit, unit-of-work or thread transaction if any.</summary>
        internal DataConnection Open(DbTransaction tx, bool write, CurdType? curd, TableInfo table, int timeout = 0)
        {
            tx ??= (write ? Uow?.GetOrBeginTransaction() : Uow?.Tx) ?? S.Ambient.Value;
            var db = new DataConnection(tx == null ? S.Options : S.Options.UseTransaction(OrmShared.Provider, tx));
            db.AddInterceptor(new AopInterceptor(this, curd, table));
            timeout = timeout > 0 ? timeout : Uow?.Timeout ?? 0;
            if (timeout > 0) db.CommandTimeout = timeout;
            return db;
        }

        internal IQueryable<T> Table<T>(DataConnection db, bool filter) where T : class
        {
            Sync(typeof(T));
            IQueryable<T> q = db.GetTable<T>();
            if (filter)
                foreach (var f in Filters(typeof(T))) q = q.Where((Expression<Func<T, bool>>)f);
            return q;
        }

        /// <summary>The global filters that apply to an entity type, as lambdas over that type.</summary>
        internal IEnumerable<LambdaExpression> Filters(Type t) =>
            S.Filter.Items.ToArray().Where(f => f.Type.IsAssignableFrom(t)).Select(f => X.Retype(f.Where, t));

        /// <summary>Fills ServerTime columns and raises AuditValue for each written column, writing changed values back.</summary>
        internal void Audit(object entity, AuditValueType type)
        {
            foreach (var c in Meta.Of(entity.GetType()).Cols)
            {
                if (type == AuditValueType.Insert ? !c.A.CanInsert : type == AuditValueType.Update && (!c.A.CanUpdate || c.Pk)) continue;
                // like FreeSql: an empty Guid primary key gets a new Guid on insert
                if (type == AuditValueType.Insert && c.Pk && c.P.PropertyType == typeof(Guid) && (Guid)c.P.GetValue(entity) == Guid.Empty)
                    c.P.SetValue(entity, Guid.NewGuid());
                // The client's clock is written into the property here; FreeSql instead puts the
                // database server's time function into the SQL for ServerTime columns.
                if (c.A.ServerTime != DateTimeKind.Unspecified && (Nullable.GetUnderlyingType(c.P.PropertyType) ?? c.P.PropertyType) == typeof(DateTime))
                    c.P.SetValue(entity, c.A.ServerTime == DateTimeKind.Utc ? DateTime.UtcNow : DateTime.Now);
                if (S.Aop.AuditValue == null) continue;
                var e = new AuditValueEventArgs(type, c.Info, c.P, c.P.GetValue(entity), entity);
                S.Aop.AuditValue(this, e);
                if (e.ValueIsChanged) c.P.SetValue(entity, e.Value);
            }
        }

        // ---- table sync (UseAutoSyncStructure): create the table, add missing columns and indexes, once per type ----
        static readonly Dictionary<Type, string> DdlTypes = new()
        {
            [typeof(int)] = "int", [typeof(long)] = "bigint", [typeof(short)] = "smallint", [typeof(byte)] = "tinyint unsigned",
            [typeof(sbyte)] = "tinyint", [typeof(uint)] = "int unsigned", [typeof(ulong)] = "bigint unsigned", [typeof(ushort)] = "smallint unsigned",
            [typeof(double)] = "double", [typeof(float)] = "float", [typeof(DateTime)] = "datetime(3)", [typeof(DateTimeOffset)] = "datetime(3)",
            [typeof(TimeSpan)] = "time", [typeof(byte[])] = "blob", [typeof(bool)] = "bit(1)", [typeof(Guid)] = "char(36)",
        };

        internal void Sync(Type t)
        {
            if (!S.AutoSync || t.Assembly == typeof(FreeSqlOrm).Assembly || S.Synced.ContainsKey(t)) return;
            var m = Meta.Of(t);
            // An entity without a Table attribute is marked synced and gets no table or columns
            // here, whereas FreeSql's auto-sync also creates tables for such classes.
            if (m.A == null || m.A.DisableSyncStructure || m.Cols.Count == 0) { S.Synced[t] = true; return; }
            lock (S.Synced)
            {
                if (S.Synced.ContainsKey(t)) return;
                using var db = new DataConnection(S.Options); // own connection: DDL would commit an open transaction
                var tp = new DataParameter("t", m.Name);
                var have = db.Query<string>("SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @t", tp).ToHashSet(StringComparer.OrdinalIgnoreCase);
                // A table that already exists only gets its missing columns added, and existing
                // columns are left unchanged; FreeSql's sync also alters a column whose type,
                // length or nullability differs from the entity.
                if (have.Count == 0)
                    db.Execute($"CREATE TABLE IF NOT EXISTS `{m.Name}` ({string.Join(", ", m.Cols.Select(c => $"`{c.Name}` {Ddl(m, c)}"))}"
                        + (m.Keys.Count > 0 ? $", PRIMARY KEY ({string.Join(", ", m.Keys.Select(k => $"`{k.Name}`"))})" : "") + ") ENGINE=InnoDB DEFAULT CHARSET=utf8mb4");
                else
                    foreach (var c in m.Cols.Where(c => !have.Contains(c.Name))) db.Execute($"ALTER TABLE `{m.Name}` ADD COLUMN `{c.Name}` {Ddl(m, c)}");
                var indexes = db.Query<string>("SELECT DISTINCT INDEX_NAME FROM information_schema.STATISTICS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @t", tp).ToHashSet(StringComparer.OrdinalIgnoreCase);
                foreach (var ix in t.GetCustomAttributes<IndexAttribute>(true).DistinctBy(i => i.Name))
                {
                    var name = ix.Name.Replace("{tablename}", m.Name);
                    if (indexes.Contains(name)) continue;
                    var cols = ix.Fields.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(f =>
                    {
                        var parts = f.Trim().Split(' ', 2);
                        var c = m.Cols.FirstOrDefault(x => x.P.Name.Equals(parts[0], StringComparison.OrdinalIgnoreCase) || x.Name.Equals(parts[0], StringComparison.OrdinalIgnoreCase));
                        return $"`{c?.Name ?? parts[0]}`" + (parts.Length > 1 ? " " + parts[1] : "");
                    });
                    db.Execute($"CREATE {(ix.IsUnique ? "UNIQUE " : "")}INDEX `{name}` ON `{m.Name}` ({string.Join(", ", cols)})");
                }
                S.Synced[t] = true;
            }
        }

        string Ddl(Meta m, ColMeta c)
        {
            var a = c.A;
            var pt = c.P.PropertyType;
            var t = a.MapType ?? pt;
            t = Nullable.GetUnderlyingType(t) ?? t;
            var e = new ConfigEntityPropertyEventArgs { EntityType = m.Type, Property = c.P, ModifyResult = new ColumnAttribute() };
            // Here the event is raised while building column DDL, and only DbType and nullability
            // are taken from ModifyResult; FreeSql raises it while building the entity mapping,
            // where settings such as Name or IsIgnore also apply.
            S.Aop.ConfigEntityProperty?.Invoke(this, e);
            var type = (string.IsNullOrEmpty(a.DbType) ? null : a.DbType) ?? e.ModifyResult.DbType
                ?? (t == typeof(string) ? (a.StringLength < 0 ? "longtext" : $"varchar({(a.StringLength > 0 ? a.StringLength : 255)})")
                : t == typeof(decimal) ? $"decimal({(a.Precision > 0 ? a.Precision : 10)},{(a.Precision > 0 ? a.Scale : 2)})"
                : t.IsEnum ? "varchar(64)" : DdlTypes.GetValueOrDefault(t, "varchar(255)"));
            var nullable = !c.Pk && (a._isNullable ?? e.ModifyResult._isNullable ?? (!pt.IsValueType || Nullable.GetUnderlyingType(pt) != null));
            return type.Contains("NULL", StringComparison.OrdinalIgnoreCase) ? type : type + (nullable ? " NULL" : " NOT NULL");
        }

        /// <summary>Anonymous object or dictionary → named parameters.</summary>
        internal static DataParameter[] Params(object parms) => parms switch
        {
            null => Array.Empty<DataParameter>(),
            IEnumerable<KeyValuePair<string, object>> d => d.Select(kv => new DataParameter(kv.Key, kv.Value)).ToArray(),
            _ => parms.GetType().GetProperties().Select(p => new DataParameter(p.Name, p.GetValue(parms))).ToArray(),
        };
    }

    /// <summary>Raises CurdBefore (builder operations) and CommandBefore (every command) with the command text.</summary>
    internal sealed class AopInterceptor(FreeSqlOrm orm, CurdType? curd, TableInfo table) : CommandInterceptor
    {
        public override DbCommand CommandInitialized(CommandEventData eventData, DbCommand command)
        {
            if (curd != null)
                orm.S.Aop.CurdBefore?.Invoke(orm, new CurdBeforeEventArgs { CurdType = curd.Value, Table = table, EntityType = table?.Type, Sql = command.CommandText, DbParms = command.Parameters.Cast<DbParameter>().ToArray() });
            orm.S.Aop.CommandBefore?.Invoke(orm, new CommandBeforeEventArgs { Command = command });
            return command;
        }
    }

    internal sealed class CodeFirstImpl(FreeSqlOrm orm) : ICodeFirst
    {
        public bool IsAutoSyncStructure { get => orm.S.AutoSync; set => orm.S.AutoSync = value; }
        public void SyncStructure<TEntity>() => orm.Sync(typeof(TEntity));
    }

    internal sealed class AdoImpl(FreeSqlOrm orm) : IAdo
    {
        public string ConnectionString => orm.S.ConnectionString;
        public int CommandTimeout { get => orm.S.AdoTimeout; set => orm.S.AdoTimeout = value; }

        T Run<T>(Func<DataConnection, T> f)
        {
            using var db = orm.Open(null, orm.Uow != null, null, null, orm.S.AdoTimeout);
            return f(db);
        }

        /// <summary>
        /// commandTimeout is ignored, so the test runs under the Ado CommandTimeout, unlike
        /// FreeSql, which uses the given value.
        /// </summary>
        public bool ExecuteConnectTest(int commandTimeout = 0)
        {
            try { return Convert.ToInt32(ExecuteScalar("SELECT 1")) == 1; }
            catch { return false; }
        }
        public int ExecuteNonQuery(string cmdText, object parms = null) => Run(db => db.Execute(cmdText, FreeSqlOrm.Params(parms)));
        public object ExecuteScalar(string cmdText, object parms = null) => Run(db => db.Execute<object>(cmdText, FreeSqlOrm.Params(parms)));
        public DataTable ExecuteDataTable(string cmdText, object parms = null) => Run(db =>
        {
            using var r = new CommandInfo(db, cmdText, FreeSqlOrm.Params(parms)).ExecuteReader();
            var dt = new DataTable();
            dt.Load(r.Reader);
            return dt;
        });
        public List<T> Query<T>(string cmdText, object parms = null) => Run(db => db.Query<T>(cmdText, FreeSqlOrm.Params(parms)).ToList());
        public T QuerySingle<T>(string cmdText, object parms = null) => Run(db => db.Query<T>(cmdText, FreeSqlOrm.Params(parms)).FirstOrDefault());
        /// <summary>
        /// These Async methods finish the synchronous call before returning and ignore the
        /// cancellation token, unlike FreeSql's, which run asynchronously.
        /// </summary>
        public Task<int> ExecuteNonQueryAsync(string cmdText, object parms = null, CancellationToken cancellationToken = default) => Task.FromResult(ExecuteNonQuery(cmdText, parms));
        public Task<object> ExecuteScalarAsync(string cmdText, object parms = null, CancellationToken cancellationToken = default) => Task.FromResult(ExecuteScalar(cmdText, parms));
        public Task<DataTable> ExecuteDataTableAsync(string cmdText, object parms = null, CancellationToken cancellationToken = default) => Task.FromResult(ExecuteDataTable(cmdText, parms));
        public Task<List<T>> QueryAsync<T>(string cmdText, object parms = null, CancellationToken cancellationToken = default) => Task.FromResult(Query<T>(cmdText, parms));
        public Task<T> QuerySingleAsync<T>(string cmdText, object parms = null, CancellationToken cancellationToken = default) => Task.FromResult(QuerySingle<T>(cmdText, parms));
    }

    /// <summary>One lazily begun transaction; Orm is a scoped instance whose writes (and Ado) join it, reads join it once open.</summary>
    internal sealed class UnitOfWork : IRepositoryUnitOfWork
    {
        readonly FreeSqlOrm root;
        MySqlConnection conn;
        internal readonly int Timeout;
        internal DbTransaction Tx { get; private set; }
        public UnitOfWork(FreeSqlOrm root, int timeoutSeconds) { this.root = root; Timeout = timeoutSeconds; Orm = new FreeSqlOrm(root.S, this); }
        public IFreeSql Orm { get; }
        public IsolationLevel? IsolationLevel { get; set; }

        public DbTransaction GetOrBeginTransaction(bool enabledAutoCommit = true)
        {
            if (Tx == null && enabledAutoCommit)
            {
                conn = new MySqlConnection(root.S.ConnectionString);
                conn.Open();
                Tx = IsolationLevel == null ? conn.BeginTransaction() : conn.BeginTransaction(IsolationLevel.Value);
            }
            return Tx;
        }
        public void Commit() { try { Tx?.Commit(); } finally { End(); } }
        public void Rollback() { try { Tx?.Rollback(); } finally { End(); } }
        void End() { Tx?.Dispose(); conn?.Dispose(); Tx = null; conn = null; }
        public void Dispose() => Rollback();
    }

    // ---- mapping: FreeSql attributes → table/column metadata → linq2db attributes ----
    internal sealed class ColMeta
    {
        public PropertyInfo P; public ColumnAttribute A; public string Name; public bool Pk; public ColumnInfo Info;
    }

    internal sealed class Meta
    {
        public Type Type; public TableAttribute A; public string Name; public List<ColMeta> Cols; public List<ColMeta> Keys; public TableInfo Info;
        static readonly ConcurrentDictionary<Type, Meta> Cache = new();
        public static Meta Of(Type t) => Cache.GetOrAdd(t, Build);

        static Meta Build(Type t)
        {
            var ta = t.GetCustomAttribute<TableAttribute>(true);
            var m = new Meta { Type = t, A = ta, Name = string.IsNullOrEmpty(ta?.Name) ? t.Name : ta.Name };
            m.Info = new TableInfo { Type = t, CsName = t.Name, DbName = m.Name };
            m.Cols = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name).Select(g => g.First())
                .Select(p => (p, a: p.GetCustomAttribute<ColumnAttribute>(true)))
                .Where(x => x.a?.IsIgnore != true && IsScalar(x.p.PropertyType))
                .Select(x => new ColMeta { P = x.p, A = x.a ?? new ColumnAttribute(), Name = string.IsNullOrEmpty(x.a?.Name) ? x.p.Name : x.a.Name })
                .GroupBy(c => c.Name, StringComparer.OrdinalIgnoreCase).Select(g => g.FirstOrDefault(c => c.A.IsPrimary) ?? g.First()) // "ID" beside an inherited "Id": one column
                .ToList();
            m.Keys = m.Cols.Where(c => c.A.IsPrimary).ToList();
            if (m.Keys.Count == 0) m.Keys = m.Cols.Where(c => c.A._isPrimary == null && c.P.Name.Equals("Id", StringComparison.OrdinalIgnoreCase)).ToList();
            foreach (var c in m.Cols) { c.Pk = m.Keys.Contains(c); c.Info = new ColumnInfo { Table = m.Info, CsName = c.P.Name, DbName = c.Name }; }
            return m;
        }

        static bool IsScalar(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid)
                || t == typeof(byte[]) || t == typeof(TimeSpan) || t == typeof(DateTimeOffset);
        }

        public ColMeta Col(string name) => Cols.FirstOrDefault(c => c.P.Name == name)
            ?? Cols.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase) || c.P.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
    }

    internal sealed class AttributeReader : IMetadataReader
    {
        static bool Skip(Type t) => !t.IsClass || t.IsArray || t == typeof(string) || t.Assembly == typeof(AttributeReader).Assembly
            || t.IsDefined(typeof(CompilerGeneratedAttribute), false) || (t.Namespace?.StartsWith("System") ?? false);

        public MappingAttribute[] GetAttributes(Type type) =>
            Skip(type) ? Array.Empty<MappingAttribute>() : new MappingAttribute[] { new LinqToDB.Mapping.TableAttribute(Meta.Of(type).Name) };

        public MappingAttribute[] GetAttributes(Type type, MemberInfo memberInfo)
        {
            if (Skip(type) || memberInfo is not (PropertyInfo or FieldInfo)) return Array.Empty<MappingAttribute>();
            var c = Meta.Of(type).Cols.FirstOrDefault(x => x.P.Name == memberInfo.Name);
            if (c == null) return new MappingAttribute[] { new NotColumnAttribute() };
            var list = new List<MappingAttribute> { new LinqToDB.Mapping.ColumnAttribute(c.Name) { SkipOnInsert = !c.A.CanInsert, SkipOnUpdate = !c.A.CanUpdate } };
            if (c.Pk) list.Add(new PrimaryKeyAttribute());
            var conv = Converter(c);
            if (conv != null) list.Add(new ValueConverterAttribute { ValueConverter = conv });
            return list.ToArray();
        }

        public MemberInfo[] GetDynamicColumns(Type type) => Array.Empty<MemberInfo>();
        public string GetObjectID() => ".FreeSqlStandIn.AttributeReader.";

        /// <summary>Enum without MapType kept as its name (Guid in varchar needs none: MySqlConnector sends it as text).</summary>
        static IValueConverter Converter(ColMeta c)
        {
            var t = c.P.PropertyType;
            var u = Nullable.GetUnderlyingType(t);
            if ((u ?? t).IsEnum && c.A.MapType == null)
                return (IValueConverter)Activator.CreateInstance((u == null ? typeof(EnumName<>) : typeof(EnumNameN<>)).MakeGenericType(u ?? t));
            return null;
        }

        sealed class EnumName<T>() : ValueConverter<T, string>(v => v.ToString(), s => Enum.Parse<T>(s), false) where T : struct, Enum;
        sealed class EnumNameN<T>() : ValueConverter<T?, string>(v => v == null ? null : v.Value.ToString(), s => string.IsNullOrEmpty(s) ? null : Enum.Parse<T>(s), true) where T : struct, Enum;
    }

    /// <summary>Expression helpers: parameter substitution, normalisation for linq2db, values as parameters, raw SQL fragments.</summary>
    internal static class X
    {
        static readonly MethodInfo SqlExpr = typeof(Sql).GetMethod(nameof(Sql.Expr), new[] { typeof(RawSqlString), typeof(object[]) });

        public static Expression Replace(Expression e, IReadOnlyDictionary<ParameterExpression, Expression> map) => new Replacer(map).Visit(e);

        /// <summary>A one-parameter lambda (of an interface or base type) re-bound to the concrete type.</summary>
        public static LambdaExpression Retype(LambdaExpression l, Type t)
        {
            var p = Expression.Parameter(t, l.Parameters[0].Name);
            return Expression.Lambda(Norm(Replace(l.Body, new Dictionary<ParameterExpression, Expression> { [l.Parameters[0]] = p })), p);
        }

        public static Expression Norm(Expression e) => new Normalizer().Visit(e);

        public static bool Uses(Expression e, ParameterExpression p)
        {
            var found = false;
            new Replacer(new Dictionary<ParameterExpression, Expression>(), x => found |= x == p).Visit(e);
            return found;
        }

        /// <summary>A value as a captured field, so linq2db sends it as a command parameter.</summary>
        public static Expression Value(object v, Type t)
        {
            var box = Activator.CreateInstance(typeof(StrongBox<>).MakeGenericType(t), ChangeType(v, t));
            return Expression.Field(Expression.Constant(box), "Value");
        }

        public static object ChangeType(object v, Type t)
        {
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (v == null || t.IsInstanceOfType(v)) return v;
            if (u == typeof(Guid)) return Guid.Parse(v.ToString());
            if (u.IsEnum) return v is string s ? Enum.Parse(u, s) : Enum.ToObject(u, v);
            return Convert.ChangeType(v, u);
        }

        public static IQueryable Call(IQueryable q, string method, LambdaExpression l, Type extra = null) =>
            q.Provider.CreateQuery(Expression.Call(typeof(Queryable), method, extra == null ? new[] { q.ElementType } : new[] { q.ElementType, extra }, q.Expression, Expression.Quote(l)));

        public static Expression Conv(Expression e, Type t) => e.Type == t ? e : Expression.Convert(e, t);

        /// <summary>Raw SQL fragment with ?name / @name placeholders taken from an anonymous object or dictionary.</summary>
        public static Expression Raw(Type t, string sql, object parms)
        {
            var values = FreeSqlOrm.Params(parms).ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase);
            var args = new List<Expression>();
            var fmt = Regex.Replace(sql.Replace("{", "{{").Replace("}", "}}"), @"[?@](\w+)", m =>
            {
                if (!values.TryGetValue(m.Groups[1].Value, out var v)) return m.Value;
                args.Add(Expression.Convert(Value(v, v?.GetType() ?? typeof(object)), typeof(object)));
                return "{" + (args.Count - 1) + "}";
            });
            return Expression.Call(SqlExpr.MakeGenericMethod(t), Expression.Constant(new RawSqlString(fmt)), Expression.NewArrayInit(typeof(object), args));
        }

        /// <summary>Members named by x => x.A, x => new { x.A, x.B } or x => new T { A = .. }.</summary>
        public static List<MemberInfo> Members(LambdaExpression l)
        {
            var b = l.Body is UnaryExpression { NodeType: ExpressionType.Convert } u ? u.Operand : l.Body;
            return b switch
            {
                MemberExpression m => new List<MemberInfo> { m.Member },
                NewExpression n => n.Arguments.OfType<MemberExpression>().Select(a => a.Member).ToList(),
                MemberInitExpression mi => mi.Bindings.Select(x => x.Member).ToList(),
                _ => new List<MemberInfo>(),
            };
        }

        /// <summary>Key predicate for an entity, a key value or a list of them (FreeSql's dywhere).</summary>
        public static LambdaExpression KeyWhere(Type t, object dywhere, IList<MemberInfo> keys = null)
        {
            var p = Expression.Parameter(t, "a");
            var props = keys?.Select(k => t.GetProperty(k.Name)).ToList() ?? Meta.Of(t).Keys.Select(k => k.P).ToList();
            var items = dywhere is IEnumerable e && dywhere is not string ? e.Cast<object>() : new[] { dywhere };
            Expression body = null;
            foreach (var it in items)
            {
                Expression one = null;
                foreach (var k in props)
                {
                    var v = t.IsInstanceOfType(it) ? k.GetValue(it) : props.Count == 1 && it.GetType().GetProperty(k.Name) == null ? it : it.GetType().GetProperty(k.Name)?.GetValue(it);
                    var eq = Expression.Equal(Expression.Property(p, k), Value(v, k.PropertyType));
                    one = one == null ? eq : Expression.AndAlso(one, eq);
                }
                body = body == null ? one : Expression.OrElse(body, one);
            }
            return Expression.Lambda(body ?? Expression.Constant(false), p);
        }

        sealed class Replacer(IReadOnlyDictionary<ParameterExpression, Expression> map, Action<ParameterExpression> seen = null) : ExpressionVisitor
        {
            protected override Expression VisitParameter(ParameterExpression node)
            {
                seen?.Invoke(node);
                return map.TryGetValue(node, out var r) ? r : node;
            }
        }

        /// <summary>Rewrites what linq2db does not read as FreeSql does: interface casts, Guid.Parse(strCol), local Any(p => ..).</summary>
        sealed class Normalizer : ExpressionVisitor
        {
            protected override Expression VisitMember(MemberExpression node)
            {
                var e = Visit(node.Expression);
                while (e is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.TypeAs } u && u.Type.IsAssignableFrom(u.Operand.Type) && u.Operand.Type.IsClass) e = u.Operand;
                if (e != null && node.Member.DeclaringType!.IsInterface && !e.Type.IsInterface)
                {
                    var p = e.Type.GetProperties().FirstOrDefault(x => x.Name == node.Member.Name);
                    if (p != null) return Expression.Property(e, p);
                }
                return node.Update(e);
            }

            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                // localList.Any(p => col.StartsWith(p)) → OR chain over the local values.
                if (node.Method.DeclaringType == typeof(Enumerable) && node.Method.Name == nameof(Enumerable.Any) && node.Arguments.Count == 2
                    && node.Arguments[1] is LambdaExpression l && !HasParameter(node.Arguments[0]))
                {
                    var items = ((IEnumerable)Expression.Lambda(node.Arguments[0]).Compile().DynamicInvoke())?.Cast<object>() ?? Enumerable.Empty<object>();
                    return Visit(items.Select(i => Replace(l.Body, new Dictionary<ParameterExpression, Expression> { [l.Parameters[0]] = Value(i, l.Parameters[0].Type) }))
                        .Aggregate((Expression)Expression.Constant(false), (a, b) => Expression.OrElse(a, b)));
                }
                return base.VisitMethodCall(node);
            }

            // Guid.Parse(varcharColumn) == guid: compare the stored text with the guid's text.
            protected override Expression VisitBinary(BinaryExpression node)
            {
                static Expression Parsed(Expression e) =>
                    (e is UnaryExpression { NodeType: ExpressionType.Convert } u ? u.Operand : e) is MethodCallExpression { Method.Name: nameof(Guid.Parse), Arguments.Count: 1 } m
                    && m.Method.DeclaringType == typeof(Guid) ? m.Arguments[0] : null;
                Expression Text(Expression e) => Expression.Call(Visit(e), e.Type.GetMethod(nameof(ToString), Type.EmptyTypes)!);
                if (node.NodeType is ExpressionType.Equal or ExpressionType.NotEqual)
                {
                    if (Parsed(node.Left) is { } l) return Expression.MakeBinary(node.NodeType, Visit(l), Text(node.Right));
                    if (Parsed(node.Right) is { } r) return Expression.MakeBinary(node.NodeType, Text(node.Left), Visit(r));
                }
                return base.VisitBinary(node);
            }

            static bool HasParameter(Expression e)
            {
                var found = false;
                new Replacer(new Dictionary<ParameterExpression, Expression>(), _ => found = true).Visit(e);
                return found;
            }
        }
    }
}
