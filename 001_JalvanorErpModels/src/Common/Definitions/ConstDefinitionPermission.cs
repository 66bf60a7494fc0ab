/*
 * Builds the full permission tree from MenuPermissionCatalog and serves it through a cached static
 * list plus code and id indexes. Generate walks each group and adds a top-level menu, its pages
 * and one button entry per allowed action. Each entry gets a Guid derived from its code, so ids
 * stay stable from run to run. AllPermissionsStatic caches the first result, and EnsureIndex
 * builds the lookup dictionaries from that cache on the first lookup. TenantId is copied into each
 * entity when it is generated, so it must be set before the first static access to appear in the
 * cached list.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Models.Common.Definitions
{
    public class ConstDefinitionPermission
    {
        /// <summary>
        /// 租户ID
        /// </summary>
        public static string TenantId { get; set; }

        /// <summary>
        /// Filled on the first read of AllPermissionsStatic and never rebuilt, so later TenantId
        /// changes do not reach it.
        /// </summary>
        private static List<SysPermissionEntity> _allPermissionsStatic;

        // ===== Code 索引（权限 Code 与 id 互转） =====
        private static Dictionary<string, SysPermissionEntity> _byCode;
        /// <summary>
        /// Keyed by Guid string with case-insensitive comparison, so upper- and lower-case ids
        /// resolve alike.
        /// </summary>
        private static Dictionary<string, string> _codeById;

        /// <summary>
        /// 静态访问权限列表（延迟初始化）。
        /// </summary>
        public static List<SysPermissionEntity> AllPermissionsStatic
        {
            get
            {
                // The list comes from an instance's AllPermissions, which calls Generate. The null
                // check makes generation happen once in the usual case.
                if (_allPermissionsStatic == null)
                {
                    var instance = new ConstDefinitionPermission();
                    _allPermissionsStatic = instance.AllPermissions;
                }
                return _allPermissionsStatic;
            }
        }

        private static void EnsureIndex()
        {
            // _byCode serves as the ready flag. It is published last with a volatile write, so a
            // reader that sees it non-null also sees _codeById.
            if (System.Threading.Volatile.Read(ref _byCode) != null) return;
            var all = AllPermissionsStatic;
            var byCode = new Dictionary<string, SysPermissionEntity>(StringComparer.Ordinal);
            var codeById = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in all)
            {
                // When codes or ids repeat, the first entry in generation order wins.
                if (!byCode.ContainsKey(p.Code)) byCode[p.Code] = p;
                var id = p.Id.ToString();
                if (!codeById.ContainsKey(id)) codeById[id] = p.Code;
            }
            // Assigned before _byCode is published, so the two indexes appear together.
            _codeById = codeById;
            System.Threading.Volatile.Write(ref _byCode, byCode);
        }

        /// <summary>按 Code 取权限实体（找不到返回 null）。</summary>
        public static SysPermissionEntity GetByCode(string code)
        {
            // Null or empty input returns null before any index is built.
            if (string.IsNullOrEmpty(code)) return null;
            EnsureIndex();
            return _byCode.TryGetValue(code, out var e) ? e : null;
        }

        /// <summary>按 Code 取权限 id（找不到返回空串）。</summary>
        public static string GetIdByCode(string code) => GetByCode(code)?.Id.ToString() ?? "";

        /// <summary>按权限 id 取 Code（找不到返回空串）。</summary>
        public static string GetCodeById(string id)
        {
            // Returns an empty string, not null, for missing input or an unknown id.
            if (string.IsNullOrEmpty(id)) return "";
            EnsureIndex();
            return _codeById.TryGetValue(id, out var c) ? c : "";
        }

        /// <summary>确定性 GUID：由权限 Code 派生。</summary>
        public static Guid CodeToGuid(string code)
        {
            using (var md5 = MD5.Create())
            {
                // MD5 yields 16 bytes, the exact length the Guid byte constructor needs. The same
                // code therefore always maps to the same Guid, and a null code hashes like an
                // empty one.
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("ralnelia.perm:" + (code ?? string.Empty))));
            }
        }

        /// <summary>
        /// 全部权限列表。
        /// 权限编码采用层级 + 动作的可读格式（<see cref="MenuPermissionCatalog"/>）：
        ///   顶级菜单   → Goods / Supplier / Purchase / …   (ParentCode = "")
        ///   页面       → Goods.List / Purchase.Order / …   (ParentCode = 顶级菜单)
        ///   操作按钮   → Goods.List.Add / Purchase.Receive.Export / … (ParentCode = 所属页面)
        /// PermissionType：1 = 菜单，2 = 操作按钮。
        /// </summary>
        public List<SysPermissionEntity> AllPermissions => Generate();

        private static List<SysPermissionEntity> Generate()
        {
            var list = new List<SysPermissionEntity>();
            // sort rises across every entry, so SortOrder is the global position. A group gets n,
            // its first page n+1, and that page's allowed actions n+2 onward.
            var sort = 0;
            foreach (var g in MenuPermissionCatalog.Groups)
            {
                // A leaf group becomes one menu entry with its route path and has no pages or
                // buttons.
                if (g.IsLeaf)
                {
                    // 顶级即页面（如 Dashboard）
                    list.Add(MakePerm(g.Code, g.Name, "", 1, g.Path, g.Icon, sort++));
                    continue;
                }

                // 顶级菜单节点（仅目录，不配按钮）
                list.Add(MakePerm(g.Code, g.Name, "", 1, null, g.Icon, sort++));

                // Pages get PermissionType 1 with the group code as parent. Their buttons get type
                // 2 with the page code as parent and a name that joins the page and action display
                // names.
                foreach (var page in g.Pages)
                {
                    // 页面级（path = 路由名）
                    list.Add(MakePerm(page.Code, page.Name, g.Code, 1, page.Path, null, sort++));

                    // 按钮级
                    foreach (var (flag, suffix, displayName) in MenuPermissionCatalog.ActionDefs)
                    {
                        // Only flags set in the page's Actions mask become buttons.
                        if ((page.Actions & flag) == 0) continue;
                        var btnCode = MenuPermissionCatalog.ActionCode(page.Code, flag);
                        list.Add(MakePerm(btnCode, $"{page.Name}-{displayName}", page.Code, 2, null, null, sort++));
                    }
                }
            }
            return list;
        }

        private static SysPermissionEntity MakePerm(string code, string name, string parentCode, int type, string resourceUrl, string icon, int sort)
        {
            // Every entity takes the current static TenantId, and a null parent code is stored as
            // an empty string.
            return new SysPermissionEntity
            {
                Id = CodeToGuid(code),
                PermissionName = name,
                Code = code,
                ParentCode = parentCode ?? string.Empty,
                ResourceUrl = resourceUrl,
                Icon = icon,
                PermissionType = type,
                SortOrder = sort,
                TenantId = TenantId
            };
        }
    }
}
