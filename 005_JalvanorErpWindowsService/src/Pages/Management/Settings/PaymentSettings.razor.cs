/*
 * Renders the settings page for the merchant payment-gateway credentials that cashier scan-to-pay
 * uses, and lets the user reload, save or test them. On init and on reset, BindingDataSource reads
 * the stored config into Current, and FillForm copies it into the v-prefixed form fields. The
 * inputs write edits back into those same fields through Value/ValueChanged bindings. Save checks
 * the fields with Validate, turns them into an entity with BuildEntity, passes a typed private key
 * through PayCredentialProtector.Protect, stores the result and refills the form from the returned
 * entity. The private key is never copied back into the form; HasSavedPrivateKey drives that
 * field's label, placeholder and validation instead.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.Payment;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings;

/// <summary>
/// 聚合支付设置页面（收银扫码收款）
/// </summary>
[Route("/management/settings/payment")]
public class PaymentSettings : ComponentBase
{
    /// <summary>
    /// Inline style applied to every single-line TextInput, so all text fields render at the same
    /// fixed width.
    /// </summary>
    private const string FieldW = "width:320px";

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private HuifuPayService PayService { get; set; } = default!;

    [Inject]
    private PayMerchantConfigDal ConfigDal { get; set; } = default!;

    [Inject]
    private AppMessageService Message { get; set; } = default!;

    //当前配置（为空表示尚未保存过）
    private PayMerchantConfigEntity? Current;

    //表单值
    private bool vEnabled;
    /// <summary>
    /// Form state that the inputs bind to; FillForm overwrites these fields and BuildEntity reads
    /// them, so they are the only link between the UI and the stored entity.
    /// </summary>
    private string vSysId = string.Empty;
    private string vProductId = string.Empty;
    private string vHuifuId = string.Empty;
    private string vPrivateKey = string.Empty;
    private string vHuifuPublicKey = string.Empty;
    private string vGatewayUrl = string.Empty;
    private string vNotifyUrl = string.Empty;
    private string vRemark = string.Empty;

    /// <summary>
    /// Passed to the save and test buttons as Loading. A handler sets one before its first await
    /// and clears it in finally, so the button spins during the call and stops even when the call
    /// throws.
    /// </summary>
    private bool Saving;
    private bool Testing;

    /// <summary>是否已保存过私钥</summary>
    private bool HasSavedPrivateKey => Current != null && !string.IsNullOrWhiteSpace(Current.PrivateKey);

    /// <summary>私钥输入框标签（已配置时标明，避免把它错当成还没填）</summary>
    private string PrivateKeyLabel => HasSavedPrivateKey ? "商户私钥（已配置）" : "商户私钥";

    /// <summary>私钥输入框提示</summary>
    private string PrivateKeyPlaceholder => HasSavedPrivateKey ? "已配置，留空表示不修改；需要更换时粘贴新私钥" : "请粘贴商户私钥";

    /// <summary>
    /// 页面布局
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The page is built as a render tree rather than markup. The header buttons and the body
        // go into EditPageLayout as RenderFragment parameters.
        builder.OpenComponent<EditPageLayout>(0);
        builder.AddAttribute(1, "Title", "聚合支付");
        builder.AddAttribute(2, "Subtitle", "配置本店在汇付的收款凭据，配置并启用后收银台可扫顾客付款码收款");
        builder.AddAttribute(3, "HeaderActions", (RenderFragment)BuildHeaderActions);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// 顶部操作按钮
    /// </summary>
    private void BuildHeaderActions(RenderTreeBuilder builder)
    {
        // Each button is wrapped by ActionItem; the flag argument becomes the button's Loading
        // state and only save passes a button type.
        builder.AddContent(0, ActionItem("线上收款开通", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpenOnboardingClick)));
        builder.AddContent(1, ActionItem("支付流水", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpenFlowClick)));
        builder.AddContent(2, ActionItem("测试连接", EventCallback.Factory.Create<MouseEventArgs>(this, OnTestClick), Testing));
        builder.AddContent(3, ActionItem("重置", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick)));

        // Only the save button is placed inside PermView with Action set to Edit; the other four
        // buttons render outside it.
        builder.OpenComponent<PermView>(4);
        builder.AddAttribute(5, "Action", "Edit");
        builder.AddAttribute(6, "ChildContent", ActionItem("保存设置", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick), Saving, "primary"));
        builder.CloseComponent();
    }

    /// <summary>
    /// 页面主体
    /// </summary>
    private void BuildContent(RenderTreeBuilder builder)
    {
        // Each section and item is opened in its own region by the helpers below, so the 0-based
        // sequence numbers used inside each lambda don't collide with those of sibling sections.
        BuildSection(builder, 0, "收款开关", body =>
        {
            BuildSpItem(body, 0, "启用扫码收款", "关闭时收银台「收款码」页签维持台牌码模式，由收银员目视核对到账", item =>
            {
                // Switch is bound the same way as the text inputs: the current value, a callback
                // that writes vEnabled, and the expression naming the bound field.
                item.OpenComponent<Switch>(0);
                item.AddAttribute(1, "Value", vEnabled);
                item.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => vEnabled = value));
                item.AddAttribute(3, "ValueExpression", (Expression<Func<bool>>)(() => vEnabled));
                item.CloseComponent();
            });
        });

        BuildSection(builder, 1, "商户信息", body =>
        {
            BuildSpItem(body, 0, "系统号", "汇付分配的 sys_id",
                TextInput(vSysId, value => vSysId = value, () => vSysId));
            BuildSpItem(body, 1, "产品号", "汇付分配的 product_id",
                TextInput(vProductId, value => vProductId = value, () => vProductId));
            BuildSpItem(body, 2, "商户号", "本店在汇付的商户号 huifu_id",
                TextInput(vHuifuId, value => vHuifuId = value, () => vHuifuId));
            BuildSpItem(body, 3, "网关地址", "留空按汇付生产地址",
                TextInput(vGatewayUrl, value => vGatewayUrl = value, () => vGatewayUrl, "https://api.huifu.com"));
        });

        BuildSection(builder, 2, "密钥", body =>
        {
            // Both keys use the multi-line BuildKeyItem. The private key's label and placeholder
            // are computed from HasSavedPrivateKey on every render, so they change once Current
            // holds a key.
            BuildKeyItem(body, 0, PrivateKeyLabel, "用于给发出的请求加签，只保存不回显", PrivateKeyPlaceholder,
                vPrivateKey, value => vPrivateKey = value, () => vPrivateKey);
            BuildKeyItem(body, 1, "汇付公钥", "用于校验汇付返回的响应，配错会导致收款一律判为状态未知", "请粘贴汇付公钥",
                vHuifuPublicKey, value => vHuifuPublicKey = value, () => vHuifuPublicKey);
        });

        BuildSection(builder, 3, "其它", body =>
        {
            BuildSpItem(body, 0, "异步通知地址", "选填。门店机器一般没有公网地址，留空即可，支付结果以主动查单为准",
                TextInput(vNotifyUrl, value => vNotifyUrl = value, () => vNotifyUrl));
            BuildSpItem(body, 1, "备注", null,
                TextInput(vRemark, value => vRemark = value, () => vRemark));
        });
    }

    /// <summary>
    /// 顶部的一个按钮
    /// </summary>
    private RenderFragment ActionItem(string text, EventCallback<MouseEventArgs> onClick, bool loading = false, string? type = null) => builder =>
    {
        // The fragment captures text, onClick, loading and type when ActionItem is called. A
        // re-render calls ActionItem again and so picks up the new Saving or Testing value.
        builder.OpenComponent<SpaceItem>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<Button>(0);
            // With type null no Type attribute is added, and the button keeps the component's
            // default look.
            if (type != null)
            {
                itemBuilder.AddAttribute(1, "Type", type);
            }
            itemBuilder.AddAttribute(2, "Loading", loading);
            itemBuilder.AddAttribute(3, "OnClick", onClick);
            itemBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, text)));
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// 一个分组
    /// </summary>
    private static void BuildSection(RenderTreeBuilder builder, int sequence, string title, RenderFragment body)
    {
        // OpenRegion gives the caller's sequence number one slot and starts a fresh numbering
        // scope inside, so the fixed numbers 0–7 can repeat across all four sections.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sp-section");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "sp-section-title");
        builder.AddContent(4, title);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "sp-section-body");
        builder.AddContent(7, body);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// 一个设置项
    /// </summary>
    private static void BuildSpItem(RenderTreeBuilder builder, int sequence, string label, string? desc, RenderFragment content)
    {
        // Wrapped in a region for the same reason as BuildSection. The Desc attribute is left off
        // when desc is null, which is how the remark item appears with no description.
        builder.OpenRegion(sequence);
        builder.OpenComponent<SpItem>(0);
        builder.AddAttribute(1, "Label", label);
        if (desc != null)
        {
            builder.AddAttribute(2, "Desc", desc);
        }
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// 单行输入框
    /// </summary>
    private RenderFragment TextInput(string value, Action<string> setValue, Expression<Func<string>> valueExpression, string? placeholder = null) => builder =>
    {
        // Placeholder is set only when given. The gateway URL field is the one caller that passes
        // one.
        builder.OpenComponent<Input<string>>(0);
        if (placeholder != null)
        {
            builder.AddAttribute(1, "Placeholder", placeholder);
        }
        builder.AddAttribute(2, "Style", FieldW);
        builder.AddAttribute(3, "Value", value);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddAttribute(5, "ValueExpression", valueExpression);
        builder.CloseComponent();
    };

    /// <summary>
    /// 密钥输入项（多行）
    /// </summary>
    private void BuildKeyItem(RenderTreeBuilder builder, int sequence, string label, string desc, string placeholder,
        string value, Action<string> setValue, Expression<Func<string>> valueExpression)
    {
        // Builds the sp-item markup by hand instead of using SpItem, so the right column can
        // stretch (flex:1, min-width:0) and the TextArea can take the full width. Unlike
        // BuildSpItem, desc is always added.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sp-item");
        builder.AddAttribute(2, "style", "align-items:flex-start;");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "sp-item-left");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "sp-item-label");
        builder.AddContent(7, label);
        builder.CloseElement();
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "sp-item-desc");
        builder.AddContent(10, desc);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "sp-item-right");
        builder.AddAttribute(13, "style", "flex:1; min-width:0; margin-left:24px;");
        // The u suffix makes Rows an unsigned value; Blazor matches attribute values to the
        // parameter's type when it sets them.
        builder.OpenComponent<TextArea>(14);
        builder.AddAttribute(15, "Rows", 4u);
        builder.AddAttribute(16, "Placeholder", placeholder);
        builder.AddAttribute(17, "Style", "width:100%");
        builder.AddAttribute(18, "Value", value);
        builder.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddAttribute(20, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Runs once when the component is first initialized; loading, filling the form and reporting
    /// errors are all handled in BindingDataSource.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await BindingDataSource();
    }

    /// <summary>
    /// 绑定数据源
    /// </summary>
    private async Task BindingDataSource()
    {
        // A load failure is shown as an error message and not rethrown. In that case Current and
        // the form fields keep whatever values they held before.
        try
        {
            Current = await ConfigDal.GetConfigAsync();
            FillForm();
        }
        catch (Exception ex)
        {
            await Message.Error($"加载聚合支付设置失败：{ex.Message}");
        }
    }

    /// <summary>
    /// 把当前配置填入表单
    /// </summary>
    private void FillForm()
    {
        // The private-key box is emptied on every fill, so a key typed before a save or reset
        // disappears afterward and the stored key is never shown.
        vPrivateKey = string.Empty;
        // A null Current means nothing has been saved yet. The form then starts disabled, with
        // empty text fields and the default gateway URL.
        if (Current == null)
        {
            vEnabled = false;
            vSysId = string.Empty;
            vProductId = string.Empty;
            vHuifuId = string.Empty;
            vHuifuPublicKey = string.Empty;
            vGatewayUrl = "https://api.huifu.com";
            vNotifyUrl = string.Empty;
            vRemark = string.Empty;
            return;
        }

        vEnabled = Current.Enabled;
        vSysId = Current.SysId;
        vProductId = Current.ProductId;
        vHuifuId = Current.HuifuId;
        vHuifuPublicKey = Current.HuifuPublicKey;
        // A blank stored gateway URL shows as the default one, matching the fallback BuildEntity
        // applies when saving.
        vGatewayUrl = string.IsNullOrWhiteSpace(Current.GatewayUrl) ? "https://api.huifu.com" : Current.GatewayUrl;
        vNotifyUrl = Current.NotifyUrl;
        vRemark = Current.Remark;
    }

    /// <summary>
    /// 保存
    /// </summary>
    private async Task OnSaveClick()
    {
        // Validate returns an empty string when the fields pass, so any non-empty result is the
        // warning to show and saving stops there.
        var vValidMessage = Validate();
        if (!string.IsNullOrEmpty(vValidMessage))
        {
            await Message.Warning(vValidMessage);
            return;
        }

        // Set before the first await so the render that Blazor does at that await already shows
        // the save button as loading.
        Saving = true;
        try
        {
            // The entity's PrivateKey is set after BuildEntity. A blank box leaves it as an empty
            // string, and otherwise the trimmed key goes through Protect. For example, a box
            // holding " abc " stores Protect("abc").
            var vEntity = BuildEntity();

            //私钥留空表示沿用原值，不覆盖为空
            vEntity.PrivateKey = string.IsNullOrWhiteSpace(vPrivateKey)
                ? string.Empty
                : PayCredentialProtector.Protect(vPrivateKey.Trim());

            // Current becomes the entity that SaveConfigAsync returns, so HasSavedPrivateKey, the
            // key label and later tests all use what was stored rather than what was typed.
            Current = await ConfigDal.SaveConfigAsync(vEntity);
            // Refilling after the save also clears the typed private key and trims every visible
            // field to the saved values.
            FillForm();
            await Message.Success("保存成功");
        }
        catch (Exception ex)
        {
            await Message.Error($"保存失败：{ex.Message}");
        }
        finally
        {
            Saving = false;
        }
    }

    /// <summary>
    /// 测试连接
    /// </summary>
    private async Task OnTestClick()
    {
        // The test does not call Validate. It sends whatever the form holds, including unsaved
        // edits, so an incomplete form is reported by the service rather than by the page.
        Testing = true;
        try
        {
            // The local vPrivateKey hides the field of the same name, which is why the field is
            // read through this below. A blank box with no saved config sends Unprotect of an
            // empty string.
            var vEntity = BuildEntity();

            //私钥输入框为空时用已保存的那份测试
            var vPrivateKey = string.IsNullOrWhiteSpace(this.vPrivateKey)
                ? PayCredentialProtector.Unprotect(Current?.PrivateKey ?? string.Empty)
                : this.vPrivateKey.Trim();

            // The service returns a success flag and a message. The flag only decides whether the
            // message is shown as success or as an error.
            var (vSucceed, vMessage) = await PayService.TestConnectionAsync(vEntity, vPrivateKey);
            if (vSucceed)
            {
                await Message.Success(vMessage);
            }
            else
            {
                await Message.Error(vMessage);
            }
        }
        catch (Exception ex)
        {
            await Message.Error($"测试失败：{ex.Message}");
        }
        finally
        {
            Testing = false;
        }
    }

    /// <summary>
    /// 重置/刷新
    /// </summary>
    private async Task OnResetClick()
    {
        // Reset reloads from the store and calls FillForm again, throwing away every unsaved edit,
        // including a typed private key.
        await BindingDataSource();
    }

    /// <summary>
    /// 打开开通向导
    /// </summary>
    private void OnOpenOnboardingClick()
    {
        // Navigates within the app without a full page reload and adds a browser history entry
        // instead of replacing the current one.
        Navigation.NavigateTo("/management/settings/payment/onboard", false, false);
    }

    /// <summary>
    /// 打开支付流水
    /// </summary>
    private void OnOpenFlowClick()
    {
        Navigation.NavigateTo("/management/settings/payment-flow", false, false);
    }

    /// <summary>
    /// 根据界面填的值构建实体
    /// </summary>
    private PayMerchantConfigEntity BuildEntity()
    {
        // Trims each text field and turns null into an empty string. PrivateKey is left unset
        // here, so callers decide how the key is filled.
        return new PayMerchantConfigEntity
        {
            Enabled = vEnabled,
            SysId = vSysId?.Trim() ?? string.Empty,
            ProductId = vProductId?.Trim() ?? string.Empty,
            HuifuId = vHuifuId?.Trim() ?? string.Empty,
            HuifuPublicKey = vHuifuPublicKey?.Trim() ?? string.Empty,
            GatewayUrl = string.IsNullOrWhiteSpace(vGatewayUrl) ? "https://api.huifu.com" : vGatewayUrl.Trim(),
            NotifyUrl = vNotifyUrl?.Trim() ?? string.Empty,
            Remark = vRemark?.Trim() ?? string.Empty,
        };
    }

    /// <summary>
    /// 校验：只在打开"聚合扫码收款"时检查收款凭据，其它字段留空也能保存
    /// </summary>
    private string Validate()
    {
        // When scan-to-pay is off nothing is checked, so an incomplete set of credentials can be
        // saved as long as it stays disabled.
        if (!vEnabled)
        {
            return string.Empty;
        }

        if (string.IsNullOrWhiteSpace(vSysId))
        {
            return "启用扫码收款需要填写系统号";
        }

        if (string.IsNullOrWhiteSpace(vProductId))
        {
            return "启用扫码收款需要填写产品号";
        }

        if (string.IsNullOrWhiteSpace(vHuifuId))
        {
            return "启用扫码收款需要填写商户号";
        }

        if (string.IsNullOrWhiteSpace(vHuifuPublicKey))
        {
            return "启用扫码收款需要填写汇付公钥";
        }

        // The private key passes if one is typed or one is already saved. For example,
        // Current.PrivateKey set and an empty box means no warning.
        if (string.IsNullOrWhiteSpace(vPrivateKey) && !HasSavedPrivateKey)
        {
            return "启用扫码收款需要填写商户私钥";
        }

        // The fields are checked in a fixed order and only the first missing one is reported, so
        // fixing one field can bring up the next message.
        return string.Empty;
    }
}
