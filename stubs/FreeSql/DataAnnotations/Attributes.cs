// Stand-in for FreeSql.DataAnnotations (FreeSql is not served): the mapping attributes the entities carry.
namespace FreeSql.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public string Name { get; set; }
        public bool DisableSyncStructure { get; set; }
    }

    /// <summary>
    /// FreeSql's own ColumnAttribute also has IsIdentity and IsVersion; this stub has neither.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ColumnAttribute : Attribute
    {
        public string Name { get; set; }
        public string DbType { get; set; }
        public bool IsPrimary { get => _isPrimary ?? false; set => _isPrimary = value; }
        internal bool? _isPrimary;
        public bool IsIgnore { get; set; }
        public bool IsNullable { get => _isNullable ?? false; set => _isNullable = value; }
        internal bool? _isNullable;
        public int StringLength { get; set; }
        public Type MapType { get; set; }
        public bool CanInsert { get; set; } = true;
        public bool CanUpdate { get; set; } = true;
        public DateTimeKind ServerTime { get; set; }
        public int Precision { get; set; }
        public int Scale { get; set; }
        public string InsertValueSql { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IndexAttribute : Attribute
    {
        public IndexAttribute(string name, string fields) { Name = name; Fields = fields; }
        public IndexAttribute(string name, string fields, bool isUnique) : this(name, fields) { IsUnique = isUnique; }
        public string Name { get; }
        public string Fields { get; }
        public bool IsUnique { get; set; }
    }
}
