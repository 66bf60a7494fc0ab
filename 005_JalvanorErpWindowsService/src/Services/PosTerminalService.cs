/*
 * Works out which point-of-sale terminal this machine is, by asking the host WebView bridge for
 * the local device identity and looking up its binding in the database. ResolveAsync and BindAsync
 * both start from GetLocalDeviceAsync, whose reply is cached in LocalDevice once obtained. On a
 * found or newly created binding, the PosId and machine GUID go into the shared terminal context
 * and are written back to the bridge's local cache. Synchronous DAL calls run through Task.Run.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Windows.Service.Services;

public class PosTerminalService
{
    private readonly WebViewBridgeService Bridge;
    private readonly PosTerminalDal TerminalDal;
    private readonly IPosTerminalContext Context;

    /// <summary>
    /// Stays null after a failed or non-WebView lookup, so the next call asks the bridge again.
    /// </summary>
    private GetLocalPosTerminalResult? LocalDevice;

    public PosTerminalService(WebViewBridgeService bridge, PosTerminalDal terminalDal, IPosTerminalContext context)
    {
        Bridge = bridge;
        TerminalDal = terminalDal;
        Context = context;
    }

    /// <summary>
    /// 读取本机 MachineGuid，查询终端绑定状态。
    /// 未绑定时返回 IsBound=false 并附带门店编号建议值。
    /// </summary>
    public async Task<PosTerminalResolveResult> ResolveAsync()
    {
        var dev = await GetLocalDeviceAsync();

        // Without a machine GUID there is nothing to look up, so both flags come back false.
        if (dev == null || string.IsNullOrWhiteSpace(dev.MachineGuid))
        {
            return new PosTerminalResolveResult
            {
                DeviceAvailable = false,
                IsBound = false
            };
        }

        var bound = await Task.Run(() => TerminalDal.GetByMachineGuid(dev.MachineGuid));

        if (bound != null)
        {
            Context.Set(bound.PosId, dev.MachineGuid);
            await Task.Run(() => TerminalDal.TouchActive(bound.Id));

            // C# 端兜底：Bridge 缓存 PosId 与 DB 不一致时更新本地缓存
            if (!string.Equals(dev.CachedPosId, bound.PosId, StringComparison.Ordinal))
            {
                await SaveLocalPosIdAsync(bound.PosId);
            }

            return new PosTerminalResolveResult
            {
                DeviceAvailable = true,
                IsBound = true,
                PosId = bound.PosId,
                Alias = bound.Alias ?? string.Empty
            };
        }

        // Unbound device: no context is set and nothing is saved; the caller gets a proposed PosId
        // to confirm before calling BindAsync.
        var suggested = await Task.Run(() => TerminalDal.GetNextSuggestedPosId());
        return new PosTerminalResolveResult
        {
            DeviceAvailable = true,
            IsBound = false,
            SuggestedPosId = suggested
        };
    }

    /// <summary>首次运行时由店长确认门店编号后调用，将终端绑定写库。</summary>
    public async Task<string> BindAsync(string posId)
    {
        var dev = await GetLocalDeviceAsync();

        if (dev == null || string.IsNullOrWhiteSpace(dev.MachineGuid))
            throw new InvalidOperationException("无法获取本机设备标识，请在禾木收银客户端中操作");

        // The PosId on the returned entity is what gets published and returned, not the posId
        // argument.
        var entity = await Task.Run(() => TerminalDal.Bind(
            posId,
            dev.MachineGuid,
            dev.DeviceGuid,
            dev.MachineName,
            string.Empty));

        Context.Set(entity.PosId, dev.MachineGuid);
        await SaveLocalPosIdAsync(entity.PosId);
        return entity.PosId;
    }

    private async Task<GetLocalPosTerminalResult?> GetLocalDeviceAsync()
    {
        if (LocalDevice != null) return LocalDevice;

        try
        {
            // Outside WebView2 the bridge action is never called and null is returned uncached.
            var isWebView = await Bridge.IsInWebView2Async();
            if (!isWebView) return null;

            LocalDevice = await Bridge.CallAsync<GetLocalPosTerminalResult>(
                BridgeActions.GetLocalPosTerminal, null);
        }
        catch
        {
            LocalDevice = null;
        }

        return LocalDevice;
    }

    /// <summary>
    /// Any exception from the cache write is caught, so resolve and bind still return their result.
    /// </summary>
    private async Task SaveLocalPosIdAsync(string posId)
    {
        try
        {
            await Bridge.CallAsync<SaveLocalPosIdResult>(
                BridgeActions.SaveLocalPosId,
                new SaveLocalPosIdInput { PosId = posId });
        }
        catch
        {
        }
    }

    public Task<string> GetSuggestedPosIdAsync() =>
        Task.Run(() => TerminalDal.GetNextSuggestedPosId());
}

/// <summary>
/// PosId and Alias are filled only when IsBound, SuggestedPosId only when the device is available
/// but unbound.
/// </summary>
public class PosTerminalResolveResult
{
    public bool DeviceAvailable { get; set; }
    public bool IsBound { get; set; }
    public string PosId { get; set; } = string.Empty;
    public string Alias { get; set; } = string.Empty;
    public string SuggestedPosId { get; set; } = string.Empty;
}
