/*
 * Two DTOs for a saved traditional Chinese medicine formula and its herb lines. The lines refer
 * back to their formula through the string FormulaId rather than a navigation property. Items and
 * ItemCount are ignored columns, so they have to be filled in by whatever query returns the
 * formula.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// DisableSyncStructure keeps FreeSql's code-first sync from creating or altering a table from
    /// this class.
    /// </summary>
    [FreeSql.DataAnnotations.Table(DisableSyncStructure = true)]
    public class TcmFormulaDto : BaseDto
    {
        public string FormulaName { get; set; } = string.Empty;

        public string BuyerName { get; set; } = string.Empty;

        /// <summary>
        /// A bool, so only two gender values can be stored.
        /// </summary>
        public bool BuyerGender { get; set; }

        public int BuyerAge { get; set; }

        public string BuyerIdNo { get; set; } = string.Empty;

        public string BuyerPhone { get; set; } = string.Empty;

        public string MemberId { get; set; } = string.Empty;

        public string DoctorName { get; set; } = string.Empty;

        public string HospitalName { get; set; } = string.Empty;

        public string Diagnosis { get; set; } = string.Empty;

        public string ReviewPharmacist { get; set; } = string.Empty;

        public string DispensePharmacist { get; set; } = string.Empty;

        /// <summary>
        /// Starts at 1, so a new formula never begins with zero doses.
        /// </summary>
        public int DefaultDoseCount { get; set; } = 1;

        public string DecoctMethod { get; set; } = string.Empty;

        public string Remark { get; set; } = string.Empty;

        /// <summary>
        /// Starts at 0 and stays there unless something increments it.
        /// </summary>
        public int UsageCount { get; set; }

        /// <summary>
        /// Stays null until a use is recorded.
        /// </summary>
        public DateTime? LastUsedTime { get; set; }

        /// <summary>
        /// 处方明细（非数据库字段，用于查询返回）
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public List<TcmFormulaItemDto> Items { get; set; } = new List<TcmFormulaItemDto>();

        /// <summary>
        /// 处方明细条数（非数据库字段，用于列表显示）
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public int ItemCount { get; set; }
    }
    /// <summary>
    /// 处方药材明细Dto
    /// </summary>
    [FreeSql.DataAnnotations.Table(DisableSyncStructure = true)]
    public class TcmFormulaItemDto : BaseDto
    {
        /// <summary>
        /// Empty by default, so an item is tied to no formula until this is set to the owning
        /// formula's id.
        /// </summary>
        public string FormulaId { get; set; } = string.Empty;

        public string GoodCode { get; set; } = string.Empty;

        public string GoodName { get; set; } = string.Empty;

        public string Spec { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to 1 rather than 0, so a line created without a quantity still counts one unit
        /// per dose.
        /// </summary>
        public int PerDoseQuantity { get; set; } = 1;

        public string Unit { get; set; } = string.Empty;

        public string DecoctNote { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to 0, so items that never get a SortIndex all tie when sorted.
        /// </summary>
        public int SortIndex { get; set; }

        public string Remark { get; set; } = string.Empty;
    }
}
