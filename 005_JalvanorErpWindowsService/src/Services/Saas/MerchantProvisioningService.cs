/*
 * Runs two-step merchant sign-up against a registry table. StartRegistrationAsync validates input,
 * applies a global cap and a per-IP daily cap, inserts a not-verified row and asks the Admin
 * service to file the enterprise and send a code. CompleteRegistration takes the code, marks the
 * row verified and starts provisioning in the background. Provisioning runs behind a single-permit
 * semaphore: it creates and fills the merchant database, pulls the registered data with the code
 * and marks the row ready. A failed run returns the row to not-verified so a new code can be
 * requested.
 */
using Microsoft.Extensions.DependencyInjection;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Saas;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
namespace Jalvanor.Erp.Windows.Service.Services.Saas
{
    public class MerchantProvisioningService
    {
        /// <summary>
        /// Registry status codes. A row normally moves from NotVerified to Verified, Provisioning
        /// and Ready, while Failed marks an Admin error in the first step.
        /// </summary>
        private const int StatusVerified = 0;
        private const int StatusProvisioning = 1;
        private const int StatusReady = 2;
        private const int StatusFailed = 3;
        private const int StatusNotVerified = 4;
        /// <summary>
        /// Eleven digits beginning with 1, with a second digit from 3 to 9.
        /// </summary>
        private static readonly Regex MobilePattern = new Regex(@"^1[3-9]\d{9}$", RegexOptions.Compiled);
        private readonly SaasMerchantRegistryDal Registry;
        private readonly ISystemContext SystemContext;
        private readonly IServiceScopeFactory ScopeFactory;
        /// <summary>
        /// Single permit, so at most one provisioning run proceeds at a time within this instance.
        /// </summary>
        private readonly SemaphoreSlim ProvisionGate = new SemaphoreSlim(1, 1);
        private readonly int MaxMerchants = ReadIntEnv("RALNELIA_SAAS_MAX_MERCHANTS", 200);
        private readonly int MaxPerIpPerDay = ReadIntEnv("RALNELIA_SAAS_MAX_PER_IP_PER_DAY", 3);
        public MerchantProvisioningService(SaasMerchantRegistryDal registry, ISystemContext systemContext, IServiceScopeFactory scopeFactory)
        {
            Registry = registry ?? throw new ArgumentNullException(nameof(registry));
            SystemContext = systemContext ?? throw new ArgumentNullException(nameof(systemContext));
            ScopeFactory = scopeFactory ?? throw new ArgumentNullException(nameof(scopeFactory));
        }
        /// <summary>
        /// Missing, unparsable, zero or negative values fall back. For example, "0" for the
        /// merchant cap yields 200.
        /// </summary>
        private static int ReadIntEnv(string name, int fallback) => int.TryParse(Environment.GetEnvironmentVariable(name), out int v) && v > 0 ? v : fallback;
        // 商户主键 MerchantId（32 位纯 GUID）→ tenant_id（带连字符小写）。
        private static string ToTenantId(string merchantId) => System.Guid.Parse(merchantId).ToString();
        /// <summary>开通流程第一步：同步登记商户行 + 通知后台(Admin)企业信息建档并发送验证码；成功后等待输码。</summary>
        public async Task<(bool ok, string merchantId, string error)> StartRegistrationAsync(string shopName, string mobile, string clientIp)
        {
            shopName = (shopName ?? string.Empty).Trim();
            // Control characters are removed before the length check, so the 2 to 40 limit counts
            // only the remaining UTF-16 characters.
            shopName = new string(shopName.ToCharArray().Where(c => !char.IsControl(c)).ToArray());
            if (shopName.Length < 2 || shopName.Length > 40) return (false, string.Empty, "店铺名称需 2~40 个字符");
            string normalizedMobile = (mobile ?? string.Empty).Trim();
            if (!MobilePattern.IsMatch(normalizedMobile)) return (false, string.Empty, "请输入正确的 11 位手机号（用于接收开通验证码）");
            string ip = (clientIp ?? string.Empty).Trim();
            // The IP is cut to 60 characters. An empty IP skips the per-IP limit below.
            if (ip.Length > 60) ip = ip.Substring(0, 60);
            string merchantId;
            try
            {
                if (Registry.CountAll() >= MaxMerchants) return (false, string.Empty, "体验商户名额已满，请联系我们开通");
                if (ip.Length > 0 && Registry.CountByIpSince(ip, DateTime.Today) >= MaxPerIpPerDay) return (false, string.Empty, "今日该网络的注册次数已达上限，请明天再试");
                merchantId = Guid.NewGuid().ToString("N");
                string dbName = "qwx_db_" + merchantId;
                // DbName is later spliced into CREATE DATABASE text, so a name the router rejects
                // stops registration here.
                if (!MerchantDbRouter.IsValidDbName(dbName)) return (false, string.Empty, "生成商户库名失败，请重试");
                // The row is written before the Admin call, so an Admin failure leaves a row
                // behind, marked Failed.
                Registry.Insert(new SaasMerchantEntity { MerchantId = merchantId, ShopName = shopName, ContactMobile = normalizedMobile, DbName = dbName, Status = StatusNotVerified, ClientIp = ip, CreatedTime = DateTime.Now });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "[SaaS] 商户注册登记失败");
                return (false, string.Empty, "注册暂时不可用，请稍后再试");
            }
            // 企业信息建档 + 发送验证码：由后台(Admin)统一建企业并为商户下发验证码
            try
            {
                // Admin gets the hyphenated form of the key: 0123456789abcdef0123456789abcdef
                // becomes 01234567-89ab-cdef-0123-456789abcdef.
                await SendAdminCodeAsync(ToTenantId(merchantId), normalizedMobile, shopName);
                return (true, merchantId, string.Empty);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "[SaaS] Admin 建企业/发送验证码失败: {Id}", merchantId);
                // Status update errors are ignored so the caller still gets the Admin error text.
                try { Registry.UpdateStatus(merchantId, StatusFailed, ex.Message); } catch { }
                return (false, string.Empty, "开通失败：" + ex.Message);
            }
        }
        /// <summary>重新发送验证码（仅对尚未完成开通的商户生效）。</summary>
        public async Task<(bool ok, string error)> ResendCodeAsync(string merchantId)
        {
            try
            {
                var row = Registry.GetById(merchantId);
                if (row == null) return (false, "注册记录不存在");
                // Any status but Ready, including Failed and a run in progress, may request a new
                // code. Afterwards the row is set back to NotVerified.
                if (row.Status == StatusReady) return (false, "该商户已开通完成");
                await SendAdminCodeAsync(ToTenantId(row.MerchantId), row.ContactMobile, row.ShopName);
                Registry.UpdateStatus(merchantId, StatusNotVerified, string.Empty);
                return (true, string.Empty);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "[SaaS] 重发验证码失败: {Id}", merchantId);
                return (false, ex.Message);
            }
        }
        /// <summary>通过后台(Admin)建档并发送验证码。</summary>
        private async Task SendAdminCodeAsync(string tenantId, string mobile, string shopName)
        {
            using var scope = ScopeFactory.CreateScope();
            var adminSvc = scope.ServiceProvider.GetRequiredService<AdminEntpInfoService>();
            await adminSvc.RegisterEntpAndSendCodeAsync(tenantId, mobile, shopName);
        }
        /// <summary>开通流程第二步：提交验证码，交给后台任务建库并拉取企业信息，立即返回。</summary>
        public (bool ok, string error) CompleteRegistration(string merchantId, string verifyCode)
        {
            string code = (verifyCode ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(code)) return (false, "请输入短信验证码");
            var row = Registry.GetById(merchantId);
            if (row == null) return (false, "注册记录不存在，请重新注册");
            if (row.Status == StatusReady) return (false, "该商户已开通完成，请直接登录");
            // The code is not checked here; it is only passed on to PullRegisteredAsync in the
            // background run.
            Registry.UpdateStatus(merchantId, StatusVerified, string.Empty);
            // Fire-and-forget: the caller gets success once the run is queued, and its outcome
            // shows only in the registry status.
            _ = Task.Run(() => ProvisionSafeAsync(merchantId, code));
            return (true, string.Empty);
        }
        /// <summary>服务重启恢复：把未走完开通的行置为待验证，需重新获取验证码。</summary>
        public void ResumeUnfinished(IEnumerable<string> merchantIds)
        {
            foreach (var id in merchantIds)
            {
                try
                {
                    // Each id is reset separately, so a failing update is logged and the loop
                    // continues.
                    Registry.UpdateStatus(id, StatusNotVerified, "开通被服务重启中断，请重新获取验证码继续");
                    Log.Information("[SaaS] 中断的开通行已置为待验证: {Id}", id);
                }
                catch (Exception ex) { Log.Warning(ex, "[SaaS] 回收中断开通行失败: {Id}", id); }
            }
        }
        private async Task ProvisionSafeAsync(string merchantId, string verifyCode)
        {
            // Waiting here serialises runs. A second submit for the same merchant waits, then
            // returns at the Ready check if the first run succeeded. The finally block releases
            // the gate on early returns too.
            await ProvisionGate.WaitAsync();
            var sw = Stopwatch.StartNew();
            try
            {
                var row = Registry.GetById(merchantId);
                if (row == null) return;
                if (row.Status == StatusReady) return;
                Heartbeat(merchantId, "建库开始");
                // Checked again because the name goes straight into the SQL text.
                if (!MerchantDbRouter.IsValidDbName(row.DbName)) throw new InvalidOperationException("注册表中的库名非法: " + row.DbName);
                // IF NOT EXISTS lets a retried run reuse a database left by a failed attempt.
                OrmDb.Instance.MasterFsql.Ado.ExecuteNonQuery("CREATE DATABASE IF NOT EXISTS `" + row.DbName + "` DEFAULT CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci");
                string tenantId = ToTenantId(row.MerchantId);
                // The stage callback turns each reported stage into a heartbeat status update.
                SaasProvisioningHelpers.ProvisionMerchantDb(row.DbName, SystemContext, stage => Heartbeat(merchantId, stage), tenantId);
                Heartbeat(merchantId, "拉取企业信息与授权(Admin)");
                // The Admin pull runs inside the router scope for the new database, so code
                // reading MerchantDbRouter.CurrentDbName, such as HostedSystemContext, sees that
                // database.
                using (MerchantDbRouter.EnterScope(row.DbName))
                {
                    using var scope = ScopeFactory.CreateScope();
                    var adminSvc = scope.ServiceProvider.GetRequiredService<AdminEntpInfoService>();
                    // 建企业/发送验证码由注册阶段完成；此处用验证码拉取注册信息
                    await adminSvc.PullRegisteredAsync(new PullRegisteredParam { TenantId = tenantId, Mobile = row.ContactMobile, VerifyCode = verifyCode });
                }
                // Ready is written only after all earlier steps succeeded, together with the
                // current build stamp.
                Registry.MarkReady(merchantId, SaasProvisioningHelpers.CurrentAppStamp);
                Log.Information("[SaaS] 商户开通完成: {Shop} → {Db}（耗时 {Sec:0.0}s）", row.ShopName, row.DbName, sw.Elapsed.TotalSeconds);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "[SaaS] 商户开通失败: {Id}", merchantId);
                // An outer message A with inner message B is stored as A（B）.
                string msg = ex.InnerException != null ? ex.Message + "（" + ex.InnerException.Message + "）" : ex.Message;
                // The row returns to NotVerified with the error as its message, so the user
                // requests a new code to retry.
                try { Registry.UpdateStatus(merchantId, StatusNotVerified, msg); } catch { }
            }
            finally { ProvisionGate.Release(); }
        }
        private void Heartbeat(string merchantId, string stage)
        {
            // Writes Provisioning with a time-prefixed stage text. Errors are swallowed so
            // progress reporting never aborts a run.
            try { Registry.UpdateStatus(merchantId, StatusProvisioning, $"[{DateTime.Now:HH:mm:ss}] {stage}"); Log.Information("[SaaS] 开通心跳 {Id}: {Stage}", merchantId, stage); } catch { }
        }
    }
}
