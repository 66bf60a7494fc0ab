/*
 * Implements the medical-insurance SI channel by forwarding each SDK call across the WebView
 * bridge, so the client that has the insurance library loaded does the work. Each method builds a
 * bridge input object. Request objects travel as a type name plus JSON. The shared para is first
 * filled with operator and tenant data, then serialized. The method blocks on the round trip
 * through CallSync and unpacks the typed result. When the client sends ParaJson back, the caller's
 * para is replaced by a freshly deserialized object, so outputs written on the client side come
 * back through the ref parameter. Bridge failures become para.Output.Error text, an out error
 * string, false, empty strings or empty arrays instead of exceptions.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Models.YiBao;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Windows.Service.Services.Medical;

/// <summary>
/// 医保 SDK 桥接实现（SI 通道）。
/// 经 <see cref="WebViewBridgeService"/> 把调用序列化为桥接请求，由挂了医保 .dll 的客户端执行，
/// 并把结果与回写后的 <c>para</c> 一并带回，让共用医保出参（Output 等）正确回传。
/// </summary>
public class BridgedSiChannel: IMedicalSiChannel
{
    /// <summary>
    /// Every dependency is checked here, so a missing registration throws ArgumentNullException at
    /// construction rather than at the first bridge call.
    /// </summary>
    public BridgedSiChannel(WebViewBridgeService bridge, ICurrentUser currentUser, ISystemContext systemContext, PosSettingsService posSettings, PrintSettingDal printSettingDal)
    {
        Bridge = bridge ?? throw new ArgumentNullException(nameof(bridge));
        CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        SystemContext = systemContext ?? throw new ArgumentNullException(nameof(systemContext));
        PosSettings = posSettings ?? throw new ArgumentNullException(nameof(posSettings));
        PrintSettingDal = printSettingDal ?? throw new ArgumentNullException(nameof(printSettingDal));
    }

    /// <summary>
    /// The transport for every call. Requests go out through CallAsync and are awaited
    /// synchronously in CallSync.
    /// </summary>
    private readonly WebViewBridgeService Bridge;

    /// <summary>
    /// Supplies operator id, name and code, and is the first source for the tenant in
    /// FillParaContext.
    /// </summary>
    private readonly ICurrentUser CurrentUser;

    /// <summary>
    /// Second source for the tenant, used only when the current user has none.
    /// </summary>
    private readonly ISystemContext SystemContext;

    /// <summary>
    /// Supplies the auto-print switches read by IsYbPrintEnabled and the printer names read by
    /// FillPrintRouting.
    /// </summary>
    private readonly PosSettingsService PosSettings;

    /// <summary>
    /// Looks up the default print template by module keyword in FillPrintRouting.
    /// </summary>
    private readonly PrintSettingDal PrintSettingDal;

    
    /// <summary>
    /// Medical DTO 经桥接传输时使用的 JsonSerializerSettings：忽略循环引用与 null 值。
    /// </summary>
    private static readonly JsonSerializerSettings ParaSettings = new JsonSerializerSettings
    {
        TypeNameHandling = TypeNameHandling.None,
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        NullValueHandling = NullValueHandling.Ignore
    };

    /// <summary>
    /// 把医保入参对象序列化为「类型名 + JSON」（<see cref="YbPostBridgeInput"/> 等签名统一形态）。
    /// </summary>
    private static (string typeName, string json) SerializeInput(object? input)
    {
        // A null input yields two empty strings, so the bridge request carries empty InputTypeName
        // and InputJson fields.
        if (input==null)
        {
            return (string.Empty, string.Empty);
        }
        // The assembly-qualified name lets the receiving side resolve the type outside this
        // assembly. FullName is used only if that name is null.
        var typeName = input.GetType().AssemblyQualifiedName ?? input.GetType().FullName;
        // Serialized without $type metadata, so the type name travels only in the separate
        // typeName field. Null properties are omitted.
        var json = JsonConvert.SerializeObject(input, ParaSettings);
        return (typeName, json);
    }

    /// <summary>为 para 补齐操作员与租户信息。</summary>
    private void FillParaContext(SiInterfaceParameter para)
    {
        // A null para is left as is. SerializePara also returns an empty string for null before
        // reaching this method.
        if (para == null)
        {
            return;
        }

        // Only empty fields are filled, so values the caller set win. For example, OperatorId ""
        // with user Id 42 becomes "42", while OperatorId "7" stays "7".
        if (string.IsNullOrEmpty(para.OperatorId))
        {
            para.OperatorId = CurrentUser?.Id?.ToString() ?? string.Empty;
        }

        if (string.IsNullOrEmpty(para.OperatorName))
        {
            para.OperatorName = CurrentUser?.UserName ?? string.Empty;
        }

        if (string.IsNullOrEmpty(para.OperatorCode))
        {
            para.OperatorCode = CurrentUser?.UserCode ?? string.Empty;
        }

        // Tenant precedence is current user, then system context, then the empty string.
        if (string.IsNullOrEmpty(para.TenantId))
        {
            var tenantId = CurrentUser?.TenantId;
            if (string.IsNullOrEmpty(tenantId))
            {
                tenantId = SystemContext?.TenantId;
            }
            para.TenantId = tenantId ?? string.Empty;
        }
    }

    /// <summary>
    /// This mutates the caller's para before serializing it. The filled operator and tenant fields
    /// therefore stay on the object even if the bridge call later fails.
    /// </summary>
    private string SerializePara(SiInterfaceParameter para)
    {
        if (para == null)
        {
            return string.Empty;
        }

        FillParaContext(para);
        return JsonConvert.SerializeObject(para, ParaSettings);
    }

    /// <summary>
    /// 反序列化客户端回写的 ParaJson；为空或解析结果为 null 时返回新的 <see cref="SiInterfaceParameter"/>。
    /// </summary>
    private static SiInterfaceParameter DeserializePara(string json)
    {
        // Never returns null, so callers can write to para.Output right after replacing para with
        // the client's copy.
        return string.IsNullOrEmpty(json)
            ? new SiInterfaceParameter()
            : JsonConvert.DeserializeObject<SiInterfaceParameter>(json, ParaSettings) ?? new SiInterfaceParameter();
    }
    /// <summary>
    /// 同步等待桥往返完成并返回结果；结果为 null（非 WebView2 / 用户取消 / 电路断开）时
    /// 抛 <see cref="InvalidOperationException"/>。
    /// </summary>
    private TResult CallSync<TResult>(string action, object? input) where TResult : class
    {
        // Blocks the calling thread until the async bridge call completes. The class constraint
        // lets a missing result be detected as null.
        var result = Bridge.CallAsync<TResult>(action, input).GetAwaiter().GetResult();
        // A null result becomes an exception. Each caller's catch turns it into error text or a
        // default return value.
        return result ?? throw new InvalidOperationException($"桥接调用 {action} 返回 null（非 WebView2 / 用户取消 / 电路断开）");
    }

    // ── 通道①：医保 SDK 穿透 ─────────────────────────────────────────────────

    public string Post(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para)
    {
        // The request is built before the try block, so an exception while serializing input or
        // para reaches the caller. Only the round trip and the unpacking are guarded.
        var (typeName, json) = SerializeInput(input);
        var req = new YbPostBridgeInput
        {
            InputTypeName = typeName,
            InputJson = json,
            Infno = infno ?? string.Empty,
            SignNo = sign_no ?? string.Empty,
            InsuplcAdmdvs = insuplc_admdvs ?? string.Empty,
            ParaJson = SerializePara(para)
        };
        try
        {
            var result = CallSync<YbPostBridgeResult>(BridgeActions.YbPost, req);
            // para is replaced only when the client returned one. Otherwise the locally filled
            // para stays, including the operator and tenant fields set by SerializePara.
            if (!string.IsNullOrEmpty(result.ParaJson))
                para = DeserializePara(result.ParaJson);
            // Error text the client already wrote into Output.Error takes precedence. ErrorMsg
            // fills Error only when it is empty, and the fixed text is used when ErrorMsg is also
            // null.
            if (!result.Success && string.IsNullOrEmpty(para.Output.Error))
                para.Output.Error = result.ErrorMsg ?? "yb.post 失败";
            // ReturnValue is passed through even when Success is false. Callers need Output.Error
            // to detect failure.
            return result.ReturnValue ?? string.Empty;
        }
        catch (Exception ex)
        {
            // On an exception the message overwrites any existing Output.Error. The failure branch
            // above does not overwrite.
            para.Output.Error = $"yb.post 桥接异常：{ex.Message}";
            return string.Empty;
        }
    }

    public bool DownLoad(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para, out string result)
    {
        var (typeName, json) = SerializeInput(input);
        var req = new YbDownLoadBridgeInput
        {
            InputTypeName = typeName,
            InputJson = json,
            Infno = infno ?? string.Empty,
            SignNo = sign_no ?? string.Empty,
            InsuplcAdmdvs = insuplc_admdvs ?? string.Empty,
            ParaJson = SerializePara(para)
        };
        // The out value is assigned before the try block, so it is definitely assigned on the
        // exception path too.
        result = string.Empty;
        try
        {
            var r = CallSync<YbDownLoadBridgeResult>(BridgeActions.YbDownLoad, req);
            if (!string.IsNullOrEmpty(r.ParaJson))
                para = DeserializePara(r.ParaJson);
            if (!r.Success && string.IsNullOrEmpty(para.Output.Error))
                para.Output.Error = r.ErrorMsg ?? "yb.downLoad 失败";
            result = r.Result ?? string.Empty;
            // The boolean comes from ReturnValue alone. A result with Success false can still
            // return true, with the error recorded in para.
            return r.ReturnValue;
        }
        catch (Exception ex)
        {
            para.Output.Error = $"yb.downLoad 桥接异常：{ex.Message}";
            return false;
        }
    }

    public bool UpLoad(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para, out DtoResult_9101 result)
    {
        var (typeName, json) = SerializeInput(input);
        var req = new YbUpLoadBridgeInput
        {
            InputTypeName = typeName,
            InputJson = json,
            Infno = infno ?? string.Empty,
            SignNo = sign_no ?? string.Empty,
            InsuplcAdmdvs = insuplc_admdvs ?? string.Empty,
            ParaJson = SerializePara(para)
        };
        // On an exception the caller receives null. Otherwise it receives whatever UploadResult
        // the client sent, which may also be null.
        result = null!;
        try
        {
            var r = CallSync<YbUpLoadBridgeResult>(BridgeActions.YbUpLoad, req);
            if (!string.IsNullOrEmpty(r.ParaJson))
                para = DeserializePara(r.ParaJson);
            if (!r.Success && string.IsNullOrEmpty(para.Output.Error))
                para.Output.Error = r.ErrorMsg ?? "yb.upLoad 失败";
            result = r.UploadResult!;
            return r.ReturnValue;
        }
        catch (Exception ex)
        {
            para.Output.Error = $"yb.upLoad 桥接异常：{ex.Message}";
            return false;
        }
    }

    public bool InitCardBus(ref SiInterfaceParameter para, out string info)
    {
        info = string.Empty;
        try
        {
            // Only para crosses the bridge here. Card-bus initialization takes no request object.
            var r = CallSync<YbInitCardBusBridgeResult>(BridgeActions.YbInitCardBus, new YbInitCardBusBridgeInput { ParaJson = SerializePara(para) });
            if (!string.IsNullOrEmpty(r.ParaJson))
                para = DeserializePara(r.ParaJson);
            info = r.Info ?? string.Empty;
            if (!r.Success && string.IsNullOrEmpty(para.Output.Error))
                para.Output.Error = r.ErrorMsg ?? "yb.initCardBus 失败";
            return r.ReturnValue;
        }
        catch (Exception ex)
        {
            para.Output.Error = $"yb.initCardBus 桥接异常：{ex.Message}";
            return false;
        }
    }

    public bool ReadYBCard(ref SiInterfaceParameter para, out ReadYBCardResult info, out string error)
    {
        // The read methods report errors through the out error string, not through
        // para.Output.Error, and they ignore the Success flag.
        info = null!;
        error = string.Empty;
        try
        {
            var r = CallSync<YbReadYBCardBridgeResult>(BridgeActions.YbReadYBCardV2, new YbReadYBCardBridgeInput { ParaJson = SerializePara(para) });
            if (!string.IsNullOrEmpty(r.ParaJson))
                para = DeserializePara(r.ParaJson);
            info = r.CardInfo!;
            // ReadError is preferred over ErrorMsg, and the result is empty when both are null.
            // For example, ReadError null and ErrorMsg "x" gives "x".
            error = r.ReadError ?? r.ErrorMsg ?? string.Empty;
            return r.ReturnValue;
        }
        catch (Exception ex)
        {
            // Exception text goes only to error. para keeps whatever SerializePara filled in.
            error = $"yb.readYBCard 桥接异常：{ex.Message}";
            return false;
        }
    }

    public bool ReadIDCard(ref SiInterfaceParameter para, out ReadIDCardResult info, out string error)
    {
        info = null!;
        error = string.Empty;
        try
        {
            var r = CallSync<YbReadIDCardBridgeResult>(BridgeActions.YbReadIDCard, new YbReadIDCardBridgeInput { ParaJson = SerializePara(para) });
            if (!string.IsNullOrEmpty(r.ParaJson))
                para = DeserializePara(r.ParaJson);
            info = r.CardInfo!;
            error = r.ReadError ?? r.ErrorMsg ?? string.Empty;
            return r.ReturnValue;
        }
        catch (Exception ex)
        {
            error = $"yb.readIDCard 桥接异常：{ex.Message}";
            return false;
        }
    }

    public bool ReadQRCode(ref SiInterfaceParameter para, out ReadQrCodeResult info, out string error)
    {
        info = null!;
        error = string.Empty;
        try
        {
            var r = CallSync<YbReadQRCodeBridgeResult>(BridgeActions.YbReadQRCode, new YbReadQRCodeBridgeInput { ParaJson = SerializePara(para) });
            if (!string.IsNullOrEmpty(r.ParaJson))
                para = DeserializePara(r.ParaJson);
            info = r.CardInfo!;
            error = r.ReadError ?? r.ErrorMsg ?? string.Empty;
            return r.ReturnValue;
        }
        catch (Exception ex)
        {
            error = $"yb.readQRCode 桥接异常：{ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Same shape as ReadQRCode and reuses ReadQrCodeResult as the out type.
    /// </summary>
    public bool NationEcTrans(ref SiInterfaceParameter para, out ReadQrCodeResult info, out string error)
    {
        info = null!;
        error = string.Empty;
        try
        {
            var r = CallSync<YbNationEcTransBridgeResult>(BridgeActions.YbNationEcTrans, new YbNationEcTransBridgeInput { ParaJson = SerializePara(para) });
            if (!string.IsNullOrEmpty(r.ParaJson))
                para = DeserializePara(r.ParaJson);
            info = r.CardInfo!;
            error = r.ReadError ?? r.ErrorMsg ?? string.Empty;
            return r.ReturnValue;
        }
        catch (Exception ex)
        {
            error = $"yb.nationEcTrans 桥接异常：{ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Unlike the other read methods, the payload comes from Info rather than CardInfo.
    /// </summary>
    public bool NotcPwdCheck(ref SiInterfaceParameter para, out NationEcTransPwdCheckResult info, out string error)
    {
        info = null!;
        error = string.Empty;
        try
        {
            var r = CallSync<YbNotcPwdCheckBridgeResult>(BridgeActions.YbNotcPwdCheck, new YbNotcPwdCheckBridgeInput { ParaJson = SerializePara(para) });
            if (!string.IsNullOrEmpty(r.ParaJson))
                para = DeserializePara(r.ParaJson);
            info = r.Info!;
            error = r.ReadError ?? r.ErrorMsg ?? string.Empty;
            return r.ReturnValue;
        }
        catch (Exception ex)
        {
            error = $"yb.notcPwdCheck 桥接异常：{ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Like Post but without sign number or insured-region fields. Request serialization happens
    /// outside the try block.
    /// </summary>
    public string NotcOnlinePost(object input, string infno, ref SiInterfaceParameter para)
    {
        var (typeName, json) = SerializeInput(input);
        var req = new YbNotcOnlinePostBridgeInput
        {
            InputTypeName = typeName,
            InputJson = json,
            Infno = infno ?? string.Empty,
            ParaJson = SerializePara(para)
        };
        try
        {
            var r = CallSync<YbNotcOnlinePostBridgeResult>(BridgeActions.YbNotcOnlinePost, req);
            if (!string.IsNullOrEmpty(r.ParaJson))
                para = DeserializePara(r.ParaJson);
            if (!r.Success && string.IsNullOrEmpty(para.Output.Error))
                para.Output.Error = r.ErrorMsg ?? "yb.notcOnlinePost 失败";
            return r.ReturnValue ?? string.Empty;
        }
        catch (Exception ex)
        {
            para.Output.Error = $"yb.notcOnlinePost 桥接异常：{ex.Message}";
            return string.Empty;
        }
    }

    /// <summary>
    /// VerifyPIN, ChangePIN, VerifyPass and ChangePass share one pattern. Each sends a para-only
    /// request, copies Info to the out string, and reports failure through para.Output.Error.
    /// </summary>
    public bool VerifyPIN(ref SiInterfaceParameter para, out string info)
    {
        info = string.Empty;
        try
        {
            var r = CallSync<YbVerifyPinBridgeResult>(BridgeActions.YbVerifyPin, new YbVerifyPinBridgeInput { ParaJson = SerializePara(para) });
            if (!string.IsNullOrEmpty(r.ParaJson))
                para = DeserializePara(r.ParaJson);
            info = r.Info ?? string.Empty;
            if (!r.Success && string.IsNullOrEmpty(para.Output.Error))
                para.Output.Error = r.ErrorMsg ?? "yb.verifyPin 失败";
            return r.ReturnValue;
        }
        catch (Exception ex)
        {
            para.Output.Error = $"yb.verifyPin 桥接异常：{ex.Message}";
            return false;
        }
    }

    public bool ChangePIN(ref SiInterfaceParameter para, out string info)
    {
        info = string.Empty;
        try
        {
            var r = CallSync<YbChangePinBridgeResult>(BridgeActions.YbChangePin, new YbChangePinBridgeInput { ParaJson = SerializePara(para) });
            if (!string.IsNullOrEmpty(r.ParaJson))
                para = DeserializePara(r.ParaJson);
            info = r.Info ?? string.Empty;
            if (!r.Success && string.IsNullOrEmpty(para.Output.Error))
                para.Output.Error = r.ErrorMsg ?? "yb.changePin 失败";
            return r.ReturnValue;
        }
        catch (Exception ex)
        {
            para.Output.Error = $"yb.changePin 桥接异常：{ex.Message}";
            return false;
        }
    }

    public bool VerifyPass(ref SiInterfaceParameter para, out string info)
    {
        info = string.Empty;
        try
        {
            var r = CallSync<YbVerifyPassBridgeResult>(BridgeActions.YbVerifyPass, new YbVerifyPassBridgeInput { ParaJson = SerializePara(para) });
            if (!string.IsNullOrEmpty(r.ParaJson))
                para = DeserializePara(r.ParaJson);
            info = r.Info ?? string.Empty;
            if (!r.Success && string.IsNullOrEmpty(para.Output.Error))
                para.Output.Error = r.ErrorMsg ?? "yb.verifyPass 失败";
            return r.ReturnValue;
        }
        catch (Exception ex)
        {
            para.Output.Error = $"yb.verifyPass 桥接异常：{ex.Message}";
            return false;
        }
    }

    public bool ChangePass(ref SiInterfaceParameter para, out string info)
    {
        info = string.Empty;
        try
        {
            var r = CallSync<YbChangePassBridgeResult>(BridgeActions.YbChangePass, new YbChangePassBridgeInput { ParaJson = SerializePara(para) });
            if (!string.IsNullOrEmpty(r.ParaJson))
                para = DeserializePara(r.ParaJson);
            info = r.Info ?? string.Empty;
            if (!r.Success && string.IsNullOrEmpty(para.Output.Error))
                para.Output.Error = r.ErrorMsg ?? "yb.changePass 失败";
            return r.ReturnValue;
        }
        catch (Exception ex)
        {
            para.Output.Error = $"yb.changePass 桥接异常：{ex.Message}";
            return false;
        }
    }

    public void Print(ref SiInterfaceParameter para)
    {
        // The kind strings must match the literals compared in IsYbPrintEnabled and
        // FillPrintRouting. "RePrint" matches neither, so it always prints and uses the normal
        // receipt printer and template.
        this.PrintKind(ref para, "Print");
    }

    public void RePrint(ref SiInterfaceParameter para)
    {
        this.PrintKind(ref para, "RePrint");
    }

    public void PrintSaleReturn(ref SiInterfaceParameter para)
    {
        this.PrintKind(ref para, "PrintSaleReturn");
    }

    /// <summary>
    /// The steps run in a fixed order: enable check, para serialization, routing, then the bridge
    /// call. A disabled kind returns before SerializePara, so para is neither filled nor sent.
    /// </summary>
    private void PrintKind(ref SiInterfaceParameter para, string kind)
    {
        try
        {
            if (!this.IsYbPrintEnabled(kind))
            {
                return;
            }

            var req = new YbPrintBridgeInput { Kind = kind, ParaJson = SerializePara(para) };
            // Routing runs after SerializePara and never throws. If it fails, the request still
            // goes out with empty or partial printer and template fields.
            this.FillPrintRouting(req, kind);
            var r = CallSync<YbPrintBridgeResult>(BridgeActions.YbPrint, req);
            if (!string.IsNullOrEmpty(r.ParaJson))
                para = DeserializePara(r.ParaJson);
            if (!r.Success && string.IsNullOrEmpty(para.Output.Error))
                para.Output.Error = r.ErrorMsg ?? $"yb.print({kind}) 失败";
        }
        catch (Exception ex)
        {
            // Catches failures from serialization and the bridge. The two helpers above handle
            // their own exceptions.
            para.Output.Error = $"yb.print({kind}) 桥接异常：{ex.Message}";
        }
    }

    private bool IsYbPrintEnabled(string kind)
    {
        try
        {
            // Without loaded settings, printing defaults to enabled.
            var settings = this.PosSettings?.Current;
            if (settings == null)
            {
                return true;
            }

            // "Print" follows AutoPrintYbReceipt and "PrintSaleReturn" follows
            // AutoPrintYbReturnReceipt. Every other kind returns true.
            if (kind == "Print")
            {
                return settings.AutoPrintYbReceipt;
            }
            if (kind == "PrintSaleReturn")
            {
                return settings.AutoPrintYbReturnReceipt;
            }
            return true;
        }
        catch
        {
            // Any exception while reading settings is treated as enabled, so a broken settings
            // source does not suppress receipts.
            return true;
        }
    }

    private void FillPrintRouting(YbPrintBridgeInput req, string kind)
    {
        // Any exception is swallowed. If the template lookup fails, PrinterName keeps the value
        // already set and TemplateFileName stays unset.
        try
        {
            // Only "PrintSaleReturn" selects the return printer and the return template module.
            // "Print" and "RePrint" share the receipt ones.
            var isReturn = kind == "PrintSaleReturn";
            req.PrinterName = isReturn
                ? this.PosSettings?.Current?.YbReturnReceiptPrinter ?? string.Empty
                : this.PosSettings?.Current?.YbReceiptPrinter ?? string.Empty;
            var module = isReturn
                ? ConstDefinition.PrintTemplateModuleYbReturnReceipt
                : ConstDefinition.PrintTemplateModuleYbReceipt;
            // The module constant is passed as the Keyword of the lookup parameter to choose the
            // default template.
            var template = this.PrintSettingDal.GetDefaultPrintSetting(new Jalvanor.Erp.Models.Params.Common.BaseGetParam
            {
                Keyword = module
            });
            // When no template is found, the client receives an empty file name.
            req.TemplateFileName = template?.TemplateFileName ?? string.Empty;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Sends no para. Any failure, including a null bridge result, returns an empty label, so an
    /// unknown key and a bridge error look the same to the caller.
    /// </summary>
    public string GetYbDictionaryLabel(string type, string key)
    {
        try
        {
            var r = CallSync<YbGetDictionaryLabelBridgeResult>(BridgeActions.YbGetDictionaryLabel, new YbGetDictionaryLabelBridgeInput
            {
                Type = type ?? string.Empty,
                Key = key ?? string.Empty
            });
            return r.Label ?? string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    public string RxPost(object input, string infno, ref SiInterfaceParameter para)
    {
        var (typeName, json) = SerializeInput(input);
        var req = new YbRxPostBridgeInput
        {
            InputTypeName = typeName,
            InputJson = json,
            Infno = infno ?? string.Empty,
            ParaJson = SerializePara(para)
        };
        try
        {
            var r = CallSync<YbRxPostBridgeResult>(BridgeActions.YbRxPost, req);
            if (!string.IsNullOrEmpty(r.ParaJson))
                para = DeserializePara(r.ParaJson);
            if (!r.Success && string.IsNullOrEmpty(para.Output.Error))
                para.Output.Error = r.ErrorMsg ?? "yb.rxPost 失败";
            return r.ReturnValue ?? string.Empty;
        }
        catch (Exception ex)
        {
            para.Output.Error = $"yb.rxPost 桥接异常：{ex.Message}";
            return string.Empty;
        }
    }

    /// <summary>
    /// Any bridge failure reads as false.
    /// </summary>
    public bool IsEncryption(string infno)
    {
        try
        {
            var r = CallSync<YbIsEncryptionBridgeResult>(BridgeActions.YbIsEncryption, new YbIsEncryptionBridgeInput { Infno = infno ?? string.Empty });
            return r.Result;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Unlike Post, the whole request is built inside the try block, so serialization errors are
    /// also reported through para.Output.Error.
    /// </summary>
    public string Sm4Decrypt(string cipher, ref SiInterfaceParameter para)
    {
        try
        {
            var r = CallSync<YbSm4DecryptBridgeResult>(BridgeActions.YbSm4Decrypt, new YbSm4DecryptBridgeInput { Cipher = cipher ?? string.Empty, ParaJson = SerializePara(para) });
            if (!string.IsNullOrEmpty(r.ParaJson))
                para = DeserializePara(r.ParaJson);
            if (!r.Success && string.IsNullOrEmpty(para.Output.Error))
                para.Output.Error = r.ErrorMsg ?? "yb.sm4Decrypt 失败";
            // Plain is returned even when Success is false, with empty as the fallback.
            return r.Plain ?? string.Empty;
        }
        catch (Exception ex)
        {
            para.Output.Error = $"yb.sm4Decrypt 桥接异常：{ex.Message}";
            return string.Empty;
        }
    }

    /// <summary>
    /// Sends an empty request. Any failure returns false.
    /// </summary>
    public bool IsAuthBy10000()
    {
        try
        {
            var r = CallSync<YbIsAuthBy10000BridgeResult>(BridgeActions.YbIsAuthBy10000, new YbIsAuthBy10000BridgeInput());
            return r.Result;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Para-only call whose string ReturnValue is passed through. Errors are reported through
    /// para.Output.Error.
    /// </summary>
    public string FaceHisCallAtten(ref SiInterfaceParameter para)
    {
        try
        {
            var r = CallSync<YbFaceHisCallAttenBridgeResult>(BridgeActions.YbFaceHisCallAtten, new YbFaceHisCallAttenBridgeInput { ParaJson = SerializePara(para) });
            if (!string.IsNullOrEmpty(r.ParaJson))
                para = DeserializePara(r.ParaJson);
            if (!r.Success && string.IsNullOrEmpty(para.Output.Error))
                para.Output.Error = r.ErrorMsg ?? "yb.faceHisCallAtten 失败";
            return r.ReturnValue ?? string.Empty;
        }
        catch (Exception ex)
        {
            para.Output.Error = $"yb.faceHisCallAtten 桥接异常：{ex.Message}";
            return string.Empty;
        }
    }

    /// <summary>
    /// The three values are forwarded unchanged, with null becoming empty. Every failure collapses
    /// to an empty result with no error detail.
    /// </summary>
    public string SmDecrypt(string encData, string appId, string appSecret)
    {
        try
        {
            var r = CallSync<YbSmDecryptBridgeResult>(BridgeActions.YbSmDecrypt, new YbSmDecryptBridgeInput
            {
                EncData = encData ?? string.Empty,
                AppId = appId ?? string.Empty,
                AppSecret = appSecret ?? string.Empty
            });
            return r.Plain ?? string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    public byte[] Sm3Hash(byte[] data)
    {
        try
        {
            // byte[] 经 JSON 传输先转 base64；桥返回 base64 → bytes
            var base64 = data == null || data.Length == 0 ? string.Empty : Convert.ToBase64String(data);
            // For example, input bytes {1, 2, 3} are sent as "AQID". Null or empty input is sent
            // as an empty string.
            var r = CallSync<YbSm3HashBridgeResult>(BridgeActions.YbSm3Hash, new YbSm3HashBridgeInput { DataBase64 = base64 });
            // An absent digest gives an empty array. An invalid base64 digest throws
            // FormatException, which the catch below also turns into an empty array.
            return string.IsNullOrEmpty(r.DigestBase64) ? Array.Empty<byte>() : Convert.FromBase64String(r.DigestBase64);
        }
        catch
        {
            return Array.Empty<byte>();
        }
    }
}
