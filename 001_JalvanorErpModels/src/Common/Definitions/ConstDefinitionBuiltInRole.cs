/*
 * Maps each built-in role code to its fixed set of permission codes and turns that set into
 * permission ids. The store manager gets every code in the generated permission list. The other
 * five roles get lists built by lambdas in FixedPermissions from three helpers: Full adds a page
 * with every action the catalog allows, Some adds a page with chosen actions, and View adds only
 * page codes. Since those lists are lambdas, QualityPages, declared after them, is already set
 * when they run. Every call returns a fresh HashSet, so callers may change it freely.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Models.Common.Definitions
{
    public static class ConstDefinitionBuiltInRole
    {
        /// <summary>
        /// Returns codes, not ids. A role code that is neither the store manager nor a
        /// FixedPermissions key gives an empty set. Matching is ordinal and case-sensitive, so
        /// "store_manager" gets nothing.
        /// </summary>
        public static HashSet<string> GetFixedPermissionCodes(string roleCode)
        {
            // 店长：拥有所有权限（返回全量权限 Code 集合）
            if (roleCode == RoleCodes.STORE_MANAGER)
            {
                // The set covers top-level menus, pages and action buttons, because
                // AllPermissionsStatic holds all three levels.
                return new HashSet<string>(ConstDefinitionPermission.AllPermissionsStatic.Select(p => p.Code));
            }

            // The getter runs on every call, so the enumerable chain is rebuilt each time. The
            // HashSet collapses any code that two helpers both produce.
            return FixedPermissions.TryGetValue(roleCode, out var getter)
                ? new HashSet<string>(getter())
                : new HashSet<string>();
        }

        public static HashSet<string> GetFixedPermissionIds(string roleCode)
        {
            var codes = GetFixedPermissionCodes(roleCode);
            // The early return avoids scanning the whole permission list when the role has no
            // codes.
            if (codes.Count == 0) return new HashSet<string>();
            // Codes with no entry in the generated permission list are dropped, so this id set can
            // be smaller than the code set.
            return new HashSet<string>(
                ConstDefinitionPermission.AllPermissionsStatic
                    .Where(p => codes.Contains(p.Code))
                    .Select(p => p.Id.ToString()));
        }

        public static bool IsFixedPermission(string roleCode, string permissionCode)
        {
            // The role's whole set is rebuilt for each single check.
            return GetFixedPermissionCodes(roleCode).Contains(permissionCode);
        }

        /// <summary>
        /// Returns the RoleNameMap keys, which are all six codes, including STORE_MANAGER, which
        /// has no FixedPermissions entry.
        /// </summary>
        public static string[] GetAllBuiltInRoleCodes() => RoleNameMap.Keys.ToArray();

        /// <summary>完整页面：页面 path + 该页面允许的全部操作。</summary>
        private static IEnumerable<string> Full(params string[] pageCodes)
        {
            foreach (var pageCode in pageCodes)
            {
                // The page code is yielded before the catalog lookup, so an unknown page still
                // adds its own code but no actions.
                yield return pageCode;
                var page = MenuPermissionCatalog.AllPages.FirstOrDefault(p => p.Code == pageCode);
                if (page == null) continue;
                foreach (var (flag, _, _) in MenuPermissionCatalog.ActionDefs)
                {
                    // Actions follow ActionDefs order, one for each flag set in the page's Actions
                    // mask. For example, a page that allows Add and Export gives its own code plus
                    // two action codes.
                    if ((page.Actions & flag) != 0)
                        yield return MenuPermissionCatalog.ActionCode(pageCode, flag);
                }
            }
        }

        /// <summary>部分操作：页面 path + 指定操作。</summary>
        private static IEnumerable<string> Some(string pageCode, MenuAction actions)
        {
            // Unlike Full, the requested flags are not checked against the page's allowed Actions,
            // so each requested flag yields a code.
            yield return pageCode;
            foreach (var (flag, _, _) in MenuPermissionCatalog.ActionDefs)
            {
                if ((actions & flag) != 0)
                    yield return MenuPermissionCatalog.ActionCode(pageCode, flag);
            }
        }

        /// <summary>只看页面（不生成操作按钮）。</summary>
        private static IEnumerable<string> View(params string[] pageCodes) => pageCodes;

        /// <summary>
        /// Display names keyed by role code strings. These literals equal the RoleCodes constants.
        /// </summary>
        public static readonly Dictionary<string, string> RoleNameMap = new Dictionary<string, string>
        {
            ["STORE_MANAGER"] = "店长",
            ["SALESPERSON"] = "销售员",
            ["QA_APPROVER"] = "质量管理员",
            ["QA_DIRECTOR"] = "质量负责人",
            ["PURCHASER"] = "采购员",
            ["WAREHOUSE_KEEPER"] = "库管员",
        };

        /// <summary>
        /// 固定内置角色权限表（对齐历史需求与隔离清单）。Code 与 <see cref="MenuPermissionCatalog"/> 一致。
        /// 已删除入口（采购计划发布/发起采购入口/采购审批/核准采购入库/待退货订单 及-生成按钮）不再包含。
        /// </summary>
        private static readonly Dictionary<string, Func<IEnumerable<string>>> FixedPermissions =
            new Dictionary<string, Func<IEnumerable<string>>>
            {
                [RoleCodes.SALESPERSON] = () => new[] { "Dashboard" }
                    .Concat(Some("Goods.List", MenuAction.Add | MenuAction.Edit))
                    .Concat(Full("Member.List"))
                    .Concat(View("Member.LevelConfig", "Member.IntegralPlan", "Member.BalanceRecord", "Member.IntegralRecord"))
                    .Concat(View("Inventory.Query"))
                    .Concat(View("Analysis.SaleRecord", "Analysis.MemberSale", "Analysis.DailySale", "Analysis.ShiftHandover")),

                [RoleCodes.QA_APPROVER] = () => new[] { "Dashboard" }
                    .Concat(Full(QualityPages))
                    .Concat(Full("Purchase.Receive"))
                    .Concat(View("Inventory.Query")),

                [RoleCodes.QA_DIRECTOR] = () => new[] { "Dashboard" }
                    .Concat(Full(QualityPages))
                    .Concat(Full("Goods.FirstApproval", "Supplier.FirstApproval"))
                    .Concat(Some("Goods.List", MenuAction.Add | MenuAction.Edit))
                    .Concat(Some("Supplier.List", MenuAction.Add | MenuAction.Edit))
                    .Concat(Full("Purchase.Receive")),

                [RoleCodes.PURCHASER] = () => new[] { "Dashboard" }
                    .Concat(Full("Purchase.Shortage", "Purchase.Rfq", "Purchase.Order", "Purchase.Receive", "Purchase.In", "Purchase.Reject", "Purchase.Return"))
                    .Concat(Some("Goods.List", MenuAction.Add | MenuAction.Edit))
                    .Concat(Some("Supplier.List", MenuAction.Add | MenuAction.Edit))
                    .Concat(Full("Supplier.FirstApproval"))
                    .Concat(View("Inventory.Query"))
                    .Concat(View("Analysis.PurchaseBoard", "Analysis.PurchaseAnalysis", "Analysis.PriceTrend", "Analysis.Replenishment",
                                 "Analysis.PurchasePlan", "Analysis.SupplierCompare", "Supplier.Account")),

                [RoleCodes.WAREHOUSE_KEEPER] = () => new[] { "Dashboard" }
                    .Concat(Full("Inventory.Query", "Inventory.Warning", "Inventory.Check", "Inventory.LossGain",
                                 "Inventory.Destroy", "Inventory.ChaiLing", "Inventory.CostChange", "Inventory.BatchShelf"))
                    .Concat(View("Inventory.BatchRecord", "Inventory.BatchRecordSubtotal", "Inventory.CorrectionRecord",
                                 "Inventory.TraceCode", "Inventory.TraceCodeUsage"))
                    .Concat(Full("Goods.Warehouse"))
                    .Concat(Full("Purchase.Receive", "Purchase.In", "Purchase.Reject", "Purchase.Return"))
                    .Concat(Some("Goods.List", MenuAction.Add | MenuAction.Edit))
            };

        /// <summary>质量体系全部页面（质量管理员 / 质量负责人共用）。</summary>
        private static readonly string[] QualityPages =
        {
            "Quality.Training", "Quality.StaffTraining", "Quality.StaffMedical", "Quality.DeviceRegister",
            "Quality.DeviceMaintenance", "Quality.Sanitation", "Quality.TempHumidity", "Quality.Display",
            "Quality.DisplayPlan", "Quality.QingDou", "Quality.ZhuangDou", "Quality.ReceivingRecord",
            "Quality.DefectiveDrug", "Quality.QualityFile", "Quality.DrugMaintenance", "Quality.BatchProhibition",
            "Quality.AfterSales", "Quality.DrugRecall", "Quality.Documents"
        };

        /// <summary>
        /// String constants for the six role codes, used as keys in FixedPermissions and matching
        /// the RoleNameMap keys.
        /// </summary>
        public static class RoleCodes
        {
            public const string STORE_MANAGER = "STORE_MANAGER";
            public const string SALESPERSON = "SALESPERSON";
            public const string QA_APPROVER = "QA_APPROVER";
            public const string QA_DIRECTOR = "QA_DIRECTOR";
            public const string PURCHASER = "PURCHASER";
            public const string WAREHOUSE_KEEPER = "WAREHOUSE_KEEPER";
        }
    }
}
