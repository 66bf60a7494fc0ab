/*
 * Maps one numbered cash register with its company code, bound machine, on/off state and creation
 * time.
 */
using System;
using FreeSql.DataAnnotations;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 收银机编号
/// </summary>
public class PosCashregisterEntity
{
    /// <summary>
    /// On insert FreeSql writes this SQL as the key value, so an empty table gives 1 and a table
    /// whose highest ID is 7 gives 8.
    /// </summary>
    [Column(DbType = "int", IsPrimary = true, InsertValueSql = "IFNULL(MAX(ID), 0) + 1 ", IsNullable = true)]
    public int ID { get; set; }
    [Column(DbType = "varchar(11)", IsNullable = true)]
    public string CashNo { get; set; }
    [Column(DbType = "varchar(40)", IsNullable = true)]
    public string CorpCode { get; set; } = string.Empty;
    /// <summary>
    /// 业务操作机器的全局唯一标识
    /// </summary>
    [Column(DbType = "varchar(64)", IsNullable = true)]
    public string MachineGuid { get; set; } = string.Empty;
    /// <summary>
    /// 收银机状态:1启用;0停用
    /// </summary>
    public int State { get; set; } =1;
    /// <summary>
    /// 创建时间
    /// </summary>
    public DateTime? CreateTime { get; set; } = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
}
