/*
 * Pairs one master object with its detail rows, and flattens a sequence of such pairs into an
 * ADO.NET DataSet with a "Master" table, a "Detail" table and a "MasterDetail" relation. Columns
 * come from reflection over public instance properties. GetFilteredProperties picks the
 * properties, CreateDataTable turns them into typed columns, and FillDataRow copies values through
 * the same filter so rows match columns. The schema is built first, rows are added next, and the
 * relation comes last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Jalvanor.Erp.Models
{
    public class OrderInfo<TOrderMain, TOrderList>
    where TOrderMain : class, new()
    where TOrderList : class, new()
    {
        public TOrderMain Main { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new instance can be iterated without a null check unless
        /// someone assigns null.
        /// </summary>
        public List<TOrderList> Details { get; set; } = new List<TOrderList>();
    }

    public static class OrderInfoDataSetExtension
    {
        public static DataSet ToMasterDetailDataSet<TMain, TDetail>(
    this IEnumerable<OrderInfo<TMain, TDetail>> orderInfoList,
    string masterKeyFieldName = "Id",
    string foreignKeyFieldName = "MasterId",
    string[] excludeMainFields = null,    // 排除主表属性
    string[] excludeDetailFields = null    // 排除明细表属性
)
    where TMain : class, new()
    where TDetail : class, new()
        {
            var dataSet = new DataSet();

            // Null or empty input returns a DataSet with no tables at all, so Tables["Master"] on
            // the result is null rather than an empty table.
            if (orderInfoList == null || !orderInfoList.Any())
                return dataSet;

            // 创建表结构（应用字段过滤）
            DataTable mainTable = CreateDataTable<TMain>("Master", excludeMainFields, masterKeyFieldName);
            // CreateDataTable adds a string foreign key column when TDetail has no such property
            // and the name ends in "Id", as the default "MasterId" does. The detail table needs
            // that column one way or the other, because each detail row is assigned to it.
            DataTable detailTable = CreateDataTable<TDetail>("Detail", excludeDetailFields, foreignKeyFieldName);

            // 获取主表主键属性
            var masterKeyProperty = GetKeyProperty<TMain>(masterKeyFieldName);
            // A synthesized foreign key column is retyped to the master key column's type so
            // DataRelation will accept the pair. The tables have no rows yet, so changing DataType
            // is allowed. Example: an int Master.Id turns Detail.MasterId from string into int.
            if (typeof(TDetail).GetProperty(foreignKeyFieldName) == null &&
                detailTable.Columns.Contains(foreignKeyFieldName) &&
                mainTable.Columns.Contains(masterKeyFieldName))
                detailTable.Columns[foreignKeyFieldName].DataType = mainTable.Columns[masterKeyFieldName].DataType;
            // The key property is looked up without regard to excludeMainFields. Excluding the key
            // name still passes this check but leaves Master without the key column, and creating
            // the relation then fails.
            if (masterKeyProperty == null)
                throw new ArgumentException($"在类型 {typeof(TMain).Name} 中找不到主键字段 '{masterKeyFieldName}'");

            // 填充数据
            foreach (var order in orderInfoList)
            {
                if (order.Main == null)
                    continue;

                // 添加主表数据
                DataRow mainRow = mainTable.NewRow();
                FillDataRow(mainRow, order.Main, excludeMainFields);
                mainTable.Rows.Add(mainRow);

                var masterId = masterKeyProperty.GetValue(order.Main);

                // 添加明细表数据
                if (order.Details != null && order.Details.Any())
                {
                    foreach (var detail in order.Details)
                    {
                        DataRow detailRow = detailTable.NewRow();
                        FillDataRow(detailRow, detail, excludeDetailFields);
                        // Written after FillDataRow, so it overrides any value the detail's own
                        // property put in that column. Example: a detail with MasterId 0 under a
                        // master with Id 7 is stored with 7.
                        detailRow[foreignKeyFieldName] = masterId;
                        detailTable.Rows.Add(detailRow);
                    }
                }
            }

            // Both tables have to be in this DataSet before the relation is added, because
            // Relations.Add rejects tables that belong to no DataSet or to another one.
            dataSet.Tables.Add(mainTable);
            dataSet.Tables.Add(detailTable);

            try
            {
                // 创建关系
                DataRelation relation = new DataRelation(
                    "MasterDetail",
                    mainTable.Columns[masterKeyFieldName],
                    detailTable.Columns[foreignKeyFieldName]
                );
                dataSet.Relations.Add(relation);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"创建主子表关系失败: {ex.Message}", ex);
            }

            return dataSet;
        }

        // 创建数据表（添加字段过滤）
        private static DataTable CreateDataTable<T>(string tableName, string[] excludeFields, string keyFieldName = null)
            where T : class, new()
        {
            DataTable table = new DataTable(tableName);

            // 获取属性并应用过滤
            var properties = GetFilteredProperties<T>(excludeFields);

            // 确保明细表存在外键字段
            if (!string.IsNullOrEmpty(keyFieldName) &&
                typeof(T).GetProperty(keyFieldName) == null &&
                tableName == "Detail" &&
                keyFieldName.EndsWith("Id"))
            {
                table.Columns.Add(keyFieldName, typeof(string));
            }

            foreach (PropertyInfo prop in properties)
            {
                Type columnType = GetDataColumnType(prop.PropertyType);
                DataColumn column = new DataColumn(prop.Name, columnType);

                if (IsNullableType(prop.PropertyType))
                {
                    column.AllowDBNull = true;
                }

                table.Columns.Add(column);
            }
            return table;
        }

        // 填充数据行（添加字段过滤）
        private static void FillDataRow<T>(DataRow row, T data, string[] excludeFields)
            where T : class
        {
            if (data == null) return;

            var properties = GetFilteredProperties<T>(excludeFields); // 使用过滤后的属性集合

            foreach (PropertyInfo prop in properties)
            {
                try
                {
                    object value = prop.GetValue(data);

                    // 处理不同类型的值
                    if (value == null)
                    {
                        row[prop.Name] = DBNull.Value;
                    }
                    else if (prop.PropertyType.IsEnum)
                    {
                        // 枚举类型转换为字符串保存
                        row[prop.Name] = value.ToString();
                    }
                    else if (prop.PropertyType == typeof(DateTime?) && value is DateTime)
                    {
                        // 处理可空日期类型
                        DateTime dateValue = (DateTime)value;
                        row[prop.Name] = dateValue;
                    }
                    else
                    {
                        row[prop.Name] = value;
                    }
                }
                catch (Exception ex)
                {
                    // 添加错误处理，避免单个属性问题导致整个转换失败
                    Console.WriteLine($"填充字段 {prop.Name} 时出错: {ex.Message}");
                    // A property whose value can't be read or stored is logged to the console and
                    // written as DBNull, so one bad column does not abort the whole conversion.
                    row[prop.Name] = DBNull.Value;
                }
            }
        }

        // 获取类型的所有属性
        private static PropertyInfo[] GetFilteredProperties<T>(string[] excludeFields)
        {
            // 获取类型的所有属性
            var allProperties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            // 应用排除字段过滤
            if (excludeFields != null && excludeFields.Length > 0)
            {
                allProperties = allProperties
                    .Where(p => !excludeFields.Contains(p.Name))
                    .ToArray();
            }

            // 只保留简单类型和字符串
            allProperties = allProperties
                .Where(p => IsSimpleType(p.PropertyType) && p.CanRead && !p.PropertyType.IsClass || p.PropertyType == typeof(string))
                .ToArray();  // 确保字符串属性被保留

            // The filter above reads as (simple and readable and not a class) or string, because
            // && binds tighter than ||. A string passes by the second branch even though it is a
            // class, an int? or a Guid passes by the first, and a List<string> or any other class
            // is dropped.
            return allProperties;
        }

        // 获取主键属性
        private static PropertyInfo GetKeyProperty<T>(string keyFieldName)
        {
            return typeof(T).GetProperty(keyFieldName, BindingFlags.Public | BindingFlags.Instance);
        }

        // 判断类型是否可用于DataColumn
        private static Type GetDataColumnType(Type propertyType)
        {
            // 处理可空类型
            if (IsNullableType(propertyType))
            {
                propertyType = Nullable.GetUnderlyingType(propertyType);
            }

            // 枚举类型作为字符串存储
            if (propertyType.IsEnum)
                return typeof(string);

            // 简单类型直接支持
            if (IsSimpleType(propertyType))
                return propertyType;

            // 复杂类型存储为字符串
            return typeof(string);
        }

        // 检查是否为可空类型
        private static bool IsNullableType(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        // 检查是否为简单类型
        private static bool IsSimpleType(Type type)
        {
            // decimal, DateTime, TimeSpan and Guid are listed because IsPrimitive is false for
            // them, and any Nullable<T> counts as simple whatever T is.
            return
                type.IsPrimitive ||
                type == typeof(string) ||
                type == typeof(decimal) ||
                type == typeof(DateTime) ||
                type == typeof(TimeSpan) ||
                type == typeof(Guid) ||
                IsNullableType(type);
        }
    }


    /// <summary>
    /// The new Main and Details hide the base members and forward to the base properties, so code
    /// that sees this object as OrderInfo reads the same values.
    /// </summary>
    public class OrderInfoWrapper<TMain, TDetail> : OrderInfo<TMain, TDetail>
    where TMain : class, new()
    where TDetail : class, new()
    {
        public new TMain Main { get => base.Main; set => base.Main = value; }
        public new List<TDetail> Details { get => base.Details; set => base.Details = value; }
        public OrderInfoWrapper() { }

        public OrderInfoWrapper(TMain main, List<TDetail> details)
        {
            Main = main;
            Details = details ?? new List<TDetail>();
        }

        private static T GetPrivateProperty<T>(object obj, string propertyName)
        {
            var prop = obj.GetType().GetProperty(propertyName,
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            return prop != null ? (T)prop.GetValue(obj) : default(T);
        }
    }
}
