// Stand-in for FreeSql (not served): Insert / Update / Delete / InsertOrUpdate / InsertDict builders over linq2db.
using System.Data.Common;
using System.Linq.Expressions;
using System.Reflection;
using FreeSql.Aop;
using FreeSql.Internal.Model;
using LinqToDB;
using LinqToDB.Data;

namespace FreeSql
{
    public interface IInsert<T1> where T1 : class
    {
        IInsert<T1> AppendData(T1 source);
        IInsert<T1> AppendData(IEnumerable<T1> source);
        IInsert<T1> WithTransaction(DbTransaction transaction);
        int ExecuteAffrows();
        Task<int> ExecuteAffrowsAsync(CancellationToken cancellationToken = default);
        long ExecuteIdentity();
        List<T1> ExecuteInserted();
        string ToSql();
    }

    public interface IUpdate<T1> where T1 : class
    {
        IUpdate<T1> WithTransaction(DbTransaction transaction);
        IUpdate<T1> SetSource(T1 source);
        IUpdate<T1> SetSource(IEnumerable<T1> source);
        IUpdate<T1> SetSource(T1 source, Expression<Func<T1, object>> tempPrimarys);
        IUpdate<T1> SetSource(IEnumerable<T1> source, Expression<Func<T1, object>> tempPrimarys);
        IUpdate<T1> UpdateColumns(Expression<Func<T1, object>> columns);
        IUpdate<T1> IgnoreColumns(Expression<Func<T1, object>> columns);
        IUpdate<T1> Set<TMember>(Expression<Func<T1, TMember>> column, TMember value);
        /// <summary>x => x.A + 1 (increment), x => x.A == v, x => new T1 { A = .. }; a bare member is a no-op.</summary>
        IUpdate<T1> Set<TMember>(Expression<Func<T1, TMember>> exp);
        IUpdate<T1> SetIf<TMember>(bool condition, Expression<Func<T1, TMember>> column, TMember value);
        IUpdate<T1> SetIf<TMember>(bool condition, Expression<Func<T1, TMember>> exp);
        IUpdate<T1> SetRaw(string sql, object parms = null);
        IUpdate<T1> Where(Expression<Func<T1, bool>> exp);
        IUpdate<T1> Where(string sql, object parms = null);
        IUpdate<T1> WhereIf(bool condition, Expression<Func<T1, bool>> exp);
        IUpdate<T1> WhereDynamic(object dywhere, bool not = false);
        IUpdate<T1> DisableGlobalFilter(params string[] name);
        int ExecuteAffrows();
        Task<int> ExecuteAffrowsAsync(CancellationToken cancellationToken = default);
    }

    public interface IDelete<T1> where T1 : class
    {
        IDelete<T1> WithTransaction(DbTransaction transaction);
        IDelete<T1> Where(Expression<Func<T1, bool>> exp);
        IDelete<T1> Where(string sql, object parms = null);
        IDelete<T1> WhereIf(bool condition, Expression<Func<T1, bool>> exp);
        IDelete<T1> WhereDynamic(object dywhere, bool not = false);
        IDelete<T1> DisableGlobalFilter(params string[] name);
        int ExecuteAffrows();
        Task<int> ExecuteAffrowsAsync(CancellationToken cancellationToken = default);
    }

    public interface IInsertOrUpdate<T1> where T1 : class
    {
        IInsertOrUpdate<T1> SetSource(T1 source);
        IInsertOrUpdate<T1> SetSource(T1 source, Expression<Func<T1, object>> tempPrimarys);
        IInsertOrUpdate<T1> SetSource(IEnumerable<T1> source);
        IInsertOrUpdate<T1> SetSource(IEnumerable<T1> source, Expression<Func<T1, object>> tempPrimarys);
        IInsertOrUpdate<T1> IfExistsDoNothing();
        IInsertOrUpdate<T1> WithTransaction(DbTransaction transaction);
        int ExecuteAffrows();
        Task<int> ExecuteAffrowsAsync(CancellationToken cancellationToken = default);
    }

    public interface IInsertDict
    {
        IInsertDict AsTable(string tableName);
        IInsertDict WithTransaction(DbTransaction transaction);
        int ExecuteAffrows();
        Task<int> ExecuteAffrowsAsync(CancellationToken cancellationToken = default);
    }

    internal sealed class InsertImpl<T1>(FreeSqlOrm orm, IEnumerable<T1> source) : IInsert<T1> where T1 : class
    {
        readonly List<T1> rows = source.Where(r => r != null).ToList();
        DbTransaction tx;
        public IInsert<T1> AppendData(T1 source) { rows.Add(source); return this; }
        public IInsert<T1> AppendData(IEnumerable<T1> source) { rows.AddRange(source); return this; }
        public IInsert<T1> WithTransaction(DbTransaction transaction) { tx = transaction; return this; }

        T Run<T>(Func<DataConnection, T1, T> insert, Func<IEnumerable<T>, T> total)
        {
            if (rows.Count == 0) return total(Enumerable.Empty<T>());
            orm.Sync(typeof(T1));
            using var db = orm.Open(tx, true, CurdType.Insert, Meta.Of(typeof(T1)).Info);
            // FreeSql sends the rows as one batched multi-row INSERT, while this stub inserts each
            // row with its own statement, audits each row just before it, and sums the counts.
            return total(rows.Select(r => { orm.Audit(r, AuditValueType.Insert); return insert(db, r); }).ToList());
        }
        public int ExecuteAffrows() => Run((db, r) => db.Insert(r), n => n.Sum());
        /// <summary>
        /// FreeSql runs this insert asynchronously, while this stub runs it synchronously on the
        /// calling thread, ignores the cancellation token and returns an already completed task.
        /// </summary>
        public Task<int> ExecuteAffrowsAsync(CancellationToken cancellationToken = default) => Task.FromResult(ExecuteAffrows());
        public long ExecuteIdentity() => Run((db, r) => Convert.ToInt64(db.InsertWithIdentity(r) ?? 0L), n => n.LastOrDefault());
        public List<T1> ExecuteInserted() { ExecuteAffrows(); return rows; }
        /// <summary>
        /// FreeSql returns the INSERT statement text here, while this stub builds no SQL and throws
        /// NotSupportedException on every call.
        /// </summary>
        public string ToSql() => throw new NotSupportedException("FreeSql stand-in: IInsert.ToSql is not provided.");
    }

    /// <summary>Shared by Update and Delete: WHERE list (explicit, dywhere, raw) and the global filters.</summary>
    internal abstract class WriteBase<TSelf, T1> where T1 : class where TSelf : class
    {
        protected readonly FreeSqlOrm orm;
        protected readonly List<Expression<Func<T1, bool>>> wheres = new();
        protected DbTransaction tx;
        protected bool noFilter;
        protected WriteBase(FreeSqlOrm orm) { this.orm = orm; }
        protected TSelf Self => this as TSelf;

        public TSelf WithTransaction(DbTransaction transaction) { tx = transaction; return Self; }
        public TSelf Where(Expression<Func<T1, bool>> exp) { wheres.Add((Expression<Func<T1, bool>>)X.Retype(exp, typeof(T1))); return Self; }
        public TSelf Where(string sql, object parms = null)
        {
            var p = Expression.Parameter(typeof(T1));
            wheres.Add(Expression.Lambda<Func<T1, bool>>(X.Raw(typeof(bool), sql, parms), p));
            return Self;
        }
        public TSelf WhereIf(bool condition, Expression<Func<T1, bool>> exp) => condition ? Where(exp) : Self;
        public TSelf WhereDynamic(object dywhere, bool not = false)
        {
            var l = X.KeyWhere(typeof(T1), dywhere);
            wheres.Add(Expression.Lambda<Func<T1, bool>>(not ? Expression.Not(l.Body) : l.Body, l.Parameters));
            return Self;
        }
        /// <summary>
        /// FreeSql turns off only the named filters, and all of them when none is named, while this
        /// stub ignores the names and turns off every global filter for the statement.
        /// </summary>
        public TSelf DisableGlobalFilter(params string[] name) { noFilter = true; return Self; }

        protected int Run(CurdType curd, Func<DataConnection, IQueryable<T1>, int> f)
        {
            orm.Sync(typeof(T1));
            using var db = orm.Open(tx, true, curd, Meta.Of(typeof(T1)).Info);
            return f(db, wheres.Aggregate(orm.Table<T1>(db, !noFilter), (q, w) => q.Where(w)));
        }
    }

    internal sealed class DeleteImpl<T1>(FreeSqlOrm orm) : WriteBase<IDelete<T1>, T1>(orm), IDelete<T1> where T1 : class
    {
        /// <summary>As FreeSql: without a WHERE nothing is deleted.</summary>
        public int ExecuteAffrows() => wheres.Count == 0 ? 0 : Run(CurdType.Delete, (db, q) => q.Delete());
        /// <summary>
        /// Unlike FreeSql, this runs the delete synchronously and ignores the cancellation token.
        /// </summary>
        public Task<int> ExecuteAffrowsAsync(CancellationToken cancellationToken = default) => Task.FromResult(ExecuteAffrows());
    }

    internal sealed class UpdateImpl<T1>(FreeSqlOrm orm) : WriteBase<IUpdate<T1>, T1>(orm), IUpdate<T1> where T1 : class
    {
        readonly List<T1> sources = new();
        internal List<MemberInfo> keys;
        internal bool audit = true;
        List<MemberInfo> only;
        readonly HashSet<string> ignore = new();
        readonly Dictionary<string, (PropertyInfo P, LambdaExpression Value)> sets = new();

        public IUpdate<T1> SetSource(T1 source) => SetSource(new[] { source }, null);
        public IUpdate<T1> SetSource(IEnumerable<T1> source) => SetSource(source, null);
        public IUpdate<T1> SetSource(T1 source, Expression<Func<T1, object>> tempPrimarys) => SetSource(new[] { source }, tempPrimarys);
        public IUpdate<T1> SetSource(IEnumerable<T1> source, Expression<Func<T1, object>> tempPrimarys)
        {
            sources.AddRange(source.Where(s => s != null));
            if (tempPrimarys != null) keys = X.Members(tempPrimarys);
            return this;
        }
        public IUpdate<T1> UpdateColumns(Expression<Func<T1, object>> columns) { only = X.Members(columns); return this; }
        public IUpdate<T1> IgnoreColumns(Expression<Func<T1, object>> columns) { ignore.UnionWith(X.Members(columns).Select(m => m.Name)); return this; }

        void Add(MemberInfo m, LambdaExpression value)
        {
            var p = typeof(T1).GetProperties().First(x => x.Name == m.Name);
            sets[p.Name] = (p, Expression.Lambda(X.Conv(value.Body, p.PropertyType), value.Parameters));
        }
        public IUpdate<T1> Set<TMember>(Expression<Func<T1, TMember>> column, TMember value)
        {
            var m = X.Members(column).Single();
            Add(m, Expression.Lambda(X.Value(value, typeof(TMember)), column.Parameters));
            return this;
        }
        public IUpdate<T1> Set<TMember>(Expression<Func<T1, TMember>> exp)
        {
            var l = X.Retype(exp, typeof(T1));
            var body = l.Body is UnaryExpression { NodeType: ExpressionType.Convert } u ? u.Operand : l.Body;
            switch (body)
            {
                case MemberInitExpression mi:
                    foreach (var b in mi.Bindings.OfType<MemberAssignment>()) Add(b.Member, Expression.Lambda(b.Expression, l.Parameters));
                    break;
                case BinaryExpression { NodeType: ExpressionType.Equal, Left: MemberExpression m } eq:
                    Add(m.Member, Expression.Lambda(eq.Right, l.Parameters));
                    break;
                case BinaryExpression bin when Target(bin) is MemberExpression m:
                    // FreeSql increment form: Col = IFNULL(Col, 0) + n.
                    var zero = m.Type == typeof(string) ? (Expression)Expression.Constant("") : Expression.Default(Nullable.GetUnderlyingType(m.Type) ?? m.Type);
                    var safe = m.Type == typeof(string) || Nullable.GetUnderlyingType(m.Type) != null ? X.Conv(Expression.Coalesce(m, zero), m.Type) : m;
                    Add(m.Member, Expression.Lambda(bin.Update(bin.Left == m ? safe : X.Conv(safe, bin.Left.Type), bin.Conversion, bin.Right), l.Parameters));
                    break;
            }
            return this;
        }
        static Expression Target(BinaryExpression b) => b.Left is UnaryExpression { NodeType: ExpressionType.Convert } u ? u.Operand : b.Left;
        public IUpdate<T1> SetIf<TMember>(bool condition, Expression<Func<T1, TMember>> column, TMember value) => condition ? Set(column, value) : this;
        public IUpdate<T1> SetIf<TMember>(bool condition, Expression<Func<T1, TMember>> exp) => condition ? Set(exp) : this;
        /// <summary>"Col = raw expression"</summary>
        public IUpdate<T1> SetRaw(string sql, object parms = null)
        {
            // FreeSql appends the raw text to the SET clause as given, while this stub accepts a
            // single "Col = expression", splits it at the first '=' and maps the left side to one
            // property, so a text holding several assignments is not taken as FreeSql takes it.
            var i = sql.IndexOf('=');
            var c = Meta.Of(typeof(T1)).Col(sql[..i].Trim().Trim('`'));
            Add(c.P, Expression.Lambda(X.Raw(c.P.PropertyType, sql[(i + 1)..], parms), Expression.Parameter(typeof(T1))));
            return this;
        }

        Expression<Func<T1, T1>> Setter(T1 src)
        {
            var p = Expression.Parameter(typeof(T1), "x");
            var binds = new Dictionary<string, MemberBinding>();
            if (src != null)
                foreach (var c in Meta.Of(typeof(T1)).Cols)
                    if (c.A.CanUpdate && !c.Pk && keys?.Any(k => k.Name == c.P.Name) != true && (only == null || only.Any(o => o.Name == c.P.Name)) && !ignore.Contains(c.P.Name))
                        binds[c.P.Name] = Expression.Bind(c.P, X.Value(c.P.GetValue(src), c.P.PropertyType));
            foreach (var (name, (prop, value)) in sets)
                binds[name] = Expression.Bind(prop, X.Replace(value.Body, new Dictionary<ParameterExpression, Expression> { [value.Parameters[0]] = p }));
            return Expression.Lambda<Func<T1, T1>>(Expression.MemberInit(Expression.New(typeof(T1)), binds.Values), p);
        }

        /// <summary>As FreeSql: without a source or a WHERE nothing is updated. Sources are matched by key (or the temporary key), one statement each.</summary>
        public int ExecuteAffrows()
        {
            if (sources.Count == 0)
                return wheres.Count == 0 || sets.Count == 0 ? 0 : Run(CurdType.Update, (db, q) => q.Update(Setter(null)));
            return Run(CurdType.Update, (db, q) => sources.Sum(s =>
            {
                if (audit) orm.Audit(s, AuditValueType.Update);
                return q.Where((Expression<Func<T1, bool>>)X.KeyWhere(typeof(T1), s, keys)).Update(Setter(s));
            }));
        }
        /// <summary>
        /// Unlike FreeSql, this runs the update synchronously and ignores the cancellation token.
        /// </summary>
        public Task<int> ExecuteAffrowsAsync(CancellationToken cancellationToken = default) => Task.FromResult(ExecuteAffrows());
    }

    internal sealed class InsertOrUpdateImpl<T1>(FreeSqlOrm orm) : IInsertOrUpdate<T1> where T1 : class
    {
        readonly List<T1> sources = new();
        List<MemberInfo> keys;
        bool doNothing;
        DbTransaction tx;
        public IInsertOrUpdate<T1> SetSource(T1 source) => SetSource(new[] { source }, null);
        public IInsertOrUpdate<T1> SetSource(T1 source, Expression<Func<T1, object>> tempPrimarys) => SetSource(new[] { source }, tempPrimarys);
        public IInsertOrUpdate<T1> SetSource(IEnumerable<T1> source) => SetSource(source, null);
        public IInsertOrUpdate<T1> SetSource(IEnumerable<T1> source, Expression<Func<T1, object>> tempPrimarys)
        {
            sources.AddRange(source.Where(s => s != null));
            if (tempPrimarys != null) keys = X.Members(tempPrimarys);
            return this;
        }
        public IInsertOrUpdate<T1> IfExistsDoNothing() { doNothing = true; return this; }
        public IInsertOrUpdate<T1> WithTransaction(DbTransaction transaction) { tx = transaction; return this; }

        /// <summary>Per row: update the row with the same key (primary or temporary) if there is one, else insert it.</summary>
        public int ExecuteAffrows()
        {
            if (sources.Count == 0) return 0;
            orm.Sync(typeof(T1));
            using var db = orm.Open(tx, true, CurdType.InsertOrUpdate, Meta.Of(typeof(T1)).Info);
            var n = 0;
            foreach (var s in sources)
            {
                orm.Audit(s, AuditValueType.InsertOrUpdate);
                // FreeSql sends one upsert statement in the database's own form, such as MySQL's
                // ON DUPLICATE KEY UPDATE, while this stub first queries for a row with the same
                // key and then runs a separate insert or update for each source.
                var match = db.GetTable<T1>().Where((Expression<Func<T1, bool>>)X.KeyWhere(typeof(T1), s, keys));
                if (!match.Any()) n += db.Insert(s);
                else if (!doNothing) n += new UpdateImpl<T1>(orm) { keys = keys, audit = false }.SetSource(s).WithTransaction(db.Transaction).DisableGlobalFilter().ExecuteAffrows();
            }
            return n;
        }
        /// <summary>
        /// Unlike FreeSql, this runs synchronously and ignores the cancellation token.
        /// </summary>
        public Task<int> ExecuteAffrowsAsync(CancellationToken cancellationToken = default) => Task.FromResult(ExecuteAffrows());
    }

    internal sealed class InsertDictImpl(FreeSqlOrm orm, Dictionary<string, object> source) : IInsertDict
    {
        string table;
        DbTransaction tx;
        public IInsertDict AsTable(string tableName) { table = tableName; return this; }
        public IInsertDict WithTransaction(DbTransaction transaction) { tx = transaction; return this; }
        public int ExecuteAffrows()
        {
            using var db = orm.Open(tx, true, CurdType.Insert, new TableInfo { DbName = table, CsName = table });
            var keys = source.Keys.ToList();
            // FreeSql quotes table and column names in the form the configured database provider
            // uses, while this stub always quotes them with MySQL backticks.
            return db.Execute($"INSERT INTO `{table}` ({string.Join(", ", keys.Select(k => $"`{k}`"))}) VALUES ({string.Join(", ", keys.Select((k, i) => "@p" + i))})",
                keys.Select((k, i) => new DataParameter("p" + i, source[k])).ToArray());
        }
        /// <summary>
        /// Unlike FreeSql, this runs the insert synchronously and ignores the cancellation token.
        /// </summary>
        public Task<int> ExecuteAffrowsAsync(CancellationToken cancellationToken = default) => Task.FromResult(ExecuteAffrows());
    }
}
