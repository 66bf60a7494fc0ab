/*
 * Builds the column definitions for a set of named data grids entirely from literal values: a
 * caller passes a grid name and gets back a list of MisSysGridviewConfig entries, one per column.
 * The single method switches on the exact name and fills a freshly allocated list with that grid's
 * entries, in ascending order of each entry's fifth argument. It returns the list, and any name
 * that is not listed, null included, yields an empty list. No state is kept between calls and no
 * call order is needed, because every call creates new objects.
 */
namespace Jalvanor.Erp.Dals;

using Jalvanor.Erp.Models.Entites;
using System.Collections.Generic;

/// <summary>
/// Implements IGridviewConfigProvider, so it can be passed wherever that interface is expected. The
/// class declares no fields and no constructor, so every instance behaves the same, and the output
/// depends only on the grid name given.
/// </summary>
public class GridviewConfigFromCodeProvider : IGridviewConfigProvider {
    /// <summary>
    /// Gets its result by matching dgvname against fourteen literal grid names and adding
    /// hard-coded entries for the one that matches. The constructor arguments for each entry are: a
    /// six-digit number; the grid name again; a field name; a Chinese caption; a position; a flag;
    /// a number that varies per column (60 to 300 here); and then false and two empty strings,
    /// which are the same in every entry in this method. Adding a grid means adding a case label,
    /// its entries and a break.
    /// </summary>
    public List<MisSysGridviewConfig> GetGridviewConfig(string dgvname) {
        // The list is created inside the call and nothing here keeps a reference to it, so the
        // caller owns it. It stays empty when no case matches.
        var list = new List<MisSysGridviewConfig>();
        // C# compares strings in a switch with ordinal, case-sensitive equality, so
        // "purchasemaindgvlist" or a name with trailing spaces matches nothing. A null dgvname
        // also matches no case label. Because there is no default branch, both of these fall
        // through to the return with an empty list.
        switch (dgvname) {
            // Purchase order header grid, with ten entries. Its first arguments do not follow the
            // positions: position 3 is 100004, position 4 is 100008 and position 5 is 100003. The
            // numbers 100009 to 100011 and 100013 are not used. Column order therefore comes from
            // the fifth argument and from the order of the Add calls, not from the first number.
            // The flag is false for the three Id fields (SupplierID, PurManId, MakerId) and true
            // for each matching name field.
            case "PurchaseMainDgvList":
                // The second argument repeats the case label. A new entry should copy it exactly,
                // otherwise the entry carries a different grid name from the one it was fetched
                // under.
                list.Add(new MisSysGridviewConfig(100001, "PurchaseMainDgvList", "OrderNo", "采购单号", 1, true, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(100002, "PurchaseMainDgvList", "OrderTime", "采购时间", 2, true, 200, false, "", ""));
                // SupplierName has 270 in the seventh argument, Remark has 300, and the rest of
                // this grid has 200, so these two are the only entries here that differ.
                list.Add(new MisSysGridviewConfig(100004, "PurchaseMainDgvList", "SupplierName", "供应商", 3, true, 270, false, "", ""));
                // This is the first of the entries whose flag is false. In the edit grid below,
                // the same SupplierID field has its flag set to true.
                list.Add(new MisSysGridviewConfig(100008, "PurchaseMainDgvList", "SupplierID", "供应商Id", 4, false, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(100003, "PurchaseMainDgvList", "TotalAmt", "合计金额", 5, true, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(100005, "PurchaseMainDgvList", "PurManName", "采购人员", 6, true, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(100006, "PurchaseMainDgvList", "PurManId", "采购人员Id", 7, false, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(100012, "PurchaseMainDgvList", "MakerName", "录入人", 8, true, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(100007, "PurchaseMainDgvList", "MakerId", "录入人Id", 9, false, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(100014, "PurchaseMainDgvList", "Remark", "备注", 10, true, 300, false, "", ""));
                break;
            // Purchase line edit grid, with 24 product-line fields. Here the last two digits of
            // each first argument equal the position: 110013 sits at position 13 and holds
            // MonCode. The same 24 field names appear in the same order in PurchaseDetailDgvList,
            // TakeoverDetailDgvList and TakeoverEditDgvList. Each block is a separate copy, so a
            // field added or renamed here has to be repeated in the other three if they are to
            // stay aligned. The seventh argument is 100 for every entry except Factory and Style,
            // which have 170.
            case "PurchaseEditDgvList":
                list.Add(new MisSysGridviewConfig(110001, "PurchaseEditDgvList", "GoodType", "商品类型", 1, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110002, "PurchaseEditDgvList", "GoodCode", "商品编码", 2, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110003, "PurchaseEditDgvList", "GoodName", "商品名称", 3, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110004, "PurchaseEditDgvList", "Factory", "生产厂家", 4, true, 170, false, "", ""));
                list.Add(new MisSysGridviewConfig(110005, "PurchaseEditDgvList", "Style", "规格", 5, true, 170, false, "", ""));
                list.Add(new MisSysGridviewConfig(110006, "PurchaseEditDgvList", "Quantity", "数量", 6, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110007, "PurchaseEditDgvList", "Unit", "单位", 7, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110008, "PurchaseEditDgvList", "Price", "价格", 8, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110009, "PurchaseEditDgvList", "TotalAmt", "合计金额", 9, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110010, "PurchaseEditDgvList", "PurTime", "采购时间", 10, true, 100, false, "", ""));
                // Unlike the header grid, SupplierID has its flag set to true here. Every entry in
                // this block has the flag set.
                list.Add(new MisSysGridviewConfig(110011, "PurchaseEditDgvList", "SupplierID", "供应商ID", 11, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110012, "PurchaseEditDgvList", "SupplierName", "供应商名称", 12, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110013, "PurchaseEditDgvList", "MonCode", "追溯码", 13, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110014, "PurchaseEditDgvList", "GoodStdCode", "商品标准码", 14, true, 100, false, "", ""));
                // The caption of PurNo is 采购单号 (purchase order number). In PurchaseDetailDgvList
                // below, OrderNo gets that same caption, so that grid ends up with two entries
                // captioned alike.
                list.Add(new MisSysGridviewConfig(110015, "PurchaseEditDgvList", "PurNo", "采购单号", 15, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110016, "PurchaseEditDgvList", "IsRetailUnit", "是否拆零", 16, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110017, "PurchaseEditDgvList", "ProductName", "通用名称", 17, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110018, "PurchaseEditDgvList", "CreateTime", "创建时间", 18, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110019, "PurchaseEditDgvList", "DoesType", "剂型", 19, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110020, "PurchaseEditDgvList", "ChkState", "审核状态", 20, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110021, "PurchaseEditDgvList", "FirstChkTime", "首次审核时间", 21, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110022, "PurchaseEditDgvList", "AdjSubmitTime", "调整提交时间", 22, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110023, "PurchaseEditDgvList", "ApvNo", "批准文号", 23, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(110024, "PurchaseEditDgvList", "FactoryAddr", "产地", 24, true, 100, false, "", ""));
                break;
            // Purchase detail grid. It has the same 24 fields as PurchaseEditDgvList, plus an
            // OrderNo entry at position 0, giving 25 entries. Positions run from 0 to 24 and first
            // arguments from 170000 to 170024. Apart from OrderNo, the captions match the edit
            // grid one for one. The seventh argument differs from the edit grid: GoodName has 170,
            // Factory and Style have 200, and the rest have 100.
            case "PurchaseDetailDgvList":
                // Position 0 puts OrderNo ahead of the shared product fields. Code that assumes
                // positions start at 1 would have to allow for this grid, TakeoverDetailDgvList
                // and QueryGoodDgvBatchList. Its caption 采购单号 is the same as the caption on PurNo
                // at position 15.
                list.Add(new MisSysGridviewConfig(170000, "PurchaseDetailDgvList", "OrderNo", "采购单号", 0, true, 190, false, "", ""));
                list.Add(new MisSysGridviewConfig(170001, "PurchaseDetailDgvList", "GoodType", "商品类型", 1, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170002, "PurchaseDetailDgvList", "GoodCode", "商品编码", 2, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170003, "PurchaseDetailDgvList", "GoodName", "商品名称", 3, true, 170, false, "", ""));
                list.Add(new MisSysGridviewConfig(170004, "PurchaseDetailDgvList", "Factory", "生产厂家", 4, true, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(170005, "PurchaseDetailDgvList", "Style", "规格", 5, true, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(170006, "PurchaseDetailDgvList", "Quantity", "数量", 6, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170007, "PurchaseDetailDgvList", "Unit", "单位", 7, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170008, "PurchaseDetailDgvList", "Price", "价格", 8, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170009, "PurchaseDetailDgvList", "TotalAmt", "合计金额", 9, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170010, "PurchaseDetailDgvList", "PurTime", "采购时间", 10, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170011, "PurchaseDetailDgvList", "SupplierID", "供应商ID", 11, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170012, "PurchaseDetailDgvList", "SupplierName", "供应商名称", 12, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170013, "PurchaseDetailDgvList", "MonCode", "追溯码", 13, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170014, "PurchaseDetailDgvList", "GoodStdCode", "商品标准码", 14, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170015, "PurchaseDetailDgvList", "PurNo", "采购单号", 15, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170016, "PurchaseDetailDgvList", "IsRetailUnit", "是否拆零", 16, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170017, "PurchaseDetailDgvList", "ProductName", "通用名称", 17, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170018, "PurchaseDetailDgvList", "CreateTime", "创建时间", 18, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170019, "PurchaseDetailDgvList", "DoesType", "剂型", 19, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170020, "PurchaseDetailDgvList", "ChkState", "审核状态", 20, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170021, "PurchaseDetailDgvList", "FirstChkTime", "首次审核时间", 21, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170022, "PurchaseDetailDgvList", "AdjSubmitTime", "调整提交时间", 22, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170023, "PurchaseDetailDgvList", "ApvNo", "批准文号", 23, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(170024, "PurchaseDetailDgvList", "FactoryAddr", "产地", 24, true, 100, false, "", ""));
                break;
            // Receiving detail grid. It mirrors PurchaseDetailDgvList entry for entry in field
            // names, positions, flags and seventh arguments, with first arguments in the 2100xx
            // range. The one caption that differs is OrderNo, which reads 收货单号 (receipt number)
            // instead of 采购单号. Because PurNo keeps 采购单号, the two order-number columns here have
            // different captions, unlike in the purchase detail grid.
            case "TakeoverDetailDgvList":
                // Position 0 and the value 190 copy the OrderNo entry of the purchase detail grid.
                // Only the caption text changes.
                list.Add(new MisSysGridviewConfig(210000, "TakeoverDetailDgvList", "OrderNo", "收货单号", 0, true, 190, false, "", ""));
                list.Add(new MisSysGridviewConfig(210001, "TakeoverDetailDgvList", "GoodType", "商品类型", 1, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210002, "TakeoverDetailDgvList", "GoodCode", "商品编码", 2, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210003, "TakeoverDetailDgvList", "GoodName", "商品名称", 3, true, 170, false, "", ""));
                list.Add(new MisSysGridviewConfig(210004, "TakeoverDetailDgvList", "Factory", "生产厂家", 4, true, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(210005, "TakeoverDetailDgvList", "Style", "规格", 5, true, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(210006, "TakeoverDetailDgvList", "Quantity", "数量", 6, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210007, "TakeoverDetailDgvList", "Unit", "单位", 7, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210008, "TakeoverDetailDgvList", "Price", "价格", 8, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210009, "TakeoverDetailDgvList", "TotalAmt", "合计金额", 9, true, 100, false, "", ""));
                // PurTime keeps the purchase-time caption 采购时间 even in this receiving grid,
                // because the whole shared field block is copied unchanged.
                list.Add(new MisSysGridviewConfig(210010, "TakeoverDetailDgvList", "PurTime", "采购时间", 10, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210011, "TakeoverDetailDgvList", "SupplierID", "供应商ID", 11, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210012, "TakeoverDetailDgvList", "SupplierName", "供应商名称", 12, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210013, "TakeoverDetailDgvList", "MonCode", "追溯码", 13, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210014, "TakeoverDetailDgvList", "GoodStdCode", "商品标准码", 14, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210015, "TakeoverDetailDgvList", "PurNo", "采购单号", 15, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210016, "TakeoverDetailDgvList", "IsRetailUnit", "是否拆零", 16, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210017, "TakeoverDetailDgvList", "ProductName", "通用名称", 17, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210018, "TakeoverDetailDgvList", "CreateTime", "创建时间", 18, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210019, "TakeoverDetailDgvList", "DoesType", "剂型", 19, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210020, "TakeoverDetailDgvList", "ChkState", "审核状态", 20, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210021, "TakeoverDetailDgvList", "FirstChkTime", "首次审核时间", 21, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210022, "TakeoverDetailDgvList", "AdjSubmitTime", "调整提交时间", 22, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210023, "TakeoverDetailDgvList", "ApvNo", "批准文号", 23, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(210024, "TakeoverDetailDgvList", "FactoryAddr", "产地", 24, true, 100, false, "", ""));
                break;
            // Receiving header grid, with fourteen entries. The first arguments 120001 to 120014
            // follow the positions, and every seventh argument is 200. Compared with
            // PurchaseMainDgvList, it adds AuditStatus, AuditorName, AuditorID and FirstChkTime,
            // and it moves MakerName to position 12, just before FirstChkTime. The flag is false
            // for four Id fields: PurManId, MakerId, SupplierID and AuditorID.
            case "TakeoverMainDgvList":
                list.Add(new MisSysGridviewConfig(120001, "TakeoverMainDgvList", "OrderNo", "收货单号", 1, true, 200, false, "", ""));
                // OrderTime is captioned 采购时间 (purchase time) here, the same as in the purchase
                // header grid, even though OrderNo above is captioned as a receipt number.
                list.Add(new MisSysGridviewConfig(120002, "TakeoverMainDgvList", "OrderTime", "采购时间", 2, true, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(120003, "TakeoverMainDgvList", "TotalAmt", "合计金额", 3, true, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(120004, "TakeoverMainDgvList", "SupplierName", "供应商", 4, true, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(120005, "TakeoverMainDgvList", "PurManName", "采购人员", 5, true, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(120006, "TakeoverMainDgvList", "PurManId", "采购人员Id", 6, false, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(120007, "TakeoverMainDgvList", "MakerId", "录入人Id", 7, false, 200, false, "", ""));
                // SupplierID comes after the maker fields in this grid, at position 8, whereas the
                // purchase header puts it at position 4, right after SupplierName.
                list.Add(new MisSysGridviewConfig(120008, "TakeoverMainDgvList", "SupplierID", "供应商Id", 8, false, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(120009, "TakeoverMainDgvList", "AuditStatus", "审核状态", 9, true, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(120010, "TakeoverMainDgvList", "AuditorName", "审核人", 10, true, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(120011, "TakeoverMainDgvList", "AuditorID", "审核人Id", 11, false, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(120012, "TakeoverMainDgvList", "MakerName", "录入人", 12, true, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(120013, "TakeoverMainDgvList", "FirstChkTime", "首次审核时间", 13, true, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(120014, "TakeoverMainDgvList", "Remark", "备注", 14, true, 200, false, "", ""));
                break;
            // Receiving line edit grid. It has the same 24 fields, captions and positions as
            // PurchaseEditDgvList, with first arguments in the 1300xx range. The only other
            // difference is the seventh argument, which is 100 for every entry here, whereas the
            // purchase edit grid gives Factory and Style 170.
            case "TakeoverEditDgvList":
                list.Add(new MisSysGridviewConfig(130001, "TakeoverEditDgvList", "GoodType", "商品类型", 1, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130002, "TakeoverEditDgvList", "GoodCode", "商品编码", 2, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130003, "TakeoverEditDgvList", "GoodName", "商品名称", 3, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130004, "TakeoverEditDgvList", "Factory", "生产厂家", 4, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130005, "TakeoverEditDgvList", "Style", "规格", 5, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130006, "TakeoverEditDgvList", "Quantity", "数量", 6, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130007, "TakeoverEditDgvList", "Unit", "单位", 7, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130008, "TakeoverEditDgvList", "Price", "价格", 8, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130009, "TakeoverEditDgvList", "TotalAmt", "合计金额", 9, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130010, "TakeoverEditDgvList", "PurTime", "采购时间", 10, true, 100, false, "", ""));
                // SupplierID has its flag set to true, matching the purchase edit grid rather than
                // the header grids, where Id fields have it false.
                list.Add(new MisSysGridviewConfig(130011, "TakeoverEditDgvList", "SupplierID", "供应商ID", 11, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130012, "TakeoverEditDgvList", "SupplierName", "供应商名称", 12, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130013, "TakeoverEditDgvList", "MonCode", "追溯码", 13, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130014, "TakeoverEditDgvList", "GoodStdCode", "商品标准码", 14, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130015, "TakeoverEditDgvList", "PurNo", "采购单号", 15, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130016, "TakeoverEditDgvList", "IsRetailUnit", "是否拆零", 16, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130017, "TakeoverEditDgvList", "ProductName", "通用名称", 17, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130018, "TakeoverEditDgvList", "CreateTime", "创建时间", 18, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130019, "TakeoverEditDgvList", "DoesType", "剂型", 19, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130020, "TakeoverEditDgvList", "ChkState", "审核状态", 20, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130021, "TakeoverEditDgvList", "FirstChkTime", "首次审核时间", 21, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130022, "TakeoverEditDgvList", "AdjSubmitTime", "调整提交时间", 22, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130023, "TakeoverEditDgvList", "ApvNo", "批准文号", 23, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(130024, "TakeoverEditDgvList", "FactoryAddr", "产地", 24, true, 100, false, "", ""));
                break;
            // Goods master grid, with 32 entries. The first arguments 140001 to 140032 follow
            // positions 1 to 32, and every flag is true. The seventh argument is 100 except for
            // GoodName (200), Factory (230) and GoodBarCode at position 4 (120). ProductName is
            // captioned 产品名称 (product name) here, whereas the purchase and receiving grids caption
            // it 通用名称 (generic name).
            case "GoodsBaseinfoMainDgvList":
                list.Add(new MisSysGridviewConfig(140001, "GoodsBaseinfoMainDgvList", "GoodCode", "商品编码", 1, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140002, "GoodsBaseinfoMainDgvList", "GoodName", "商品名称", 2, true, 200, false, "", ""));
                list.Add(new MisSysGridviewConfig(140003, "GoodsBaseinfoMainDgvList", "Factory", "生产厂家", 3, true, 230, false, "", ""));
                // GoodBarCode appears here at position 4 and again at position 20. Within this
                // grid the field name is therefore not unique, and a lookup by field name alone
                // finds two entries, captioned 商品条码 and 条码.
                list.Add(new MisSysGridviewConfig(140004, "GoodsBaseinfoMainDgvList", "GoodBarCode", "商品条码", 4, true, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(140005, "GoodsBaseinfoMainDgvList", "SalePrice", "零售价", 5, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140006, "GoodsBaseinfoMainDgvList", "ConvertRate", "包装数量", 6, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140007, "GoodsBaseinfoMainDgvList", "StkQty", "库存", 7, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140008, "GoodsBaseinfoMainDgvList", "Unit", "单位", 8, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140009, "GoodsBaseinfoMainDgvList", "DoesType", "剂型", 9, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140010, "GoodsBaseinfoMainDgvList", "RetailStkQty", "拆零库存", 10, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140011, "GoodsBaseinfoMainDgvList", "RetailUnit", "拆零单位", 11, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140012, "GoodsBaseinfoMainDgvList", "RetailPrice", "拆零价", 12, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140013, "GoodsBaseinfoMainDgvList", "ApvNo", "批准文号", 13, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140014, "GoodsBaseinfoMainDgvList", "ProductName", "产品名称", 14, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140015, "GoodsBaseinfoMainDgvList", "GoodType", "类型", 15, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140016, "GoodsBaseinfoMainDgvList", "BType", "大分类", 16, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140017, "GoodsBaseinfoMainDgvList", "MiType", "中分类", 17, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140018, "GoodsBaseinfoMainDgvList", "SubType", "小分类", 18, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140019, "GoodsBaseinfoMainDgvList", "DrgType", "药品分类", 19, true, 100, false, "", ""));
                // This is the second GoodBarCode entry. It differs from the one at position 4 in
                // caption (条码), seventh argument (100 against 120) and first argument.
                list.Add(new MisSysGridviewConfig(140020, "GoodsBaseinfoMainDgvList", "GoodBarCode", "条码", 20, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140021, "GoodsBaseinfoMainDgvList", "UseMonth", "有效期", 21, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140022, "GoodsBaseinfoMainDgvList", "IsImport", "是否进口", 22, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140023, "GoodsBaseinfoMainDgvList", "MftDateAccuracy", "生产日期精确度", 23, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140024, "GoodsBaseinfoMainDgvList", "ValidPeriodAccuracy", "有效期精确度", 24, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140025, "GoodsBaseinfoMainDgvList", "GoodStdCode", "标准码", 25, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140026, "GoodsBaseinfoMainDgvList", "ProjectCode", "医保商品", 26, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140027, "GoodsBaseinfoMainDgvList", "YBDrgType", "医保药分类", 27, true, 100, false, "", ""));
                // The field is spelled GbCode here, while QuerySaleDetailDgvList uses GBCode.
                // Under ordinal comparison these are two different strings.
                list.Add(new MisSysGridviewConfig(140028, "GoodsBaseinfoMainDgvList", "GbCode", "本位码", 28, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140029, "GoodsBaseinfoMainDgvList", "MedicalInsuranceCode", "医保标准代码", 29, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140030, "GoodsBaseinfoMainDgvList", "CountryType", "国家医保药分类", 30, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140031, "GoodsBaseinfoMainDgvList", "FactoryAddr", "产地", 31, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140032, "GoodsBaseinfoMainDgvList", "PrdctionLcsNo", "生产企业许可证号", 32, true, 100, false, "", ""));
                break;
            // Sales query header grid, with 23 entries. The first arguments 150001 to 150023
            // follow the positions. The seventh argument ranges from 80 (MZeroAmt, Integral,
            // CertType) to 130 (CertNo). The flag is false for three entries only: RxNo, YBPayAmt
            // and Remark.
            case "QuerySaleDgvList":
                list.Add(new MisSysGridviewConfig(150001, "QuerySaleDgvList", "OrderNo", "销售单号", 1, true, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(150002, "QuerySaleDgvList", "OrderTime", "交易时间", 2, true, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(150003, "QuerySaleDgvList", "CreationTime", "创建时间", 3, true, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(150004, "QuerySaleDgvList", "CorpCode", "门店编码", 4, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(150005, "QuerySaleDgvList", "CorpName", "门店名称", 5, true, 100, false, "", ""));
                // RxNo has its flag false, unlike the entries around it. The other two false
                // entries in this grid are YBPayAmt at position 10 and Remark at position 23.
                list.Add(new MisSysGridviewConfig(150006, "QuerySaleDgvList", "RxNo", "处方单号", 6, false, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(150007, "QuerySaleDgvList", "ReceivableAmt", "应收金额", 7, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(150008, "QuerySaleDgvList", "FavorableAmt", "优惠金额", 8, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(150009, "QuerySaleDgvList", "ActualAmt", "实收金额", 9, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(150010, "QuerySaleDgvList", "YBPayAmt", "医保支付金额", 10, false, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(150011, "QuerySaleDgvList", "PsnCashPay", "现金支付金额", 11, true, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(150012, "QuerySaleDgvList", "OtherPay", "其他支付金额", 12, true, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(150013, "QuerySaleDgvList", "MZeroAmt", "抹零金额", 13, true, 80, false, "", ""));
                // The field name ChangeAmt is paired with the caption 聚合支付金额 (aggregated payment
                // amount). Field names and captions are independent strings, so neither one can be
                // derived from the other.
                list.Add(new MisSysGridviewConfig(150014, "QuerySaleDgvList", "ChangeAmt", "聚合支付金额", 14, true, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(150015, "QuerySaleDgvList", "SalerCode", "销售员编码", 15, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(150016, "QuerySaleDgvList", "SalerName", "销售员姓名", 16, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(150017, "QuerySaleDgvList", "PayType", "支付类型", 17, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(150018, "QuerySaleDgvList", "Integral", "积分数", 18, true, 80, false, "", ""));
                list.Add(new MisSysGridviewConfig(150019, "QuerySaleDgvList", "PsnName", "购买人姓名", 19, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(150020, "QuerySaleDgvList", "CertType", "证件类型", 20, true, 80, false, "", ""));
                list.Add(new MisSysGridviewConfig(150021, "QuerySaleDgvList", "CertNo", "证件号码", 21, true, 130, false, "", ""));
                list.Add(new MisSysGridviewConfig(150022, "QuerySaleDgvList", "Phone", "联系电话", 22, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(150023, "QuerySaleDgvList", "Remark", "备注", 23, false, 100, false, "", ""));
                break;
            // Sales query detail grid, with 17 entries. The first arguments 160001 to 160017
            // follow the positions. Only ApvNo has its flag false. The same numbers 160001 onward
            // are used again by QuerySpecialPromotionList and QueryMemberList. The price field
            // here is Price, captioned 零售价, which is the caption the goods grids put on SalePrice.
            case "QuerySaleDetailDgvList":
                list.Add(new MisSysGridviewConfig(160001, "QuerySaleDetailDgvList", "GoodCode", "商品码", 1, true, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(160002, "QuerySaleDetailDgvList", "GoodName", "商品名称", 2, true, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(160003, "QuerySaleDetailDgvList", "GoodStdCode", "商品标准码", 3, true, 120, false, "", ""));
                // GBCode keeps this capitalisation as written; the goods grids spell the same
                // caption's field GbCode.
                list.Add(new MisSysGridviewConfig(160004, "QuerySaleDetailDgvList", "GBCode", "本位码", 4, true, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(160005, "QuerySaleDetailDgvList", "BatchNo", "批号", 5, true, 80, false, "", ""));
                list.Add(new MisSysGridviewConfig(160006, "QuerySaleDetailDgvList", "MftDate", "生产日期", 6, true, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(160007, "QuerySaleDetailDgvList", "UsefulDate", "有效日期", 7, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(160008, "QuerySaleDetailDgvList", "SaleNum", "数量", 8, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(160009, "QuerySaleDetailDgvList", "Unit", "单位", 9, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(160010, "QuerySaleDetailDgvList", "Price", "零售价", 10, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(160011, "QuerySaleDetailDgvList", "TotalAmt", "金额", 11, true, 80, false, "", ""));
                list.Add(new MisSysGridviewConfig(160012, "QuerySaleDetailDgvList", "Factory", "生产厂家", 12, true, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(160013, "QuerySaleDetailDgvList", "Style", "规格", 13, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(160014, "QuerySaleDetailDgvList", "DoesType", "剂型", 14, true, 100, false, "", ""));
                // ApvNo is the only entry in this grid whose flag is false.
                list.Add(new MisSysGridviewConfig(160015, "QuerySaleDetailDgvList", "ApvNo", "批准文号", 15, false, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(160016, "QuerySaleDetailDgvList", "SalerCode", "销售员编码", 16, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(160017, "QuerySaleDetailDgvList", "SalerName", "销售员姓名", 17, true, 80, false, "", ""));
                break;
            // Goods batch query grid, with 33 entries, 190000 to 190032. From position 5 to 32 it
            // repeats GoodsBaseinfoMainDgvList field for field, with the same captions. It differs
            // in three ways: IsChecked is added at position 0; position 4 holds Style (规格) rather
            // than GoodBarCode, so GoodBarCode appears only once here, at 20; and GoodCode is
            // captioned 商品码 rather than 商品编码. The seventh argument is 100 for every entry except
            // IsChecked, which has 60.
            case "QueryGoodDgvBatchList":
                // IsChecked, captioned 选择 (select), is placed at position 0 so that it comes
                // before every goods field. Its seventh argument of 60 is the smallest in this
                // grid.
                list.Add(new MisSysGridviewConfig(190000, "QueryGoodDgvBatchList", "IsChecked", "选择", 0, true, 60, false, "", ""));
                list.Add(new MisSysGridviewConfig(190001, "QueryGoodDgvBatchList", "GoodCode", "商品码", 1, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190002, "QueryGoodDgvBatchList", "GoodName", "商品名称", 2, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190003, "QueryGoodDgvBatchList", "Factory", "生产厂家", 3, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190004, "QueryGoodDgvBatchList", "Style", "规格", 4, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190005, "QueryGoodDgvBatchList", "SalePrice", "零售价", 5, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190006, "QueryGoodDgvBatchList", "ConvertRate", "包装数量", 6, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190007, "QueryGoodDgvBatchList", "StkQty", "库存", 7, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190008, "QueryGoodDgvBatchList", "Unit", "单位", 8, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190009, "QueryGoodDgvBatchList", "DoesType", "剂型", 9, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190010, "QueryGoodDgvBatchList", "RetailStkQty", "拆零库存", 10, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190011, "QueryGoodDgvBatchList", "RetailUnit", "拆零单位", 11, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190012, "QueryGoodDgvBatchList", "RetailPrice", "拆零价", 12, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190013, "QueryGoodDgvBatchList", "ApvNo", "批准文号", 13, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190014, "QueryGoodDgvBatchList", "ProductName", "产品名称", 14, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190015, "QueryGoodDgvBatchList", "GoodType", "类型", 15, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190016, "QueryGoodDgvBatchList", "BType", "大分类", 16, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190017, "QueryGoodDgvBatchList", "MiType", "中分类", 17, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190018, "QueryGoodDgvBatchList", "SubType", "小分类", 18, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190019, "QueryGoodDgvBatchList", "DrgType", "药品分类", 19, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190020, "QueryGoodDgvBatchList", "GoodBarCode", "条码", 20, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190021, "QueryGoodDgvBatchList", "UseMonth", "有效期", 21, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190022, "QueryGoodDgvBatchList", "IsImport", "是否进口", 22, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190023, "QueryGoodDgvBatchList", "MftDateAccuracy", "生产日期精确度", 23, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190024, "QueryGoodDgvBatchList", "ValidPeriodAccuracy", "有效期精确度", 24, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190025, "QueryGoodDgvBatchList", "GoodStdCode", "标准码", 25, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190026, "QueryGoodDgvBatchList", "ProjectCode", "医保商品", 26, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190027, "QueryGoodDgvBatchList", "YBDrgType", "医保药分类", 27, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190028, "QueryGoodDgvBatchList", "GbCode", "本位码", 28, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190029, "QueryGoodDgvBatchList", "MedicalInsuranceCode", "医保标准代码", 29, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190030, "QueryGoodDgvBatchList", "CountryType", "国家医保药分类", 30, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190031, "QueryGoodDgvBatchList", "FactoryAddr", "产地", 31, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(190032, "QueryGoodDgvBatchList", "PrdctionLcsNo", "生产企业许可证号", 32, true, 100, false, "", ""));
                break;
            // Supplier query grid, with seven entries. Its first arguments 140001 to 140007 are
            // the same numbers used by GoodsBaseinfoMainDgvList and QueryUserDgvList. Within this
            // provider, the first argument is therefore distinct only when taken together with the
            // grid name. Every flag is true, and every seventh argument is 100.
            case "QuerySupplierDgvList":
                list.Add(new MisSysGridviewConfig(140001, "QuerySupplierDgvList", "SupplierName", "供应商名称", 1, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140002, "QuerySupplierDgvList", "SupplierCode", "供应商编码", 2, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140003, "QuerySupplierDgvList", "SupplierType", "供应商类型", 3, true, 100, false, "", ""));
                // The field name Adress is carried exactly as spelled here. QueryUserDgvList and
                // QueryMemberList use Address, so the three grids do not share one field-name
                // string for this column.
                list.Add(new MisSysGridviewConfig(140004, "QuerySupplierDgvList", "Adress", "地址", 4, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140005, "QuerySupplierDgvList", "ContactPerson", "联系人", 5, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140006, "QuerySupplierDgvList", "Phone", "联系电话", 6, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140007, "QuerySupplierDgvList", "Products", "经营范围", 7, true, 100, false, "", ""));
                break;
            // User query grid, with seven entries, reusing first arguments 140001 to 140007 once
            // more. Every flag is true, including IsSys, and every seventh argument is 100.
            case "QueryUserDgvList":
                list.Add(new MisSysGridviewConfig(140001, "QueryUserDgvList", "StaffCode", "用户编码", 1, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140002, "QueryUserDgvList", "UserName", "用户名称", 2, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140003, "QueryUserDgvList", "LoginName", "登录名", 3, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140004, "QueryUserDgvList", "Sex", "性别", 4, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140005, "QueryUserDgvList", "Phone", "联系电话", 5, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140006, "QueryUserDgvList", "Address", "住址", 6, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(140007, "QueryUserDgvList", "IsSys", "系统管理员", 7, true, 100, false, "", ""));
                break;
            // Special promotion query grid, with eighteen entries. Its first arguments 160001 to
            // 160018 overlap those of QuerySaleDetailDgvList and QueryMemberList. The flag is true
            // for positions 1 to 14 and false for the last four: IsSetGoodList, CreatorName,
            // CreatorId and CreationTime. The time columns have 160 in the seventh argument, and
            // the status columns have 80.
            case "QuerySpecialPromotionList":
                list.Add(new MisSysGridviewConfig(160001, "QuerySpecialPromotionList", "OrderNo", "促销单号", 1, true, 140, false, "", ""));
                list.Add(new MisSysGridviewConfig(160002, "QuerySpecialPromotionList", "PromotionName", "促销名称", 2, true, 140, false, "", ""));
                list.Add(new MisSysGridviewConfig(160003, "QuerySpecialPromotionList", "OrderTime", "制单日期", 3, true, 160, false, "", ""));
                list.Add(new MisSysGridviewConfig(160004, "QuerySpecialPromotionList", "PromotionStartTime", "促销开始时间", 4, true, 160, false, "", ""));
                list.Add(new MisSysGridviewConfig(160005, "QuerySpecialPromotionList", "PromotionEndTime", "促销结束时间", 5, true, 160, false, "", ""));
                list.Add(new MisSysGridviewConfig(160006, "QuerySpecialPromotionList", "IsTimedPromotion", "定时促销", 6, true, 80, false, "", ""));
                // TimedStartTime and TimedEndTime are separate entries from PromotionStartTime and
                // PromotionEndTime above. Each pair has its own field name and caption.
                list.Add(new MisSysGridviewConfig(160007, "QuerySpecialPromotionList", "TimedStartTime", "定时促销开始时间", 7, true, 140, false, "", ""));
                list.Add(new MisSysGridviewConfig(160008, "QuerySpecialPromotionList", "TimedEndTime", "定时促销结束时间", 8, true, 140, false, "", ""));
                list.Add(new MisSysGridviewConfig(160009, "QuerySpecialPromotionList", "WeekPromotionDay", "每周促销日", 9, true, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(160010, "QuerySpecialPromotionList", "MonthPromotionDay", "每月促销日", 10, true, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(160011, "QuerySpecialPromotionList", "AuditStatus", "审核状态", 11, true, 80, false, "", ""));
                list.Add(new MisSysGridviewConfig(160012, "QuerySpecialPromotionList", "IsExecute", "执行状态", 12, true, 80, false, "", ""));
                list.Add(new MisSysGridviewConfig(160013, "QuerySpecialPromotionList", "AuditorName", "审核人", 13, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(160014, "QuerySpecialPromotionList", "FirstChkTime", "审核时间", 14, true, 120, false, "", ""));
                // From here to the end of the block, every entry has its flag false. The same
                // pattern of trailing false creator entries appears in QueryMemberList.
                list.Add(new MisSysGridviewConfig(160015, "QuerySpecialPromotionList", "IsSetGoodList", "限定商品列表", 15, false, 130, false, "", ""));
                list.Add(new MisSysGridviewConfig(160016, "QuerySpecialPromotionList", "CreatorName", "创建人姓名", 16, false, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(160017, "QuerySpecialPromotionList", "CreatorId", "创建人Id", 17, false, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(160018, "QuerySpecialPromotionList", "CreationTime", "创建日期", 18, false, 80, false, "", ""));
                break;
            // Member query grid, with nineteen entries, 160001 to 160019. Positions 1 to 15 have
            // their flag true. The last four, CreatorName, CreatorId, CreationTime and MemberId,
            // have it false. The integral columns from InitialIntegral to CurrIntegral sit at
            // positions 11 to 14, with seventh arguments of 100, 80, 80 and 80.
            case "QueryMemberList":
                list.Add(new MisSysGridviewConfig(160001, "QueryMemberList", "MemberCode", "会员编码", 1, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(160002, "QueryMemberList", "MemberName", "会员姓名", 2, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(160003, "QueryMemberList", "Sex", "性别", 3, true, 60, false, "", ""));
                list.Add(new MisSysGridviewConfig(160004, "QueryMemberList", "Birthday", "生日", 4, true, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(160005, "QueryMemberList", "CertType", "证件类型", 5, true, 160, false, "", ""));
                list.Add(new MisSysGridviewConfig(160006, "QueryMemberList", "CertNo", "证件号码", 6, true, 160, false, "", ""));
                list.Add(new MisSysGridviewConfig(160007, "QueryMemberList", "Phone", "联系电话", 7, true, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(160008, "QueryMemberList", "CardNo", "会员卡号", 8, true, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(160009, "QueryMemberList", "DiscountRate", "打折比率", 9, true, 80, false, "", ""));
                list.Add(new MisSysGridviewConfig(160010, "QueryMemberList", "DoCode", "快捷码", 10, true, 80, false, "", ""));
                list.Add(new MisSysGridviewConfig(160011, "QueryMemberList", "InitialIntegral", "初始积分", 11, true, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(160012, "QueryMemberList", "TotalIntegral", "累计积分", 12, true, 80, false, "", ""));
                list.Add(new MisSysGridviewConfig(160013, "QueryMemberList", "UsedIntegral", "已兑积分", 13, true, 80, false, "", ""));
                list.Add(new MisSysGridviewConfig(160014, "QueryMemberList", "CurrIntegral", "现有积分", 14, true, 80, false, "", ""));
                list.Add(new MisSysGridviewConfig(160015, "QueryMemberList", "Address", "地址", 15, true, 120, false, "", ""));
                list.Add(new MisSysGridviewConfig(160016, "QueryMemberList", "CreatorName", "创建人姓名", 16, false, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(160017, "QueryMemberList", "CreatorId", "创建人Id", 17, false, 100, false, "", ""));
                list.Add(new MisSysGridviewConfig(160018, "QueryMemberList", "CreationTime", "创建日期", 18, false, 80, false, "", ""));
                // MemberId comes last, at position 19, after the creator fields, and it carries
                // the highest first argument in this grid.
                list.Add(new MisSysGridviewConfig(160019, "QueryMemberList", "MemberId", "会员ID", 19, false, 120, false, "", ""));
                break;
        }
        // Returns the list that was built, which is empty if no case matched. The entries are
        // built new on every call and are not cached, so a caller that reorders or edits them does
        // not affect what later calls return.
        return list;
    }
}
