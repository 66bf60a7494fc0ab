/*
 * Resolves a promotion's operator display name, trying the saved name, then a tenant-scoped user
 * lookup, and returning an empty string whenever neither yields one.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Promotion;

internal static class PromotionDetailHelpers {
    // 促销活动流水单详情顶部「操作人」:优先使用流水单上已保存的 CreatorName，否则按 OperatorId/CreatorId 查询用户名。
    public static async Task<string> ResolveOperatorNameAsync(PromotionMainDto? main, SysUserAccountDal userDal, ICurrentUser currentUser) {
        if (main is null)
            return string.Empty;
        if (!string.IsNullOrWhiteSpace(main.CreatorName))
            return main.CreatorName!;
        // OperatorId takes precedence over CreatorId; a whitespace-only value counts as absent.
        string? creatorId = !string.IsNullOrWhiteSpace(main.OperatorId) ? main.OperatorId : main.CreatorId;
        if (string.IsNullOrWhiteSpace(creatorId) || !Guid.TryParse(creatorId, out Guid uid))
            return string.Empty;
        try {
            // Task.Run moves the synchronous lookup off the calling thread so the method can be
            // awaited.
            var user = await Task.Run(() => userDal.GetUserById(uid, currentUser.TenantId));
            return user?.UserName ?? string.Empty;
        } catch {
            return string.Empty;
        }
    }
}
