/*
 * Plain data holder for one named column value: an integer ID, a comment, and the column's name,
 * value and type. Each property stores exactly what is assigned, with no validation or conversion.
 */
namespace Jalvanor.Erp.Windows.Busi.YBAuxiliary.Busi.Entity
{
    public class JXC_S_DataParam
    {
        /// <summary>
        /// Until set, ID is 0 and every string field is null.
        /// </summary>
        private int _id;
        private string _comment;
        private string _columnname;
        private string _columnvalue;
        /// <summary>
        /// Kept as free text; nothing here checks that ColumnValue matches this type.
        /// </summary>
        private string _columntype;
        public int ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        public string Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                _comment = value;
            }
        }
        public string ColumnName
        {
            get
            {
                return _columnname;
            }
            set
            {
                _columnname = value;
            }
        }
        /// <summary>
        /// The value is always held as a string, whatever ColumnType says, so any parsing is up to
        /// the reader.
        /// </summary>
        public string ColumnValue
        {
            get
            {
                return _columnvalue;
            }
            set
            {
                _columnvalue = value;
            }
        }
        public string ColumnType
        {
            get
            {
                return _columntype;
            }
            set
            {
                _columntype = value;
            }
        }
    }
}
