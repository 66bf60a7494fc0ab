/*
 * Maps a store or enterprise record to qwx_store_information without inheriting BaseEntity. Three
 * properties are marked IsPrimary (Id, CorpId and CorpCode), so FreeSql treats the row key as the
 * combination of all three. Strings start empty, CorpId starts as a fresh Guid, State starts at 1
 * and the flags start false.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 门店信息实体
    /// </summary>
    [Table(Name ="qwx_store_information")]
    public class StoreInformation 
    {        
        /// <summary>
        /// 企业唯一标识
        /// </summary>
        [Column(DbType = "varchar(40)", IsPrimary = true, IsNullable = true)]      
        public string Id { get; set; } = string.Empty;       


        /// <summary>
        /// The Guid is stored as a string of up to 40 characters. Guid.NewGuid() gives every new
        /// instance its own value, while Id and CorpCode start empty and must be filled in to tell
        /// rows apart by their key.
        /// </summary>
        [Column(MapType =typeof(string), StringLength=40, IsPrimary =true, IsNullable = true)]
        public Guid CorpId { get; set; } = Guid.NewGuid();

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string CorpName { get; set; }=string.Empty;

        /// <summary>
        /// varchar(11) caps this key part at 11 characters.
        /// </summary>
        [Column(DbType = "varchar(11)", IsPrimary = true, IsNullable = true)]
        public string CorpCode { get; set; }=string.Empty;

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string DoCode { get; set; }=string.Empty;

        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string CorpType { get; set; }=string.Empty;

        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string CorpAttribute { get; set; }=string.Empty;

        /// <summary>
        /// AreaCode is capped at six characters.
        /// </summary>
        [Column(DbType = "varchar(6)", IsNullable = true)]
        public string? AreaCode { get; set; }=string.Empty;

        [Column(DbType = "varchar(128)", IsNullable = true)]
        public string? AreaName { get; set; }=string.Empty;

        [Column(DbType = "varchar(256)", IsNullable = true)]
        public string? Adress { get; set; }=string.Empty;

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string License { get; set; }=string.Empty;

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string? ContactPerson { get; set; }=string.Empty;

        [Column(DbType = "varchar(18)", IsNullable = true)]
        public string? Phone { get; set; }=string.Empty;

        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string? Email { get; set; }=string.Empty;

        [Column(DbType = "text", IsNullable = true)]
        public string? Products { get; set; }=string.Empty;

        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string CorpTypeCode { get; set; }=string.Empty;

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string CorpTypeName { get; set; }=string.Empty;

        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string CocialCreditCode { get; set; }=string.Empty;

        /// <summary>
        /// State is 1 on a new instance; this class gives no names to its values.
        /// </summary>
        [Column(DbType = "int", IsNullable = true)]
        public int State { get; set; } = 1;

        /// <summary>
        /// The tinyint(1) columns store these bools as 0 or 1.
        /// </summary>
        [Column(DbType = "tinyint(1)", IsNullable = true)]
        public bool IsFixedCorp { get; set; } = false;

        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime? YBEndTime { get; set; }   

        [Column(DbType = "tinyint(1)", IsNullable = true)]
        public bool IsHead { get; set; } = false;
    }
}
