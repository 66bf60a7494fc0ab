/*
 * Edits the receipt template configuration for one receipt type at a time and shows a live HTML
 * preview. LoadType reads the stored config into the Cfg buffer and redraws the preview. Each edit
 * goes through Set, which changes Cfg in memory and redraws. The buffer is written only by save,
 * and reset restores stored defaults and reloads them. A test print renders the same sample as the
 * preview and sends it to the print bridge.
 */
using AntDesign;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Dtos.Print;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.Print;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings;

/// <summary>
/// 小票模板配置（所见即所得）。
/// </summary>
public partial class ReceiptTemplateSetting : ComponentBase
{
    [Inject] private PrintBridgeService PrintBridge { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    [Inject] private ReceiptRenderService Renderer { get; set; }
    [Inject] private PosReceiptTemplateBll ReceiptBll { get; set; }

    /// <summary>
    /// Loading starts true and is cleared after the first type is loaded; Saving is true only while
    /// a save or reset is running.
    /// </summary>
    private bool Loading = true;
    private bool Saving;

    /// <summary>当前正在编辑的票据类型（销售 / 销售退货）。</summary>
    private string ActiveType = ConstDefinition.ReceiptTypeSale;

    /// <summary>当前票据类型的配置（编辑中的缓冲区，保存时才落库）。</summary>
    private ReceiptConfigDto Cfg = new();

    /// <summary>预览纸样的 HTML（每次配置变更重绘）。</summary>
    private string PreviewHtml = string.Empty;

    /// <summary>预览：按「补打/重打」样式出一张样。</summary>
    private bool PreviewReprint;

    /// <summary>当前每行字符数（由纸张宽度与字号决定）。</summary>
    private int CharsPerLine => ReceiptRenderService.GetCharsPerLine(Cfg);

    /// <summary>字号的中文描述。</summary>
    private string FontSizeText => Cfg.FontSize switch
    {
        "s" => "小号字",
        "l" => "大号字（倍高）",
        _ => "中号字"
    };

    /// <summary>当前是否「销售退货」类型——决定预览按哪种单据渲染、哪些字段被隐去。</summary>
    private bool IsReturnType => ActiveType == ConstDefinition.ReceiptTypeSaleReturn;

    protected override void OnInitialized()
    {
        LoadType(ActiveType);
        Loading = false;
    }

    /// <summary>读取某票据类型的配置，取不到用代码侧默认值，并重绘预览。</summary>
    private void LoadType(string receiptType)
    {
        try
        {
            // A null result and a thrown exception both leave Cfg as a fresh DTO, so the preview
            // always has a config to render.
            Cfg = ReceiptBll.GetConfig(receiptType) ?? new ReceiptConfigDto();
        }
        catch (System.Exception ex)
        {
            Cfg = new ReceiptConfigDto();
            Message.Error("加载小票配置失败：" + ex.Message);
        }

        // This runs after either branch, so PreviewHtml matches the new Cfg after every load.
        Rerender();
    }

    /// <summary>按当前配置重绘一次预览纸样（无任何副作用）。</summary>
    private void Rerender()
    {
        try
        {
            // The sample depends on the reprint toggle and the active type as well as on Cfg.
            var sample = Renderer.RenderSample(Cfg, PreviewReprint, IsReturnType);
            PreviewHtml = ReceiptHtmlPreview.Build(sample);
        }
        catch (System.Exception ex)
        {
            // If rendering fails, the preview pane shows the error text instead of a receipt.
            PreviewHtml = "<pre class=\"rcpt-pre\">预览渲染失败：" + ex.Message + "</pre>";
        }
    }

    /// <summary>改一处配置并立刻重绘；不落库，直到点「保存」。</summary>
    private void Set(System.Action mutate)
    {
        // The change is applied before the redraw, so the preview shows the new value, which stays
        // unsaved until OnSaveClick.
        mutate();
        Rerender();
    }

    private void SetPaper(int w) => Set(() => Cfg.PaperWidth = w);

    private void SetFont(string f) => Set(() => Cfg.FontSize = f);

    private void SetLayout(string v) => Set(() => Cfg.DetailLayout = v);

    private void SetTracePos(string v) => Set(() => Cfg.TraceCodePosition = v);

    /// <summary>
    /// Blazor leaves out an attribute whose value is null, so unselected segments get no class.
    /// </summary>
    private string SegCls(bool on) => on ? "on" : null;

    /// <summary>切换「模拟重打」并重绘预览。</summary>
    private void OnReprintDemoChange(ChangeEventArgs e)
    {
        // Any value other than a boxed true, including null, turns the reprint preview off.
        PreviewReprint = e.Value is bool b && b;
        Rerender();
    }

    /// <summary>切到另一种票据类型（重新读取配置，未保存的修改不保留）。</summary>
    private void OnTypeChange(string t)
    {
        // Choosing the current type again does nothing, so unsaved edits are kept; any other type
        // reloads and discards them.
        if (t == ActiveType) return;
        ActiveType = t;
        LoadType(t);
    }

    private async Task OnSaveClick()
    {
        Saving = true;
        try
        {
            // Writes the in-memory buffer under the active type, off the UI thread.
            await Task.Run(() => ReceiptBll.SaveConfig(ActiveType, Cfg, null));
            await Message.Success($"「{ActiveType}」配置已保存");
        }
        catch (System.Exception ex)
        {
            await Message.Error("保存失败：" + ex.Message);
        }
        finally
        {
            // Runs whether the save succeeded or failed, so Saving never stays set.
            Saving = false;
        }
    }

    private async Task OnResetClick()
    {
        var confirmed = await Message.ConfirmAsync(
            $"确定把「{ActiveType}」恢复为出厂默认配置吗？当前的自定义内容将丢失。",
            "请确认", "确定", "取消",
            "primary");
        // Cancelling leaves the stored config and the buffer unchanged.
        if (!confirmed) return;

        Saving = true;
        try
        {
            await Task.Run(() => ReceiptBll.ResetToDefault(ActiveType));
            // Reloads so that Cfg and the preview show the defaults that were just restored.
            LoadType(ActiveType);
            await Message.Success("已恢复默认配置");
        }
        catch (System.Exception ex)
        {
            await Message.Error("恢复默认失败：" + ex.Message);
        }
        finally
        {
            Saving = false;
        }
    }

    private async Task OnPrintTestClick()
    {
        try
        {
            // Uses the current buffer, so unsaved edits are printed exactly as previewed.
            var sample = Renderer.RenderSample(Cfg, PreviewReprint, IsReturnType);
            var result = await PrintBridge.PrintReceiptLines(sample);
            // A null result returns without showing any message.
            if (result == null) return;
            if (result.Printed) await Message.Success("测试页已送打印机");
            else await Message.Error("打印失败：" + result.Error);
        }
        catch (System.Exception ex)
        {
            await Message.Error("打印测试页失败：" + ex.Message);
        }
    }
}
