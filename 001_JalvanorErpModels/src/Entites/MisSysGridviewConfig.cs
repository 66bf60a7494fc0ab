/*
 * Describes a single column of a saved grid layout: which column it is, its header, width,
 * position, visibility, lock state, formula and display name. DisableSyncStructure stops FreeSql
 * from creating or altering the table from this class. Instances compare by value across all ten
 * properties. The == and != operators and GetHashCode follow the same rule as Equals, so two
 * configs with identical settings are treated as equal in comparisons and hash collections.
 */
namespace Jalvanor.Erp.Models.Entites
{
    using FreeSql.DataAnnotations;
    using System.ComponentModel;
    [Table(DisableSyncStructure = true)]
    public class MisSysGridviewConfig
    {
        public MisSysGridviewConfig()
        {
        }

        /// <summary>
        /// Only tplid, dgvname, columnname, columnheadername and columnindex are required. The
        /// defaults make the column visible, 120 wide, unlocked and without a formula.
        /// </summary>
        public MisSysGridviewConfig(int tplid, string dgvname, string columnname, string columnheadername,
            int columnindex, bool columnvisible = true, int columnwidth = 120, bool islockcol = false, string formula = "", string customcolumnname = "")
        {
            this.TplId = tplid;
            this.ColumnName = columnname;
            this.ColumnHeaderName = columnheadername;
            this.ColumnWidth = columnwidth;
            this.ColumnIndex = columnindex;
            this.ColumnVisible = columnvisible;
            this.IsLockCol = islockcol;
            this.DgvName = dgvname;
            this.Formula = formula;
            // A blank or whitespace-only custom name falls back to the header name. For example, a
            // header of "商品名" with customcolumnname "  " gives CustomColumnName "商品名".
            if (string.IsNullOrWhiteSpace(customcolumnname))
            {
                customcolumnname = columnheadername;
            }
            this.CustomColumnName = customcolumnname;
        }

        /// <summary>
        /// Copies every property from model, and a null model throws. The copy is shallow, but all
        /// the properties are strings or value types.
        /// </summary>
        public MisSysGridviewConfig(MisSysGridviewConfig model)
        {
            this.TplId = model.TplId;
            this.ColumnName = model.ColumnName;
            this.ColumnHeaderName = model.ColumnHeaderName;
            this.ColumnWidth = model.ColumnWidth;
            this.ColumnIndex = model.ColumnIndex;
            this.ColumnVisible = model.ColumnVisible;
            this.IsLockCol = model.IsLockCol;
            this.DgvName = model.DgvName;
            this.Formula = model.Formula;
            // When model's custom name is blank, the header name is written back into model itself
            // before it is copied. Calling this constructor therefore changes its argument.
            if (string.IsNullOrWhiteSpace(model.CustomColumnName))
            {
                model.CustomColumnName = model.ColumnHeaderName;
            }
            this.CustomColumnName = model.CustomColumnName;
        }

        /// <summary>
        /// TplId is the only primary-key column.
        /// </summary>
        [Column(IsPrimary = true)]
        [Description("配置项Id")]
        public virtual int TplId { get; set; }


        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string ColumnName { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string ColumnHeaderName { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public int ColumnWidth { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public int ColumnIndex { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public bool ColumnVisible { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public bool IsLockCol { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string DgvName { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string Formula { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string CustomColumnName { get; set; }

        /// <summary>
        /// Both null checks run before Equals is called, so null == null is true and comparing null
        /// with an instance is false without throwing.
        /// </summary>
        public static bool operator ==(MisSysGridviewConfig left, MisSysGridviewConfig right)
        {
            if (left is null && right is null)
            {
                return true;
            }
            if (left is null || right is null)
            {
                return false;
            }
            return left.Equals(right);
        }

        public static bool operator !=(MisSysGridviewConfig left, MisSysGridviewConfig right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // The as cast returns null for a null argument or any object that is not a
            // MisSysGridviewConfig, so both cases return false.
            var obj1 = obj as MisSysGridviewConfig;
            if (obj1 is null)
            {
                return false;
            }

            // The strings are compared with == (ordinal and case-sensitive), so "Name" and "name"
            // count as different configs.
            return this.TplId == obj1.TplId &&
                this.ColumnName == obj1.ColumnName &&
                this.ColumnHeaderName == obj1.ColumnHeaderName &&
                this.ColumnWidth == obj1.ColumnWidth &&
                this.ColumnIndex == obj1.ColumnIndex &&
                this.ColumnVisible == obj1.ColumnVisible &&
                this.IsLockCol == obj1.IsLockCol &&
                this.DgvName == obj1.DgvName &&
                this.Formula == obj1.Formula &&
                this.CustomColumnName == obj1.CustomColumnName;
        }

        /// <summary>
        /// Combines the same ten properties as Equals, starting from 17*23 and multiplying by 23 at
        /// each step. Null strings contribute 0, and overflow wraps in the default unchecked
        /// context. Because every property is mutable, changing one after the object is stored in a
        /// HashSet or Dictionary changes its hash, and the object will no longer be found.
        /// </summary>
        public override int GetHashCode()
        {
            return (((
                    (((((((17 * 23) + this.TplId.GetHashCode()) * 23 + (this.ColumnName != null ? this.ColumnName.GetHashCode() : 0)) * 23 +
                    (this.ColumnHeaderName != null ? this.ColumnHeaderName.GetHashCode() : 0)) * 23 +
                    this.ColumnWidth.GetHashCode()) * 23 + this.ColumnIndex.GetHashCode()) * 23 +
                    this.ColumnVisible.GetHashCode()) * 23 + this.IsLockCol.GetHashCode()) * 23 +
                    (this.DgvName != null ? this.DgvName.GetHashCode() : 0)) * 23 +
                    (this.Formula != null ? this.Formula.GetHashCode() : 0)) * 23 +
                    (this.CustomColumnName != null ? this.CustomColumnName.GetHashCode() : 0);
        }
    }
}
