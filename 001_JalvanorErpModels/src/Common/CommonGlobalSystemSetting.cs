/*
 * Exposes a list of system parameter rows (DataParamDto) as typed properties. Each property looks
 * up its row by a code constant and parses the row's text Value according to the row's
 * ValueDataType; on set it writes text back into the same row. Reads go through GetDataParam and
 * then GetValue<T>. Writes go through GetDataParam and then SetValue<T>, which sets IsValueChanged
 * on the row, so a caller holding the same list can tell which rows were edited. A row that is
 * missing, untyped or unparsable reads as its type's default, and setting a property whose row is
 * missing does nothing. A few auto-properties live outside the list, and the three interval
 * properties never read below 60.
 */
namespace Jalvanor.Erp.Models.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Jalvanor.Erp.Models.Common.Definitions;
    using Jalvanor.Erp.Models.Dtos;

    /// <summary>
    /// Keeps almost no settings of its own. State lives in the DataParamDto objects of DataParams,
    /// and every list-backed getter searches that list afresh. So two instances built over the same
    /// list see each other's writes, and edits made to the list or its rows from outside show up on
    /// the next read without rebuilding anything.
    /// </summary>
    public class CommonGlobalSystemSetting
    {

        /// <summary>
        /// Not null after construction: the initialiser and both constructors give it a list. The
        /// private setter stops other code from swapping the list, but callers can still add,
        /// remove or edit its rows, and every property reflects those edits on its next access.
        /// </summary>
        public List<DataParamDto> DataParams { get; private set; } = new List<DataParamDto>();


        //企业编码码长，系统登录配置导入：选使用监管码后，供应商编码码长
        public int SupplierCodeLen { get; set; } = 6;

        //修改交易开始时间，限制只能N月内修改
        public int StartDateTimeDiffMonth { get; set; } = 3;

        /// <summary>
        /// Leaves DataParams as an empty list. Every list-backed getter then returns its type's
        /// default (false, 0, a null string, DateTime.MinValue, and 60 for the interval
        /// properties), and every list-backed setter returns without storing anything.
        /// </summary>
        public CommonGlobalSystemSetting() { }
        /// <summary>
        /// Stores the passed list reference instead of copying it. SetValue therefore edits the
        /// caller's own DataParamDto objects, and the caller can read IsValueChanged straight off
        /// its list afterwards. A null argument behaves like the parameterless constructor.
        /// </summary>
        public CommonGlobalSystemSetting(List<DataParamDto> dataParams)
        {

            // 兜底：防止传入 null



            this.DataParams = dataParams ?? new List<DataParamDto>();


        }

        /// <summary>
        /// Returns the first row whose Code equals the given code, using ordinal, case-sensitive
        /// string equality, or null when nothing matches. If two rows share a code, the properties
        /// only ever read and write the first one.
        /// </summary>
        private DataParamDto GetDataParam(string code)
        {
            // A blank or whitespace-only code returns null at once, without scanning the list.
            if (string.IsNullOrWhiteSpace(code))
            {
                return null;
            }
            // A linear scan on every call: each property get or set walks the list from the start,
            // so the cost of an access grows with the number of rows.
            return DataParams.FirstOrDefault(p => p.Code == code);

        }

        // 泛型类型校验+解析（安全版）
        private T GetValue<T>(DataParamDto param)
        {
            // Converts the row's text to T only when the row's ValueDataType agrees with T, and
            // otherwise yields default(T) instead of attempting a conversion. For example, a row
            // typed "int" holding "1" read as bool gives false, because the bool branch needs
            // "bool" in the type. The checks run in a fixed order: null row, blank type, blank
            // value, then one branch per supported T.
            try
            {
                // A missing row reaches this point because the property getters pass
                // GetDataParam's null result straight in. It reads as false, 0, 0.0, null or
                // DateTime.MinValue, depending on T.
                if (param == null)
                {
                    return default;
                }

                // An untyped row reads as default even when Value holds text. This runs before the
                // blank-value check, so a string property over an untyped row yields null rather
                // than its stored text.
                if (string.IsNullOrWhiteSpace(param.ValueDataType))
                {
                    return default;
                }

                // Catches blank text before any parser sees it. For every T except string this
                // maps blank to default, so an int row holding "" or "   " reads 0.
                if (string.IsNullOrWhiteSpace(param.Value))
                {
                    // 字符串类型可返回空串，其他类型返回默认值

                    if (typeof(T) == typeof(string))
                    {
                        // Returns Value exactly as stored, whatever the ValueDataType (as long as
                        // it is not blank). A string property can therefore read back null (Value
                        // null), "" or a run of spaces, with no trimming.
                        return (T)(object)param.Value;
                    }

                    return default;
                }

                // 字符串类型特殊处理
                if (param.ValueDataType.ToLower() == "string" && typeof(T) == typeof(string))
                {
                    return (T)(object)param.Value.ToString();
                }

                // 数值类型安全转换
                if (param.ValueDataType.ToLower().Contains("int") && typeof(T) == typeof(int))
                {
                    return int.TryParse(param.Value, out var v) ? (T)(object)int.Parse(param.Value) : default;
                }

                // After trimming, bool.TryParse accepts "true" or "false" in any letter case. Then
                // "1" or "yes" give true, and "0" or "no" give false. Any other text, such as "Y",
                // "on" or "2", falls through to false.
                if (param.ValueDataType.ToLower().Contains("bool") && typeof(T) == typeof(bool))
                {
                    // Trimming lets " True " and " yes " match the checks below.
                    var boolVal = param.Value?.Trim() ?? "";
                    if (bool.TryParse(boolVal, out var parseResult)) { return (T)(object)parseResult; }
                    // "1" and "0" are compared exactly, so "01" or "1.0" fall through to false,
                    // while "yes" and "no" ignore case.
                    if (boolVal == "1" || boolVal.Equals("yes", StringComparison.OrdinalIgnoreCase)) return (T)(object)true;
                    if (boolVal == "0" || boolVal.Equals("no", StringComparison.OrdinalIgnoreCase)) return (T)(object)false;
                    return default;
                }
                // float.TryParse uses the current culture's number format, so the same text can
                // read differently on machines with different decimal and group separators.
                // Exponent text is accepted, e.g. "1e3" reads 1000.
                if (param.ValueDataType.ToLower().Contains("float") && typeof(T) == typeof(float))
                {
                    return float.TryParse(param.Value, out var v) ? (T)(object)float.Parse(param.Value) : default;
                }

                // decimal.TryParse uses the current culture and does not accept exponent text, so
                // "1e3" reads 0. "12.50" reads 12.50m, keeping its two-digit scale, and that scale
                // comes back out as text when SetValue compares or writes it.
                if (param.ValueDataType.ToLower().Contains("decimal") && typeof(T) == typeof(decimal))
                {
                    return decimal.TryParse(param.Value, out var v) ? (T)(object)decimal.Parse(param.Value) : default;
                }

                // Any type containing "date", such as "date" or "datetime", qualifies, but "time"
                // alone does not. Text holding only a date parses to midnight on that date;
                // unparsable text reads DateTime.MinValue.
                if (param.ValueDataType.ToLower().Contains("date") && typeof(T) == typeof(DateTime))
                {
                    return DateTime.TryParse(param.Value, out var v) ? (T)(object)DateTime.Parse(param.Value) : default;
                }

                // Reached when T has no branch (a long, for instance) or when the row's type does
                // not name T's kind. For example, a bool property over a row typed "string"
                // holding "True" reads false here.
                return default;
            }
            catch
            {
                // Swallows any exception from the checks or parsing, so reading a property does
                // not throw from here. Callers cannot tell a failure apart from a stored default.
                return default;
            }
        }

        /// <summary>
        /// Writes a value back as text, after guard checks, and sets IsValueChanged only when an
        /// assignment completes. Unlike GetValue it does not refuse a type mismatch: any non-null
        /// value on a typed row gets stored. That means a row's text can end up unreadable by its
        /// own getter.
        /// </summary>
        private void SetValue<T>(DataParamDto param, T value)
        {
            // No row, nothing to write, and IsValueChanged is left untouched.
            if (param == null)
            {
                return;
            }

            // An untyped row is left alone, in line with GetValue, which reads such a row as
            // default whatever it holds.
            if (string.IsNullOrWhiteSpace(param.ValueDataType))
            {
                return;
            }

            // Null onto null is a no-op, so assigning null to a string property whose row has a
            // null Value does not flag the row.
            if (param.Value == null && value == null)
            {
                return;
            }

            // Skips the write when the value's default ToString already equals the stored text,
            // e.g. setting an int to 5 over "5". The comparison is plain text, though: setting
            // true over a stored "1" compares "True" with "1", so the row is rewritten as "True"
            // and flagged.
            if (value != null && param.Value == value.ToString())
            {
                return;
            }


            try
            {
                // 类型校验
                if (value == null)
                {
                    // Null from a string property is stored as "" rather than null, and the row is
                    // flagged. A row already holding "" is flagged too, because the early exits
                    // above only catch a null Value or identical text.
                    param.Value = string.Empty;
                }
                else if (param.ValueDataType.ToLower() == "string" && typeof(T) == typeof(string))
                {
                    // String values are stored as given, leading and trailing spaces included, and
                    // GetValue returns them unchanged.
                    param.Value = value.ToString();
                }
                else if (param.ValueDataType.ToLower().Contains("int") && typeof(T) == typeof(int))
                {
                    // The int, bool, float and decimal branches all store value.ToString() under
                    // the current culture: 5 becomes "5", true becomes "True", 12.50m becomes
                    // "12.50".
                    param.Value = value.ToString();
                }
                else if (param.ValueDataType.ToLower().Contains("bool") && typeof(T) == typeof(bool))
                {
                    // Stores "True" or "False", which bool.TryParse reads back, so a bool round
                    // trip works whenever the row's type contains "bool".
                    param.Value = value.ToString();
                }
                else if (param.ValueDataType.ToLower().Contains("float") && typeof(T) == typeof(float))
                {
                    // float's ToString can switch to exponent form for small or large magnitudes,
                    // e.g. 0.00001f is stored as "1E-05". The float reader accepts that form.
                    param.Value = value.ToString();
                }
                else if (param.ValueDataType.ToLower().Contains("decimal") && typeof(T) == typeof(decimal))
                {
                    // Decimal text keeps its scale, so 2m stores "2" and 2.00m stores "2.00". The
                    // equality check above treats these as different and rewrites the row.
                    param.Value = value.ToString();
                }
                else if (param.ValueDataType.ToLower().Contains("date") && typeof(T) == typeof(DateTime))
                {
                    // Dates are written in a fixed 24-hour pattern with whole seconds, so any
                    // milliseconds are dropped. The early-exit check compares against the default
                    // ToString instead of this pattern, so an equal date can be rewritten and
                    // flagged when the two texts differ.
                    param.Value = ((DateTime)(object)value).ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    // 类型不匹配时，强制赋值并转字符串
                    param.Value = value.ToString();
                }
                // Reached after any branch assigns, including the fallback for mismatched types.
                // Writing true to a row typed "int" stores "True" and flags it, yet the next read
                // of that bool property returns false because the row's type lacks "bool".
                param.IsValueChanged = true;
            }
            catch
            {
                // On an exception the row's text is cleared, but this path does not set
                // IsValueChanged. The cleared row stays flagged only if it was flagged before.
                param.Value = string.Empty;
            }

        }


        // ===== 设置/获取 =====
        public bool IsUseMonCode
        {
            // Looked up by code on every read, so after a caller edits the row's Value in place,
            // the next read sees it. Stored "yes" reads true, stored "Y" reads false.
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUseMonCode);
                return this.GetValue<bool>(param);
            }
            // The setter looks the row up again instead of caching it, so the getter and setter
            // always touch the same first matching row, even if the list changed in between.
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUseMonCode);
                // Returns silently when no row has this code: a property cannot create a row. A
                // value set on a list that lacks the row is dropped, and the getter keeps
                // returning false.
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// An int setting: "" reads 0, "15" reads 15, "15.0" fails to parse and reads 0. There is
        /// no range check, so "-3" reads -3.
        /// </summary>
        public int DrgKeyCTime
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.DrgKeyCTime);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.DrgKeyCTime);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting 20 stores "20" and flags the row. Setting 20 again finds "20" already stored and
        /// returns before touching the flag.
        /// </summary>
        public int DrgInsptCTime
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.DrgInsptCTime);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.DrgInsptCTime);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "int" holding "1" reads false here, because GetValue's bool branch needs
        /// "bool" in the type. Store "True" in a "bool" row instead.
        /// </summary>
        public bool CanSaleRcpDrg
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CanSaleRcpDrg);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CanSaleRcpDrg);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting false over a stored "0" is not skipped: "False" differs from "0", so the row is
        /// rewritten as "False" and flagged.
        /// </summary>
        public bool IsPtpIntegral
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPtpIntegral);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPtpIntegral);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row and a stored "False" both read false, so a false result cannot tell an
        /// unset setting from an explicit one.
        /// </summary>
        public bool CanRegSaleRcpDrg
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CanRegSaleRcpDrg);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CanRegSaleRcpDrg);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored " yes " reads true after trimming; stored "on" reads false.
        /// </summary>
        public bool CanRcpSale
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CanRcpSale);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CanRcpSale);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Code matching is case-sensitive, so a row whose Code differs from the constant only in
        /// letter case is never found, and the property reads false.
        /// </summary>
        public bool IsRtnINChkMon
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsRtnINChkMon);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsRtnINChkMon);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// If two rows carry this code, only the first is read or written; changing the second has
        /// no effect on the property.
        /// </summary>
        public bool IsCtrlApv
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsCtrlApv);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsCtrlApv);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Returns the stored text as it is, spaces included, or null when the row is missing,
        /// untyped, or typed as something other than "string" while holding text.
        /// </summary>
        public string TitleFontStyle
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TitleFontStyle);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TitleFontStyle);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// " 12 " reads 12 because int parsing allows surrounding spaces. "12pt" fails and reads 0.
        /// </summary>
        public int TitleFontSize
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TitleFontSize);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TitleFontSize);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting null stores "" and flags the row, so a later read returns "" rather than null.
        /// </summary>
        public string TailTagFontStyle
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TailTagFontStyle);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TailTagFontStyle);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "bigint" qualifies because the match is by substring; a row typed "number"
        /// does not, and the property reads 0 whatever text it holds.
        /// </summary>
        public int TailTagFontSize
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TailTagFontSize);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TailTagFontSize);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting "Arial" over a stored "arial" rewrites and flags the row, since the skip check
        /// compares text exactly and case-sensitively.
        /// </summary>
        public string AdMsgFontStyle
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AdMsgFontStyle);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AdMsgFontStyle);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A stored value past Int32.MaxValue, such as "2147483648", fails to parse and reads 0,
        /// not a clamped maximum.
        /// </summary>
        public int AdMsgFontSize
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AdMsgFontSize);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AdMsgFontSize);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "String" matches after lower-casing; a row typed "text" returns null even
        /// when it holds a value.
        /// </summary>
        public string SubjectFontStyle
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.SubjectFontStyle);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.SubjectFontStyle);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting 0 onto a row holding "" stores "0" and flags it: the stored text changes even
        /// though the read value, 0, stays the same.
        /// </summary>
        public int SubjectFontSize
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.SubjectFontSize);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.SubjectFontSize);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "FALSE" reads false through bool.TryParse, which ignores case; stored "1" reads
        /// true only after that parse fails and the "1" check matches.
        /// </summary>
        public bool HerbIsPrtPrince
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.HerbIsPrtPrince);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.HerbIsPrtPrince);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A blank Value reads false without reaching the bool parser, the same result as a stored
        /// "False".
        /// </summary>
        public bool HerbIsPrtStk
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.HerbIsPrtStk);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.HerbIsPrtStk);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting true onto a row typed "string" stores "True" through the fallback branch, but
        /// reading it back gives false because the row type lacks "bool".
        /// </summary>
        public bool IsPrtStyleOrigin
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPrtStyleOrigin);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPrtStyleOrigin);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "+3" reads 3, since a leading sign is accepted. "3 modes" fails and reads 0.
        /// </summary>
        public int MaxPayMode
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MaxPayMode);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MaxPayMode);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row with a blank ValueDataType reads false whatever its text, and sets to it are
        /// ignored.
        /// </summary>
        public bool IsCreditCard
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsCreditCard);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsCreditCard);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "NO" reads false through the case-insensitive "no" check; stored "2" also reads
        /// false, by falling through every check.
        /// </summary>
        public bool IsAutoSum
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsAutoSum);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsAutoSum);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A stored path with trailing spaces comes back with them, because neither GetValue nor
        /// SetValue trims string values.
        /// </summary>
        public string MCDefaultPath
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MCDefaultPath);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MCDefaultPath);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting a string onto a row typed "int" stores the text through the fallback branch, but
        /// the getter then returns null, because the string branch needs a type of exactly
        /// "string".
        /// </summary>
        public string MCDBuildFilePath
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MCDBuildFilePath);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MCDBuildFilePath);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Reads go through GetValue's int branch: a row typed "decimal" holding "30" reads 0 here,
        /// since that type does not contain "int".
        /// </summary>
        public int DrgCloseUsefulTime
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.DrgCloseUsefulTime);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.DrgCloseUsefulTime);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting true when "True" is already stored returns early, leaving the row's
        /// IsValueChanged as it was.
        /// </summary>
        public bool SaleFavorableBuyIn
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.SaleFavorableBuyIn);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.SaleFavorableBuyIn);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Despite the Is prefix this is an int. Stored "True" fails int parsing and reads 0, and
        /// setting 1 stores "1".
        /// </summary>
        public int IsPrtUpSpan
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPrtUpSpan);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPrtUpSpan);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "yes" or "YES" reads true; stored "y" reads false.
        /// </summary>
        public bool IsSellor
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSellor);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSellor);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// The only float setting. It is parsed with the current culture and written with float's
        /// ToString, so "1.5" round-trips as "1.5" on a culture that uses a dot separator. Exponent
        /// text such as "1e-2" is accepted.
        /// </summary>
        public float GradeRate
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GradeRate);
                return this.GetValue<float>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GradeRate);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Missing row: the getter gives false and the setter returns before calling SetValue.
        /// </summary>
        public bool IsCashBox
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsCashBox);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsCashBox);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "true " (trailing space) reads true, because bool text is trimmed before parsing.
        /// </summary>
        public bool BringAmtInCash
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.BringAmtInCash);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.BringAmtInCash);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row with null Value reads null; a row holding "" reads "". Callers comparing against
        /// "" should allow for both.
        /// </summary>
        public string Actor
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.Actor);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.Actor);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "int" is not enough for this bool; its "0" or "1" text reads false either
        /// way.
        /// </summary>
        public bool IsAutPwd
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsAutPwd);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsAutPwd);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "2.0" fails to parse as an int and reads 0; store whole numbers only.
        /// </summary>
        public int IntegraiWay
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IntegraiWay);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IntegraiWay);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Decimal setting: "0.50" reads 0.50m, and setting 0.5m afterwards compares "0.5" with
        /// "0.50", finds them different, rewrites the row as "0.5" and flags it.
        /// </summary>
        public decimal GradeRateYuan
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GradeRateYuan);
                return this.GetValue<decimal>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GradeRateYuan);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Exponent text such as "1E2" does not parse as a decimal and reads 0.
        /// </summary>
        public decimal GradeRateFen
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GradeRateFen);
                return this.GetValue<decimal>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GradeRateFen);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// The row's type needs to contain "bool", e.g. "bool" or "boolean"; any other type makes
        /// this read false.
        /// </summary>
        public bool IsJmUpload
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsJmUpload);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsJmUpload);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "-1" reads -1, since the int branch does no range check.
        /// </summary>
        public int IDTypec
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IDTypec);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IDTypec);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting false over a blank row stores "False" and flags it: "False" differs from the
        /// blank text, and the Value was not null.
        /// </summary>
        public bool IsPackLevelI
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPackLevelI);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPackLevelI);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Read on every access, so flipping the row's Value to "1" directly in the list makes this
        /// read true without rebuilding the object.
        /// </summary>
        public bool IsPackLevelII
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPackLevelII);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPackLevelII);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// If this row's code is duplicated, only the first occurrence in list order is used.
        /// </summary>
        public bool IsPackLevelIII
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPackLevelIII);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPackLevelIII);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A DateTime setting: blank or unparsable text reads DateTime.MinValue, and a date-only
        /// text reads midnight on that date. Setting a value writes it in SetValue's fixed pattern,
        /// without milliseconds.
        /// </summary>
        public DateTime MonCodeNowTime
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MonCodeNowTime);
                return this.GetValue<DateTime>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MonCodeNowTime);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "varchar" returns null even though it holds text, because only a type of
        /// exactly "string" (ignoring case) passes.
        /// </summary>
        public string IDNumc
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IDNumc);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IDNumc);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "0" reads false and stored "1" reads true, both after bool.TryParse has failed on
        /// them.
        /// </summary>
        public bool IsSaleExpiredDrug
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSaleExpiredDrug);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSaleExpiredDrug);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads false, and setting the property then has no effect.
        /// </summary>
        public bool IsControlScope
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsControlScope);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsControlScope);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting the same path text twice flags the row once: the second call finds identical
        /// text and returns early.
        /// </summary>
        public string MCDPath
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MCDPath);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MCDPath);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Row type "Bool" matches after lower-casing, so capitalised type names are accepted.
        /// </summary>
        public bool IsAutoUpDate
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsAutoUpDate);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsAutoUpDate);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A bool row holding "True " with a trailing space still reads true, because of the trim.
        /// </summary>
        public bool IsAutoRetailPrice
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsAutoRetailPrice);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsAutoRetailPrice);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// An int setting: "10" reads 10, "10%" fails and reads 0.
        /// </summary>
        public int PriceRate
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.PriceRate);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.PriceRate);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "yes" reads true; setting false afterwards stores "False" rather than "no", and
        /// flags the row.
        /// </summary>
        public bool SaleCanNgtvStk
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.SaleCanNgtvStk);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.SaleCanNgtvStk);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A blank Value and a missing row both read false.
        /// </summary>
        public bool IsExternal
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsExternal);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsExternal);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads null; setting the property then does nothing, so the getter keeps
        /// returning null.
        /// </summary>
        public string Doct
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.Doct);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.Doct);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting null onto a row whose Value is null returns early without flagging. Onto a row
        /// holding text, it stores "" and flags.
        /// </summary>
        public string Hospital
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.Hospital);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.Hospital);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A decimal setting read through GetValue's decimal branch: "3.25" reads 3.25m; a row
        /// typed "float" reads 0, because its type lacks "decimal".
        /// </summary>
        public decimal AS
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AS);
                return this.GetValue<decimal>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AS);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting 4m over a stored "4.0" rewrites and flags the row, because "4" and "4.0" differ
        /// as text.
        /// </summary>
        public decimal AE
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AE);
                return this.GetValue<decimal>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AE);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Parsed with the current culture, so "1,5" and "1.5" can read differently on machines
        /// with different separators.
        /// </summary>
        public decimal BS
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.BS);
                return this.GetValue<decimal>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.BS);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads 0m, the same as a stored "0", so zero cannot be told apart from
        /// absent.
        /// </summary>
        public decimal BE
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.BE);
                return this.GetValue<decimal>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.BE);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Negative text such as "-2.5" parses and reads -2.5m; there is no range check.
        /// </summary>
        public decimal CS
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CS);
                return this.GetValue<decimal>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CS);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Blank text reads 0m without reaching the parser.
        /// </summary>
        public decimal CE
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CE);
                return this.GetValue<decimal>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CE);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "yes" reads true, but setting true afterwards writes "True" and flags the row,
        /// since "True" differs from "yes".
        /// </summary>
        public bool IsMonBatch
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsMonBatch);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsMonBatch);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "1" reads 1 when the row's type contains "int"; a row typed "string" holding "1"
        /// reads 0 here.
        /// </summary>
        public int MonBatchType
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MonBatchType);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MonBatchType);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Any text other than the accepted true or false forms, such as "Y" or "on", reads false.
        /// </summary>
        public bool IsControlApvMan
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsControlApvMan);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsControlApvMan);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Code lookup is exact and case-sensitive; a mismatched Code leaves this reading false.
        /// </summary>
        public bool ControlSupplier
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.ControlSupplier);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.ControlSupplier);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting true on a row typed "bool" stores "True", which reads back as true on the next
        /// get.
        /// </summary>
        public bool IsDefaultPer
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsDefaultPer);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsDefaultPer);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A value past Int32.MaxValue reads 0, not the maximum.
        /// </summary>
        public int LongTimeQ
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.LongTimeQ);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.LongTimeQ);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row with a blank ValueDataType reads false and ignores sets.
        /// </summary>
        public bool ConApvUseful
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.ConApvUseful);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.ConApvUseful);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "No" reads false through the case-insensitive "no" check.
        /// </summary>
        public bool PerAutPwd
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.PerAutPwd);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.PerAutPwd);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Missing row: reads false, and writes are dropped.
        /// </summary>
        public bool NoPurNoBuyIn
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.NoPurNoBuyIn);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.NoPurNoBuyIn);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting false over "False" is skipped, leaving the row's flag as it was.
        /// </summary>
        public bool IsRealTimeGenerateFile
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsRealTimeGenerateFile);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsRealTimeGenerateFile);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// The substring type match means a row typed "boolean" qualifies as well as "bool".
        /// </summary>
        public bool IsUseBooks
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUseBooks);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUseBooks);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting true onto a row typed "string" stores "True", yet this getter then reads false,
        /// because the row type lacks "bool".
        /// </summary>
        public bool ShowCreatePur
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.ShowCreatePur);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.ShowCreatePur);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "1" reads true; stored "01" reads false, because "1" is matched exactly.
        /// </summary>
        public bool RegAutoGoodName
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.RegAutoGoodName);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.RegAutoGoodName);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Despite the name this is a bool, not a date: it is read through the bool branch, and
        /// date text reads false.
        /// </summary>
        public bool CloseUsefulDate
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CloseUsefulDate);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CloseUsefulDate);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A blank Value reads false before any parsing.
        /// </summary>
        public bool SaleBatchPackI
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.SaleBatchPackI);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.SaleBatchPackI);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Flipping the DTO's Value in the shared list is visible on the next read, since nothing
        /// is cached here.
        /// </summary>
        public bool IsSpecialValidation
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSpecialValidation);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSpecialValidation);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "TRUE" reads true, since bool.TryParse ignores case.
        /// </summary>
        public bool IsVerifyPrice
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsVerifyPrice);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsVerifyPrice);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "yes " reads true after trimming.
        /// </summary>
        public bool IsPrtSpeDrgType
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPrtSpeDrgType);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPrtSpeDrgType);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A duplicate code means only the first row in list order is read and written.
        /// </summary>
        public bool IsMemberPrice
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsMemberPrice);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsMemberPrice);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// An int setting: "5" reads 5, "5 rows" reads 0.
        /// </summary>
        public int BRows
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.BRows);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.BRows);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Reads the row's text directly instead of going through GetValue, so the row's
        /// ValueDataType is ignored: a row typed "string" holding "50" reads 50 here, though the
        /// same row would read 0 through the int branch.
        /// </summary>
        public int PageSize
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.PageSize);
                // The null-conditional chain turns a missing row or a null Value into "", which
                // fails to parse and reads 0.
                string value = param?.Value?.Trim() ?? "";
                if (!int.TryParse(value, out int result))
                {
                    return 0;
                }
                // Convert.ToInt32 parses with the current culture, as int.TryParse did just above,
                // so it returns the same number that test accepted.
                return Convert.ToInt32(value);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.PageSize);
                if (param == null) { return; }
                // Passes the number as text, so SetValue runs with T as string. Over a row typed
                // "string" it takes the string branch, over any other type the fallback branch;
                // either way "50" is stored, and the getter above reads it back whatever the type.
                this.SetValue(param, value.ToString());
            }
        }

        /// <summary>
        /// Returns null, not "", when the row is missing or untyped, so callers must handle null.
        /// </summary>
        public string MedicalInstitutionID
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MedicalInstitutionID);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MedicalInstitutionID);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "nvarchar" reads null here, because the string branch needs the exact type
        /// name "string".
        /// </summary>
        public string Route
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.Route);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.Route);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// The comparison before writing is case-sensitive, so "ab" over "AB" rewrites and flags
        /// the row.
        /// </summary>
        public string TradingCode
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TradingCode);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TradingCode);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A DateTime setting: stored text with fractional seconds parses, but writing the value
        /// back drops the milliseconds.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.StartTime);
                return this.GetValue<DateTime>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.StartTime);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "smallint" qualifies because it contains "int".
        /// </summary>
        public int MalingType
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MalingType);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MalingType);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "1" reads 1; stored "one" reads 0.
        /// </summary>
        public int MalingMethod
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MalingMethod);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MalingMethod);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "-5" reads -5; nothing here enforces a positive value.
        /// </summary>
        public int MalingMax
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MalingMax);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MalingMax);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads false, the same as a stored "False".
        /// </summary>
        public bool IsRemember
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsRemember);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsRemember);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "Yes" reads true, since "yes" is matched ignoring case.
        /// </summary>
        public bool IsUseDropBox
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUseDropBox);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUseDropBox);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "int" holding "1" reads false, because the bool branch is skipped for that
        /// type.
        /// </summary>
        public bool IsReportedOutYZ
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsReportedOutYZ);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsReportedOutYZ);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Leading or trailing spaces in the stored text are returned as they are.
        /// </summary>
        public string MonCodeUKey
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MonCodeUKey);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MonCodeUKey);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting true writes "True" even when the row held "1" before, and flags it.
        /// </summary>
        public bool IsCompatibilityGood
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsCompatibilityGood);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsCompatibilityGood);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Blank text and missing rows both read false.
        /// </summary>
        public bool RcpForSaleEdit
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.RcpForSaleEdit);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.RcpForSaleEdit);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "false" reads false via bool.TryParse; stored "0" reads false via the explicit
        /// "0" check.
        /// </summary>
        public bool IsWZStandard
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsWZStandard);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsWZStandard);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Row lookup is exact and case-sensitive on Code.
        /// </summary>
        public bool IsRoemte
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsRoemte);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsRoemte);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row with a blank type reads false and ignores sets.
        /// </summary>
        public bool IsGaopaiyi
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsGaopaiyi);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsGaopaiyi);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored " 1 " reads true, because the text is trimmed before the "1" check.
        /// </summary>
        public bool IsQRCode
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsQRCode);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsQRCode);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Writes land in the shared row object, so any other reader of the same list sees the new
        /// text at once.
        /// </summary>
        public bool IsSaleByRemote
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSaleByRemote);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSaleByRemote);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A stored value that is only whitespace is returned as that whitespace, not as null or
        /// "".
        /// </summary>
        public string RemoteUrl
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.RemoteUrl);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.RemoteUrl);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// An int setting: "0" and a blank row both read 0.
        /// </summary>
        public int AuditTime
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AuditTime);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AuditTime);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "on" reads false; only the true/false, 1/0 and yes/no forms are recognised.
        /// </summary>
        public bool IsCCSystem
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsCCSystem);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsCCSystem);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting null stores "", so the next read returns "" instead of null.
        /// </summary>
        public string CCSystemUrl
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CCSystemUrl);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CCSystemUrl);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "100" reads 100; stored "1e2" fails int parsing and reads 0.
        /// </summary>
        public int CCSystemStock
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CCSystemStock);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CCSystemStock);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting false over a row holding "no" rewrites it as "False" and flags it.
        /// </summary>
        public bool IsEditSettlementWay
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsEditSettlementWay);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsEditSettlementWay);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row makes this read false and ignores sets.
        /// </summary>
        public bool IsAutomaticOut
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsAutomaticOut);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsAutomaticOut);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "bit" does not contain "bool", so this reads false whatever it holds.
        /// </summary>
        public bool IsRatioSale
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsRatioSale);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsRatioSale);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "True" reads true on a row whose type contains "bool".
        /// </summary>
        public bool IsSpecialDrugType
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSpecialDrugType);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSpecialDrugType);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "yes" reads true, and stored "y" reads false.
        /// </summary>
        public bool SpecialDrugMustRegId
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.SpecialDrugMustRegId);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.SpecialDrugMustRegId);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A blank Value reads false before parsing.
        /// </summary>
        public bool SpecialDrugMustRegRcp
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.SpecialDrugMustRegRcp);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.SpecialDrugMustRegRcp);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Duplicate codes: only the first row in list order counts.
        /// </summary>
        public bool IsEnablePrompt
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsEnablePrompt);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsEnablePrompt);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "string" makes this read false, even when it holds "True".
        /// </summary>
        public bool IsContent
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsContent);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsContent);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting true twice flags the row on the first set only; the second finds "True" already
        /// stored.
        /// </summary>
        public bool IsRegMessage
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsRegMessage);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsRegMessage);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "1" reads true; stored "1.0" reads false.
        /// </summary>
        public bool IsAutoUpdateNew
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsAutoUpdateNew);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsAutoUpdateNew);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Returns null when the row is missing, untyped, or typed as anything other than "string"
        /// while holding text.
        /// </summary>
        public string AppID
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AppID);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AppID);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Text is stored and returned without trimming or case changes.
        /// </summary>
        public string MchID
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MchID);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MchID);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting the same text again returns early and leaves IsValueChanged untouched.
        /// </summary>
        public string WXKey
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.WXKey);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.WXKey);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "NO" reads false, and stored "No " reads false after trimming.
        /// </summary>
        public bool IsPriceWarn
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPriceWarn);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPriceWarn);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A decimal setting: "9.90" reads 9.90m, and writing 9.9m then rewrites the row as "9.9",
        /// because the texts differ.
        /// </summary>
        public decimal MinPrice
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MinPrice);
                return this.GetValue<decimal>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MinPrice);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Nothing here checks this against the other decimal settings. Stored "0" and a missing
        /// row both read 0m.
        /// </summary>
        public decimal MaxPrice
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MaxPrice);
                return this.GetValue<decimal>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MaxPrice);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads false, and sets are dropped.
        /// </summary>
        public bool IsClearupAndDressup
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsClearupAndDressup);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsClearupAndDressup);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Read through GetValue's bool branch, so a row typed "int" holding "1" reads false here.
        /// </summary>
        public bool IsMonCode
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsMonCode);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsMonCode);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// An int setting: " 3 " reads 3 and "3 days" reads 0.
        /// </summary>
        public int BirthDayBefor
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.BirthDayBefor);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.BirthDayBefor);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A negative stored value such as "-1" reads -1 unchanged.
        /// </summary>
        public int BirthDayAfter
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.BirthDayAfter);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.BirthDayAfter);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "yes" reads true; setting true then writes "True" and flags the row.
        /// </summary>
        public bool IsBirthDay
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsBirthDay);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsBirthDay);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row with a blank type reads false and ignores sets.
        /// </summary>
        public bool IsUseIdentityRead
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUseIdentityRead);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUseIdentityRead);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A blank Value reads false.
        /// </summary>
        public bool IsSaleIntegral
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSaleIntegral);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSaleIntegral);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A DateTime setting: a blank row reads DateTime.MinValue, and a row typed "string" also
        /// reads DateTime.MinValue, because its type lacks "date".
        /// </summary>
        public DateTime IsSaleIntegralStartTime
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSaleIntegralStartTime);
                return this.GetValue<DateTime>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSaleIntegralStartTime);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Written in SetValue's fixed 24-hour pattern without milliseconds, so a time with
        /// fractional seconds reads back truncated to the second.
        /// </summary>
        public DateTime IsSaleIntegralEndTime
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSaleIntegralEndTime);
                return this.GetValue<DateTime>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSaleIntegralEndTime);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "0" reads false, stored "1" reads true.
        /// </summary>
        public bool IsSalePersonCode
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSalePersonCode);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSalePersonCode);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Code lookup is exact, so a differently cased Code is not found and the property reads
        /// false.
        /// </summary>
        public bool IsSalePersonName
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSalePersonName);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSalePersonName);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "True " reads true after trimming.
        /// </summary>
        public bool IsPrintName
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPrintName);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPrintName);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads false and ignores sets.
        /// </summary>
        public bool IsTotalIntegral
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsTotalIntegral);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsTotalIntegral);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting false over a blank row stores "False" and flags it.
        /// </summary>
        public bool IsCheckUnique
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsCheckUnique);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsCheckUnique);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "Y" reads false, because only the listed true/false forms are recognised.
        /// </summary>
        public bool IsCheckVip
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsCheckVip);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsCheckVip);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "boolean" qualifies through the substring match.
        /// </summary>
        public bool IsMonthBalance
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsMonthBalance);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsMonthBalance);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Changing the row's text directly in the list takes effect on the next read.
        /// </summary>
        public bool IsCanclePending
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsCanclePending);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsCanclePending);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// An int setting: "2" reads 2, "2.5" reads 0.
        /// </summary>
        public int SpecialDrugsLimit
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.SpecialDrugsLimit);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.SpecialDrugsLimit);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// The bool row is read independently of the int setting above; reading one never consults
        /// the other.
        /// </summary>
        public bool IsSpecialDrugsLimit
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSpecialDrugsLimit);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSpecialDrugsLimit);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A blank Value reads false before parsing.
        /// </summary>
        public bool IsPrincipalUsefulDate
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPrincipalUsefulDate);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPrincipalUsefulDate);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "yes" reads true, stored "yep" reads false.
        /// </summary>
        public bool IsUploadYBData
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUploadYBData);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUploadYBData);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Duplicate codes: the first matching row is the only one used.
        /// </summary>
        public bool IsManualUploadMon
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsManualUploadMon);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsManualUploadMon);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting true onto a row typed "int" stores "True", but the getter then reads false,
        /// because the type lacks "bool".
        /// </summary>
        public bool IsEditTime
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsEditTime);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsEditTime);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "FALSE" reads false via bool.TryParse.
        /// </summary>
        public bool IsUploadMTInfo
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUploadMTInfo);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUploadMTInfo);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads false.
        /// </summary>
        public bool IsUploadDampInfo
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUploadDampInfo);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUploadDampInfo);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A blank type reads false and blocks writes.
        /// </summary>
        public bool IsEditSpecialDrugs
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsEditSpecialDrugs);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsEditSpecialDrugs);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "1" reads true; setting true then rewrites the row as "True" and flags it.
        /// </summary>
        public bool IsMemberAmt
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsMemberAmt);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsMemberAmt);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "on" reads false.
        /// </summary>
        public bool IsDiscountAmount
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsDiscountAmount);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsDiscountAmount);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting false when "False" is already stored returns early.
        /// </summary>
        public bool IsDayBalance
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsDayBalance);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsDayBalance);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored " yes" reads true after trimming.
        /// </summary>
        public bool IsFirstCheckMember
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsFirstCheckMember);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsFirstCheckMember);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// An int setting: "0" and a missing row both read 0.
        /// </summary>
        public int AllLimit
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AllLimit);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AllLimit);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "3" reads 3; stored "three" reads 0.
        /// </summary>
        public int DbthzjLimit
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.DbthzjLimit);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.DbthzjLimit);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "+2" reads 2, since a leading sign is accepted.
        /// </summary>
        public int HmffLimit
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.HmffLimit);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.HmffLimit);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "decimal" reads 0 here, because its type lacks "int".
        /// </summary>
        public int JslypLimit
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.JslypLimit);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.JslypLimit);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "1,000" fails int parsing and reads 0.
        /// </summary>
        public int KssypLimit
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.KssypLimit);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.KssypLimit);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A negative text such as "-1" reads -1; nothing limits the range.
        /// </summary>
        public int MzypLimit
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MzypLimit);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.MzypLimit);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting 7 over "7" returns early without flagging the row.
        /// </summary>
        public int TlzjLimit
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TlzjLimit);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TlzjLimit);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "yes" reads true; stored "ok" reads false.
        /// </summary>
        public bool IsSweepCode
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSweepCode);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSweepCode);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads false and ignores sets.
        /// </summary>
        public bool IsClearSeller
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsClearSeller);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsClearSeller);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting true onto a row typed "string" stores "True", which this getter reads back as
        /// false.
        /// </summary>
        public bool IsOriginalPriceAmt
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsOriginalPriceAmt);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsOriginalPriceAmt);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A blank Value reads false before parsing.
        /// </summary>
        public bool IsPrintDetail
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPrintDetail);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPrintDetail);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Despite the name, a bool: date or time text stored here reads false.
        /// </summary>
        public bool IsSaleTime
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSaleTime);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSaleTime);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "0" reads false, and stored "1" reads true.
        /// </summary>
        public bool IsBYBBXType
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsBYBBXType);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsBYBBXType);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Code lookup is case-sensitive and exact.
        /// </summary>
        public bool IsGoodPrintDetail
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsGoodPrintDetail);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsGoodPrintDetail);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "No" reads false via the case-insensitive "no" check.
        /// </summary>
        public bool IsPayListType
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPayListType);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPayListType);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row with a blank type reads false and ignores writes.
        /// </summary>
        public bool IsDisAmountSale
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsDisAmountSale);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsDisAmountSale);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "True" reads true on a row whose type contains "bool".
        /// </summary>
        public bool IsIntegralMultipleByWeek
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsIntegralMultipleByWeek);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsIntegralMultipleByWeek);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Duplicate codes: only the first row in list order is used.
        /// </summary>
        public bool IsSysQty
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSysQty);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSysQty);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// An int setting: "2" reads 2, "1.5" fails and reads 0.
        /// </summary>
        public int IntegralMultiple
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IntegralMultiple);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IntegralMultiple);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "1" reads 1. Nothing here relates it to the neighbouring int settings or limits
        /// its range.
        /// </summary>
        public int WeekStart
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.WeekStart);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.WeekStart);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads 0, the same as a stored "0".
        /// </summary>
        public int WeekEnd
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.WeekEnd);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.WeekEnd);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A string setting read as stored, so a time-like text such as "08:00" comes back
        /// unchanged, without parsing.
        /// </summary>
        public string WeekTime
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.WeekTime);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.WeekTime);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "yes" reads true.
        /// </summary>
        public bool IsImportLocal
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsImportLocal);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsImportLocal);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "int" holding "1" reads false here.
        /// </summary>
        public bool IsYbQRCode
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsYbQRCode);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsYbQRCode);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A blank Value reads false.
        /// </summary>
        public bool IsUseFstreport
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUseFstreport);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUseFstreport);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "Y" reads false.
        /// </summary>
        public bool IsDoesType
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsDoesType);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsDoesType);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting false over "0" writes "False" and flags the row.
        /// </summary>
        public bool IsUploadFileDel
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUploadFileDel);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUploadFileDel);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// An int setting: "1024" reads 1024; "1MB" fails and reads 0.
        /// </summary>
        public int UploadFileSize
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.UploadFileSize);
                return this.GetValue<int>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.UploadFileSize);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Returns null when the row is missing or typed other than "string" while holding text.
        /// </summary>
        public string YbCzybh
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbCzybh);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbCzybh);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Whitespace in the stored text is returned unchanged.
        /// </summary>
        public string YbRegno
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbRegno);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbRegno);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting null stores "" and flags the row.
        /// </summary>
        public string YbSbjgbh
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbSbjgbh);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbSbjgbh);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Kept as a string, so a numeric text such as "8080" comes back as text, not parsed.
        /// </summary>
        public string YbPort
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbPort);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbPort);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "TRUE" reads true.
        /// </summary>
        public bool IsPrintHolder
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPrintHolder);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPrintHolder);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// The stored text is returned exactly as held, with no transformation.
        /// </summary>
        public string RzPwd
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.RzPwd);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.RzPwd);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads false and ignores sets.
        /// </summary>
        public bool IsMalingToSalelist
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsMalingToSalelist);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsMalingToSalelist);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Read independently of the similarly named bool above; each property has its own code
        /// constant and row.
        /// </summary>
        public bool IsClearupAndDressup2
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsClearupAndDressup2);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsClearupAndDressup2);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "0" reads false.
        /// </summary>
        public bool IsZeroStock
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsZeroStock);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsZeroStock);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "yes" reads true, stored "Yes " reads true after trimming.
        /// </summary>
        public bool IsBatch
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsBatch);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsBatch);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A blank type reads false and blocks writes.
        /// </summary>
        public bool IsNCD
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsNCD);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsNCD);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "varchar" reads null even when it holds text.
        /// </summary>
        public string ApiKey
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.ApiKey);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.ApiKey);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting the same text again returns early without flagging.
        /// </summary>
        public string RsaPrivateKey
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.RsaPrivateKey);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.RsaPrivateKey);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads null; sets are dropped.
        /// </summary>
        public string AppID2
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AppID2);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AppID2);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting true onto a row typed "string" stores "True", but the getter reads false.
        /// </summary>
        public bool IsPharmacists
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPharmacists);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsPharmacists);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "1" reads true; stored "true" reads true through bool.TryParse.
        /// </summary>
        public bool IsYbQRCode_Yunnan
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsYbQRCode_Yunnan);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsYbQRCode_Yunnan);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A string setting: null when the row is missing or untyped, otherwise the raw stored
        /// text.
        /// </summary>
        public string GansuYbUrl
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuYbUrl);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuYbUrl);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting "abc" over "ABC" rewrites and flags the row, since the comparison is
        /// case-sensitive.
        /// </summary>
        public string GansuYbAppKey
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuYbAppKey);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuYbAppKey);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting null over a null Value returns early without flagging.
        /// </summary>
        public string GansuYbAppSecret
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuYbAppSecret);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuYbAppSecret);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Leading and trailing spaces are neither added nor removed on read or write.
        /// </summary>
        public string GansuRecerSysCode
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuRecerSysCode);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuRecerSysCode);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "String" matches after lower-casing; "text" does not, and the getter returns
        /// null.
        /// </summary>
        public string GansuYbMedicalInstitutionName
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuYbMedicalInstitutionName);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuYbMedicalInstitutionName);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A blank but non-null Value is returned as is, e.g. "" or "  ".
        /// </summary>
        public string GansuMdtrtareaAdmvs
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuMdtrtareaAdmvs);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuMdtrtareaAdmvs);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Kept as text; a numeric-looking value such as "1.0" is not parsed.
        /// </summary>
        public string GansuInfver
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuInfver);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuInfver);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads null, and setting the property then does nothing.
        /// </summary>
        public string GansuOpterType
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuOpterType);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuOpterType);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Duplicate codes: only the first row in list order is used.
        /// </summary>
        public string GansuOpter
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuOpter);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuOpter);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting null onto a row holding text stores "" and flags it.
        /// </summary>
        public string GansuOpterName
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuOpterName);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuOpterName);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// The stored text comes back verbatim, trailing spaces included.
        /// </summary>
        public string GansuCardUrl
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuCardUrl);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuCardUrl);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting the same text twice flags the row on the first write only.
        /// </summary>
        public string GansuQrCodeUrl
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuQrCodeUrl);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.GansuQrCodeUrl);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A string setting: a row typed "nvarchar" holding text reads null.
        /// </summary>
        public string CountryYbUrl
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryYbUrl);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryYbUrl);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting a value writes straight into the shared DTO, so other holders of the list see it
        /// at once.
        /// </summary>
        public string CountryYbAppKey
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryYbAppKey);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryYbAppKey);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// The stored text is returned without any transformation.
        /// </summary>
        public string CountryYbAppSecret
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryYbAppSecret);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryYbAppSecret);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Null when the row is missing; "" when the row holds an empty Value.
        /// </summary>
        public string CountryRecerSysCode
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryRecerSysCode);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryRecerSysCode);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Case-sensitive equality decides whether a set is skipped.
        /// </summary>
        public string CountryYbMedicalInstitutionName
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryYbMedicalInstitutionName);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryYbMedicalInstitutionName);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A numeric-looking text is returned as text, without parsing.
        /// </summary>
        public string CountryMdtrtareaAdmvs
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryMdtrtareaAdmvs);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryMdtrtareaAdmvs);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting null over a null Value is a no-op; over text, it stores "".
        /// </summary>
        public string CountryInfver
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryInfver);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryInfver);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row with a blank type reads null and ignores sets.
        /// </summary>
        public string CountryOpterType
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryOpterType);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryOpterType);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads null.
        /// </summary>
        public string CountryOpter
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryOpter);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryOpter);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Whitespace-only text comes back as whitespace, not null.
        /// </summary>
        public string CountryOpterName
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryOpterName);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryOpterName);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Duplicate codes: the first row wins.
        /// </summary>
        public string CountryCardUrl
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryCardUrl);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryCardUrl);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Returned verbatim, with no trimming.
        /// </summary>
        public string CountryCardUser
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryCardUser);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryCardUser);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting identical text returns early without flagging the row.
        /// </summary>
        public string CountryQrCodeUrl
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryQrCodeUrl);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryQrCodeUrl);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A string setting: a row typed "char" reads null, because the type must be exactly
        /// "string".
        /// </summary>
        public string ServiceCode
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.ServiceCode);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.ServiceCode);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting null stores "" and flags the row.
        /// </summary>
        public string ServiceSign
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.ServiceSign);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.ServiceSign);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "yes" reads true; a row typed "int" holding "1" reads false.
        /// </summary>
        public bool IsUseCountryYb
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUseCountryYb);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUseCountryYb);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads null and ignores sets.
        /// </summary>
        public string YbAreaName
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbAreaName);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbAreaName);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Text is returned exactly as stored.
        /// </summary>
        public string QDTokkenUrl
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.QDTokkenUrl);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.QDTokkenUrl);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting the same text returns early.
        /// </summary>
        public string QDUrl
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.QDUrl);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.QDUrl);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "varchar" reads null.
        /// </summary>
        public string QDYbAppKey
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.QDYbAppKey);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.QDYbAppKey);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A whitespace-only Value is returned as whitespace.
        /// </summary>
        public string QDYbAppSecret
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.QDYbAppSecret);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.QDYbAppSecret);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A numeric-looking text stays a string, unparsed.
        /// </summary>
        public string QDVaTermNo
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.QDVaTermNo);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.QDVaTermNo);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A blank type reads null and blocks writes.
        /// </summary>
        public string QDMchntNo
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.QDMchntNo);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.QDMchntNo);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "1" reads true; stored "A" reads false.
        /// </summary>
        public bool FormatA
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.FormatA);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.FormatA);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads false.
        /// </summary>
        public bool IsSbMedicalInstitution
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSbMedicalInstitution);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsSbMedicalInstitution);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "no" reads false.
        /// </summary>
        public bool IsYtMedicalInstitution
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsYtMedicalInstitution);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsYtMedicalInstitution);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A blank Value reads false.
        /// </summary>
        public bool IsTlMedicalInstitution
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsTlMedicalInstitution);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsTlMedicalInstitution);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting true over "1" writes "True" and flags the row.
        /// </summary>
        public bool IsUseMixedSettle
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUseMixedSettle);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUseMixedSettle);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "yes" reads true.
        /// </summary>
        public bool IsUploadCQ
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUploadCQ);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUploadCQ);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting null stores "".
        /// </summary>
        public string CQUrl
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CQUrl);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CQUrl);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed anything but "string" returns null when it holds text.
        /// </summary>
        public string CQAppId
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CQAppId);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CQAppId);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting the same text again returns early without flagging.
        /// </summary>
        public string CQKey
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CQKey);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CQKey);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "string" reads false here even when it holds "True".
        /// </summary>
        public bool IsUsePreSettle
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUsePreSettle);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUsePreSettle);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "True" reads true when the row's type contains "bool".
        /// </summary>
        public bool Isbydz_2103
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.Isbydz_2103);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.Isbydz_2103);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads false.
        /// </summary>
        public bool IsUploadJiuLong
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUploadJiuLong);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUploadJiuLong);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Text is returned as stored.
        /// </summary>
        public string JiuLongUrl
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.JiuLongUrl);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.JiuLongUrl);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads null.
        /// </summary>
        public string JiuLongId
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.JiuLongId);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.JiuLongId);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Case-sensitive comparison decides whether a set is skipped.
        /// </summary>
        public string JiuLongKey
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.JiuLongKey);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.JiuLongKey);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting null onto text stores "" and flags the row.
        /// </summary>
        public string JiuLongSecret
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.JiuLongSecret);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.JiuLongSecret);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Read independently of the similarly named bool above; each has its own code and row.
        /// </summary>
        public bool Isbcydz_2103
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.Isbcydz_2103);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.Isbcydz_2103);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A plain auto-property, not looked up in DataParams. It starts false, neither constructor
        /// sets it, and writing it touches no row and sets no IsValueChanged.
        /// </summary>
        public bool Iscydz_acct_mulaid_pay { get; set; }

        /// <summary>
        /// Also held only in memory: its value is not read from any row, nor written to one.
        /// </summary>
        public bool IsXjzzq { get; set; }

        /// <summary>
        /// Stored "yes" reads true; stored "Y" reads false.
        /// </summary>
        public bool IsAllowChaiLingBuyin
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsAllowChaiLingBuyin);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsAllowChaiLingBuyin);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads false and ignores sets.
        /// </summary>
        public bool IsNotAllowPromotionUseYaoPin
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsNotAllowPromotionUseYaoPin);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsNotAllowPromotionUseYaoPin);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Kept as text, so a value such as "1.0" stays "1.0", unparsed.
        /// </summary>
        public string CountryDirectoryVerSion
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryDirectoryVerSion);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryDirectoryVerSion);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "varchar" reads null.
        /// </summary>
        public string CountryNotcOrgId
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryNotcOrgId);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryNotcOrgId);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Whitespace-only text is returned unchanged.
        /// </summary>
        public string CountryNotcVersion
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryNotcVersion);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryNotcVersion);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting null stores "" and flags the row.
        /// </summary>
        public string CountryNotcAppSecret
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryNotcAppSecret);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryNotcAppSecret);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "0" reads false, stored "1" reads true.
        /// </summary>
        public bool IsNotcPwdCheck
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsNotcPwdCheck);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsNotcPwdCheck);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads null.
        /// </summary>
        public string CountryRxURL
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryRxURL);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryRxURL);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting the same text returns early.
        /// </summary>
        public string CountryRxCentreAppKey
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryRxCentreAppKey);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryRxCentreAppKey);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A blank type reads null and ignores sets.
        /// </summary>
        public string CountryRxAppId
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryRxAppId);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryRxAppId);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Text is returned verbatim.
        /// </summary>
        public string CountryRxAppSecret
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryRxAppSecret);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryRxAppSecret);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Numeric-looking text stays a string.
        /// </summary>
        public string CountryRxVersion
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryRxVersion);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryRxVersion);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A plain auto-property outside DataParams: it starts null and is never filled from a row.
        /// </summary>
        public string CountryRxPharName { get; set; }

        /// <summary>
        /// Held only in memory; writes set no IsValueChanged.
        /// </summary>
        public string CountryRxPharCode { get; set; }

        /// <summary>
        /// Not backed by a row, so the constructors leave it null.
        /// </summary>
        public string CountryRxPharCertno { get; set; }

        /// <summary>
        /// Unlike the three auto-properties above, this one is backed by a row: a missing row reads
        /// null.
        /// </summary>
        public string CountryRxFixmedinsAppSecret
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryRxFixmedinsAppSecret);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.CountryRxFixmedinsAppSecret);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "yes" reads true.
        /// </summary>
        public bool IsUseYbRx
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUseYbRx);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUseYbRx);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A string setting: null when the row is missing or typed other than "string" while
        /// holding text.
        /// </summary>
        public string PrintName_YB
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.PrintName_YB);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.PrintName_YB);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }
        /// <summary>
        /// Read from its own row, independent of the similarly named property above.
        /// </summary>
        public string PrintName_YB2
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.PrintName_YB2);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.PrintName_YB2);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// An in-memory auto-property, false until set, not tied to any row.
        /// </summary>
        public bool IsUseMeishanQrCode { get; set; }
        /// <summary>
        /// Also in memory only: writing it leaves DataParams untouched.
        /// </summary>
        public bool IsSaleZhongYaoOnly { get; set; }


        /// <summary>
        /// Not backed by a row, so it starts false whatever the list holds.
        /// </summary>
        public bool IsUseSettleTimeLog { get; set; }

        // ===== 阿里巴巴追溯码属性（DataParam 动态获取） =====

        public bool IsUseAlibabaTraceCode
        {
            // A bool read from its row like the others in this class: a missing row reads false,
            // and stored "1" reads true.
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUseAlibabaTraceCode);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsUseAlibabaTraceCode);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A string setting: null when the row is missing.
        /// </summary>
        public string AlibabaEntId
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AlibabaEntId);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AlibabaEntId);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Text is returned exactly as stored.
        /// </summary>
        public string AlibabaRefEntId
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AlibabaRefEntId);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AlibabaRefEntId);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting the same text again returns early without flagging.
        /// </summary>
        public string AlibabaAppKey
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AlibabaAppKey);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AlibabaAppKey);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting null stores "" and flags the row.
        /// </summary>
        public string AlibabaAppSecret
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AlibabaAppSecret);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.AlibabaAppSecret);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "no" reads false; a row typed "string" also reads false.
        /// </summary>
        public bool IsAllowUserInputTraceCode
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsAllowUserInputTraceCode);
                return this.GetValue<bool>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.IsAllowUserInputTraceCode);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        // ===== 追溯码配置暴露（DataParam 动态获取） =====

        public bool TraceUploadEnabled
        {
            // Inline form of the same lookup and parse as the block-bodied getters; a missing row
            // reads false.
            get => this.GetValue<bool>(GetDataParam(DbConstDefinitionDataParamCode.TraceUploadEnabled));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TraceUploadEnabled);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "yes" reads true.
        /// </summary>
        public bool TraceUploadAutoEnabled
        {
            get => this.GetValue<bool>(GetDataParam(DbConstDefinitionDataParamCode.TraceUploadAutoEnabled));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TraceUploadAutoEnabled);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A blank Value reads false.
        /// </summary>
        public bool TraceUploadEnableXS
        {
            get => this.GetValue<bool>(GetDataParam(DbConstDefinitionDataParamCode.TraceUploadEnableXS));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TraceUploadEnableXS);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }
        /// <summary>
        /// Stored "1" reads true; setting true then writes "True" and flags the row.
        /// </summary>
        public bool TraceUploadEnableTR
        {
            get => this.GetValue<bool>(GetDataParam(DbConstDefinitionDataParamCode.TraceUploadEnableTR));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TraceUploadEnableTR);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }
        /// <summary>
        /// A missing row reads false and ignores sets.
        /// </summary>
        public bool TraceUploadEnableRK
        {
            get => this.GetValue<bool>(GetDataParam(DbConstDefinitionDataParamCode.TraceUploadEnableRK));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TraceUploadEnableRK);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }
        /// <summary>
        /// Stored "Y" reads false.
        /// </summary>
        public bool TraceUploadEnableTC
        {
            get => this.GetValue<bool>(GetDataParam(DbConstDefinitionDataParamCode.TraceUploadEnableTC));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TraceUploadEnableTC);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }
        /// <summary>
        /// A row typed "int" reads false here.
        /// </summary>
        public bool TraceUploadEnableXH
        {
            get => this.GetValue<bool>(GetDataParam(DbConstDefinitionDataParamCode.TraceUploadEnableXH));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TraceUploadEnableXH);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Reads never go below 60: a stored "30", a blank row and a missing row all read 60, while
        /// "90" reads 90.
        /// </summary>
        public int TraceUploadIntervalSeconds
        {
            get
            {
                var v = this.GetValue<int>(GetDataParam(DbConstDefinitionDataParamCode.TraceUploadIntervalSeconds));
                // The floor applies only on read. The setter stores what it is given, so setting
                // 30 stores "30" and flags the row, yet the property still reads 60.
                return v < 60 ? 60 : v;
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TraceUploadIntervalSeconds);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A DateTime setting: a missing row reads DateTime.MinValue, and writes drop milliseconds.
        /// </summary>
        public DateTime TraceUploadStartTime
        {
            get => this.GetValue<DateTime>(GetDataParam(DbConstDefinitionDataParamCode.TraceUploadStartTime));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TraceUploadStartTime);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "True" reads true.
        /// </summary>
        public bool TraceDownloadEnabled
        {
            get => this.GetValue<bool>(GetDataParam(DbConstDefinitionDataParamCode.TraceDownloadEnabled));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TraceDownloadEnabled);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads false.
        /// </summary>
        public bool TraceDownloadAutoEnabled
        {
            get => this.GetValue<bool>(GetDataParam(DbConstDefinitionDataParamCode.TraceDownloadAutoEnabled));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TraceDownloadAutoEnabled);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Same floor of 60 as the upload interval: a stored "0" reads 60, "120" reads 120.
        /// </summary>
        public int TraceDownloadIntervalSeconds
        {
            get
            {
                var v = this.GetValue<int>(GetDataParam(DbConstDefinitionDataParamCode.TraceDownloadIntervalSeconds));
                // Unparsable text such as "1m" reads 0 in GetValue and is then raised to 60.
                return v < 60 ? 60 : v;
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TraceDownloadIntervalSeconds);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Date-only text reads midnight on that date.
        /// </summary>
        public DateTime TraceDownloadStartTime
        {
            get => this.GetValue<DateTime>(GetDataParam(DbConstDefinitionDataParamCode.TraceDownloadStartTime));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.TraceDownloadStartTime);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        // ===== 医保数据上报配置暴露（DataParam 动态获取） =====

        public bool YbReportEnabled
        {
            // A bool read inline: a missing row reads false.
            get => this.GetValue<bool>(GetDataParam(DbConstDefinitionDataParamCode.YbReportEnabled));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbReportEnabled);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "yes" reads true.
        /// </summary>
        public bool YbReportAutoEnabled
        {
            get => this.GetValue<bool>(GetDataParam(DbConstDefinitionDataParamCode.YbReportAutoEnabled));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbReportAutoEnabled);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A blank Value reads false.
        /// </summary>
        public bool YbReportEnableBuy
        {
            get => this.GetValue<bool>(GetDataParam(DbConstDefinitionDataParamCode.YbReportEnableBuy));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbReportEnableBuy);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "0" reads false.
        /// </summary>
        public bool YbReportEnableRBuy
        {
            get => this.GetValue<bool>(GetDataParam(DbConstDefinitionDataParamCode.YbReportEnableRBuy));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbReportEnableRBuy);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A row typed "string" reads false here.
        /// </summary>
        public bool YbReportEnableSale
        {
            get => this.GetValue<bool>(GetDataParam(DbConstDefinitionDataParamCode.YbReportEnableSale));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbReportEnableSale);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Setting false over "no" writes "False" and flags the row.
        /// </summary>
        public bool YbReportEnableRSale
        {
            get => this.GetValue<bool>(GetDataParam(DbConstDefinitionDataParamCode.YbReportEnableRSale));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbReportEnableRSale);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "TRUE" reads true.
        /// </summary>
        public bool YbReportEnableStockChange
        {
            get => this.GetValue<bool>(GetDataParam(DbConstDefinitionDataParamCode.YbReportEnableStockChange));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbReportEnableStockChange);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// A missing row reads false and ignores writes.
        /// </summary>
        public bool YbReportEnableFeedetail
        {
            get => this.GetValue<bool>(GetDataParam(DbConstDefinitionDataParamCode.YbReportEnableFeedetail));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbReportEnableFeedetail);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Stored "Y" reads false.
        /// </summary>
        public bool YbReportEnableCheck
        {
            get => this.GetValue<bool>(GetDataParam(DbConstDefinitionDataParamCode.YbReportEnableCheck));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbReportEnableCheck);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Floored at 60 on read: a stored "45" reads 60, "300" reads 300.
        /// </summary>
        public int YbReportIntervalSeconds
        {
            get
            {
                var v = this.GetValue<int>(GetDataParam(DbConstDefinitionDataParamCode.YbReportIntervalSeconds));
                // A negative stored value such as "-10" also reads 60, since it is below the
                // floor.
                return v < 60 ? 60 : v;
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbReportIntervalSeconds);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }

        /// <summary>
        /// Unparsable text reads DateTime.MinValue; writes use SetValue's fixed pattern.
        /// </summary>
        public DateTime YbReportStartTime
        {
            get => this.GetValue<DateTime>(GetDataParam(DbConstDefinitionDataParamCode.YbReportStartTime));
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.YbReportStartTime);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }
        /// <summary>
        /// A string setting: null when the row is missing, untyped, or typed other than "string"
        /// while holding text; otherwise the raw stored text.
        /// </summary>
        public string Sys_BoundMachineName
        {
            get
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.Sys_BoundMachineName);
                return this.GetValue<string>(param);
            }
            set
            {
                var param = GetDataParam(DbConstDefinitionDataParamCode.Sys_BoundMachineName);
                if (param == null) { return; }
                this.SetValue(param, value);
            }
        }
    }

}
