/*
 * Combines a locally matched drug record with an optional medical-insurance lookup result,
 * exposing each display field as the first non-blank value of the two. Every such property calls
 * Pick with the Yaojian value first, so the Medical value is used only when the local one is null
 * or whitespace. HasMedical reports whether that fallback source is present.
 */
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 药品信息识别结果的字段取舍模型。
    /// </summary>
    /// <remarks>
    /// 数据源优先级：
    ///   ① 数据库本地匹配（Yaojian）
    ///   ② 医保平台 YPQuery（Medical）
    /// </remarks>
    public class DrugLookupSelection
    {
        /// <summary>
        /// 数据库本地查到的结果（如有）。
        /// </summary>
        public YaojianInfoDto Yaojian { get; set; } = new();

        /// <summary>
        /// 医保平台 YPQuery 查到的结果（如有）。
        /// </summary>
        public MedicalInsuranceLookupResult? Medical { get; set; }

        /// <summary>
        /// 用户在弹窗里选中的字段集合。
        /// </summary>
        public HashSet<string> PickedFields { get; set; } = new();

        /// <summary>
        /// 是否存在医保查询结果。
        /// </summary>
        public bool HasMedical => Medical != null;

        /// <summary>
        /// 取最终的商品名：优先取 Yaojian 的非空值，否则取 Medical。
        /// </summary>
        public string ProductName => Pick(Yaojian.ProductName, Medical?.ProductName);
        public string Aprvno => Pick(Yaojian.ApprovalNumber, Medical?.Aprvno);
        public string GbCode => Pick(Yaojian.DrugCode, Medical?.GbCode);
        public string Dosform => Pick(Yaojian.DosageForm, Medical?.Dosform);
        public string Spec => Pick(Yaojian.Specification, Medical?.Spec);
        public string Factory => Pick(Yaojian.Manufacturer, Medical?.Factory);
        public string Holder => Pick(Yaojian.LicenseHolder, Medical?.Holder);

        private static string Pick(string? preferred, string? fallback)
        {
            // The chosen value is trimmed before it is returned. For example, Yaojian "  " with
            // Medical " 10mg " gives "10mg", and two blank values give an empty string, never
            // null.
            if (!string.IsNullOrWhiteSpace(preferred)) return preferred!.Trim();
            if (!string.IsNullOrWhiteSpace(fallback)) return fallback!.Trim();
            return string.Empty;
        }
    }
}
