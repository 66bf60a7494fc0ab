/*
 * Serves the mobile app's JWT-protected smart-assistant endpoints under api/mobile/smart:
 * self-inspection runs and report downloads, trace-code validation and alerts, medical-device
 * compliance scans, reorder suggestions, delivery-note OCR, and goods image recognition. Each
 * action hands the real work to an injected data-access or service object and wraps the outcome in
 * a MobileApiResult envelope. Failures in those actions still return HTTP 200, with the real
 * status (400, 404, 499 or 500) in the envelope's Code field, so clients must read Code rather
 * than the HTTP status. The report download is the exception: it returns file bytes or a true HTTP
 * 500. The OCR flow takes two calls. RecognizeDeliveryNote returns pre-filled lines with supplier
 * and goods suggestions, and CreateTakeoverFromOcr later receives the user-corrected lines and
 * builds the order.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.Ocr;
using Jalvanor.Erp.Windows.Service.Services.Pdf;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.Text;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

/// <summary>
/// 手机端 · 飞检自查助手 + 智能助理 API.
///
/// 鉴权: JWT Bearer.
/// </summary>
[ApiController]
[Route("api/mobile/smart")]
[Authorize(AuthenticationSchemes = "Bearer")]
public class MobileSmartController : ControllerBase
{
    /// <summary>
    /// Used only by image recognition, where its TenantId selects which feature index is loaded
    /// before matching.
    /// </summary>
    private readonly ICurrentUser CurrentUser;
    /// <summary>
    /// Backs self-inspection, all trace-code actions and reorder suggestions.
    /// </summary>
    private readonly MobileSmartDal SmartDal;
    /// <summary>
    /// Does supplier and goods matching for OCR output and creates the takeover order. The
    /// recognition itself is done by OcrService.
    /// </summary>
    private readonly MobileOcrDal OcrDal;
    private readonly IOcrService OcrService;
    private readonly MobileMedicalComplianceDal ComplianceDal;
    /// <summary>
    /// Holds the in-memory feature index queried by RecognizeGoodsImage.
    /// GoodsImageFeatureDalInstance is the source passed to it when the index is loaded.
    /// </summary>
    private readonly ImageRecognitionService ImageRecognition;
    private readonly GoodsImageFeatureDal GoodsImageFeatureDalInstance;
    /// <summary>
    /// Used after image matching to fill in name, barcode, spec and stock for each matched goods
    /// code.
    /// </summary>
    private readonly GoodsBaseinfoDal GoodsDal;
    private readonly ILogger<MobileSmartController> Logger;

    /// <summary>
    /// Every dependency is required. A null argument throws ArgumentNullException when the
    /// controller is constructed, before any action runs.
    /// </summary>
    public MobileSmartController(
        ICurrentUser currentUser,
        MobileSmartDal smartDal,
        MobileOcrDal ocrDal,
        IOcrService ocrService,
        MobileMedicalComplianceDal complianceDal,
        ImageRecognitionService imageRecognition,
        GoodsImageFeatureDal goodsImageFeatureDal,
        GoodsBaseinfoDal goodsDal,
        ILogger<MobileSmartController> logger)
    {
        CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        SmartDal = smartDal ?? throw new ArgumentNullException(nameof(smartDal));
        OcrDal = ocrDal ?? throw new ArgumentNullException(nameof(ocrDal));
        OcrService = ocrService ?? throw new ArgumentNullException(nameof(ocrService));
        ComplianceDal = complianceDal ?? throw new ArgumentNullException(nameof(complianceDal));
        ImageRecognition = imageRecognition ?? throw new ArgumentNullException(nameof(imageRecognition));
        GoodsImageFeatureDalInstance = goodsImageFeatureDal ?? throw new ArgumentNullException(nameof(goodsImageFeatureDal));
        GoodsDal = goodsDal ?? throw new ArgumentNullException(nameof(goodsDal));
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// 发起一次飞检自查.
    /// </summary>
    [HttpGet("self-inspection/run")]
    public IActionResult RunSelfInspection()
    {
        // Any exception from the run becomes Code 500 inside an HTTP 200 body, with the exception
        // message appended to the prefix.
        try
        {
            var result = SmartDal.RunSelfInspection();
            return Ok(new MobileApiResult<SelfInspectionResultDto>
            {
                Code = 200,
                Data = result,
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult
            {
                Code = 500,
                Message = "自查失败: " + ex.Message,
            });
        }
    }

    /// <summary>
    /// 下载飞检自查报告。
    /// 优先生成 PDF（application/pdf）；若 PDF 生成失败（PdfBuildException）则降级为 text/plain;
    /// 客户端必须根据 Content-Type 判断扩展名。
    /// </summary>
    [HttpGet("self-inspection/report")]
    public IActionResult DownloadReport([FromQuery] string format = "pdf")
    {
        SelfInspectionResultDto result;
        try
        {
            // The report runs the inspection again instead of reusing an earlier RunSelfInspection
            // result. Its figures reflect the data at download time.
            result = SmartDal.RunSelfInspection();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "[SelfInspection Report] 运行自查失败");
            // This endpoint normally returns a file, so a failure here uses a real HTTP 500 with a
            // JSON body carrying a message and the exception detail.
            return StatusCode(500, new { message = "自查数据生成失败", detail = ex.Message });
        }

        // Only "txt", compared case-insensitively, selects plain text directly. Any other value,
        // including "pdf", an unknown word or a missing parameter, takes the PDF path.
        if (string.Equals(format, "txt", StringComparison.OrdinalIgnoreCase))
        {
            return BuildTextReportFile(result);
        }

        try
        {
            var pdfBytes = SelfInspectionPdfBuilder.Build(result);
            // The name uses server local time to the second. A build at 14:05:09 produces a name
            // ending in _140509.pdf.
            var fileName = $"SelfInspection_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
            return File(pdfBytes, "application/pdf", fileName);
        }
        catch (PdfBuildException pdfEx)
        {
            // 降级为纯文本, 服务端不抛 500
            Logger.LogWarning(pdfEx, "[SelfInspection Report] PDF 字体缺失, 降级为 text/plain");
            // Only PdfBuildException falls back to text. Any other exception during the PDF build
            // reaches the next handler and returns a 500.
            return BuildTextReportFile(result);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "[SelfInspection Report] PDF 生成异常");
            return StatusCode(500, new { message = "PDF 生成失败", detail = ex.Message });
        }
    }

    /// <summary>
    /// Shared by the explicit txt request and the PDF fallback. The bytes are UTF-8 and the content
    /// type declares that charset, so the non-ASCII report text decodes correctly on the client.
    /// </summary>
    private IActionResult BuildTextReportFile(SelfInspectionResultDto result)
    {
        var text = BuildReportText(result);
        var bytes = Encoding.UTF8.GetBytes(text);
        var fileName = $"SelfInspection_{DateTime.Now:yyyyMMdd_HHmmss}.txt";
        return File(bytes, "text/plain; charset=utf-8", fileName);
    }

    /// <summary>
    /// Writes a header where an empty store or runner name shows as "-", then the severity counts
    /// and totals, then every item grouped by category. Nothing filters items by severity, so
    /// entries marked Passed are listed too.
    /// </summary>
    private static string BuildReportText(SelfInspectionResultDto r)
    {
        var sb = new StringBuilder();
        sb.AppendLine("================ 飞检自查报告 ================");
        sb.AppendLine($"门店: {(string.IsNullOrEmpty(r.StoreName) ? "-" : r.StoreName)}");
        sb.AppendLine($"执行人: {(string.IsNullOrEmpty(r.RunByName) ? "-" : r.RunByName)}");
        sb.AppendLine($"执行时间: {r.RunAt:yyyy-MM-dd HH:mm:ss}");
        sb.AppendLine($"耗时: {r.ElapsedMs} ms");
        sb.AppendLine();
        sb.AppendLine("---- 严重度分布 ----");
        sb.AppendLine($"严重 (Critical) : {r.Critical}");
        sb.AppendLine($"警告 (Warning)  : {r.Warning}");
        sb.AppendLine($"提醒 (Info)     : {r.Info}");
        sb.AppendLine($"已通过          : {r.PassedCount}");
        sb.AppendLine($"问题总数        : {r.TotalIssues}");
        sb.AppendLine();
        sb.AppendLine("---- 明细 ----");

        // GroupBy keeps categories in the order each first appears and keeps items in their
        // original order inside a group. For example, items A (category X), B (Y) and C (X) print
        // as X: A, C and then Y: B.
        foreach (var grp in r.Items.GroupBy(i => i.Category))
        {
            sb.AppendLine();
            sb.AppendLine($"[{grp.Key}]");
            foreach (var it in grp)
            {
                sb.Append("  - [").Append(MapSev(it.Severity)).Append("] ").AppendLine(it.Title);
                // Description and Suggestion lines are skipped when null or empty, so an item can
                // print as a single title line.
                if (!string.IsNullOrEmpty(it.Description))
                {
                    sb.Append("    ").AppendLine(it.Description);
                }
                if (!string.IsNullOrEmpty(it.Suggestion))
                {
                    sb.Append("    整改: ").AppendLine(it.Suggestion);
                }
            }
        }

        sb.AppendLine();
        sb.AppendLine("本报告由 企旺星 GSP 飞检自查助手生成。");
        return sb.ToString();
    }

    /// <summary>
    /// Translates the four known severity keys and passes any other value through unchanged. A null
    /// severity returns null, which StringBuilder.Append writes as nothing, leaving empty brackets
    /// before the title.
    /// </summary>
    private static string MapSev(string s)
        => s switch
        {
            "Critical" => "严重",
            "Warning" => "警告",
            "Info" => "提醒",
            "Passed" => "通过",
            _ => s,
        };

    /// <summary>
    /// 校验扫描到的追溯码.
    ///
    /// context 为空时默认 sale
    /// </summary>
    [HttpPost("trace/validate")]
    public IActionResult ValidateTrace([FromBody] TraceValidateParam param)
    {
        try
        {
            // A missing body or a whitespace-only code returns Code 400 before the data layer is
            // called.
            if (param == null || string.IsNullOrWhiteSpace(param.Code))
            {
                return Ok(new MobileApiResult
                {
                    Code = 400,
                    Message = "请传入扫描到的码",
                });
            }

            // Null, empty or whitespace context becomes "sale". Any other value is passed through
            // exactly as sent, including its case.
            var ctx = string.IsNullOrWhiteSpace(param.Context) ? "sale" : param.Context;
            var result = SmartDal.ValidateTraceCode(param.Code, ctx);

            return Ok(new MobileApiResult<TraceValidateResultDto>
            {
                Code = 200,
                Data = result,
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult
            {
                Code = 500,
                Message = "校验失败: " + ex.Message,
            });
        }
    }

    /// <summary>
    /// 异常追溯码上报.
    /// </summary>
    [HttpPost("trace/alert")]
    public IActionResult ReportTraceAlert([FromBody] TraceAlertParam param)
    {
        try
        {
            // Only the code is checked here. The other fields of param reach ReportTraceAlert as
            // received.
            if (param == null || string.IsNullOrWhiteSpace(param.Code))
            {
                return Ok(new MobileApiResult
                {
                    Code = 400,
                    Message = "码值不能为空",
                });
            }

            var id = SmartDal.ReportTraceAlert(param);
            return Ok(new MobileApiResult<string>
            {
                Code = 200,
                Message = "已上报",
                Data = id,
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult
            {
                Code = 500,
                Message = "上报失败: " + ex.Message,
            });
        }
    }

    /// <summary>
    /// 异常追溯码列表.
    /// </summary>
    [HttpGet("trace/alerts")]
    public IActionResult GetTraceAlerts([FromQuery] int limit = 100)
    {
        try
        {
            // The limit goes through unchanged, so any bounds on zero, negative or very large
            // values are up to GetTraceAlertList.
            var result = SmartDal.GetTraceAlertList(limit);
            return Ok(new MobileApiResult<TraceAlertListDto>
            {
                Code = 200,
                Data = result,
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult
            {
                Code = 500,
                Message = "查询失败: " + ex.Message,
            });
        }
    }

    /// <summary>
    /// 忽略异常追溯码上报.
    /// </summary>
    [HttpPost("trace/alerts/{id}/ignore")]
    public IActionResult IgnoreAlert(string id)
    {
        try
        {
            // An id that does not parse as a Guid returns Code 400 without a lookup. Guid.TryParse
            // accepts several standard layouts, such as with or without hyphens or braces.
            if (!Guid.TryParse(id, out var guid))
            {
                return Ok(new MobileApiResult
                {
                    Code = 400,
                    Message = "无效的 Id",
                });
            }

            // A false result maps to Code 404 with Data false, and a true result maps to Code 200
            // with Data true.
            var ok = SmartDal.IgnoreTraceAlert(guid);
            return Ok(new MobileApiResult<bool>
            {
                Code = ok ? 200 : 404,
                Message = ok ? "已忽略" : "未找到记录",
                Data = ok,
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult
            {
                Code = 500,
                Message = "操作失败: " + ex.Message,
            });
        }
    }

    /// <summary>
    /// 医疗器械合规助手 API: 按关键字 / 过滤条件扫描商品合规情况.
    /// </summary>
    [HttpGet("medical-compliance")]
    public IActionResult GetMedicalCompliance(
        [FromQuery] string? kw = null,
        [FromQuery] string? filter = null)
    {
        try
        {
            // Both kw and filter may be null and are passed to Scan unchanged. Any interpretation
            // of them happens there.
            var result = ComplianceDal.Scan(kw, filter);
            return Ok(new MobileApiResult<MobileMedicalComplianceResultDto>
            {
                Code = 200,
                Data = result,
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult
            {
                Code = 500,
                Message = "合规扫描失败: " + ex.Message,
            });
        }
    }

    /// <summary>
    /// 送货单 OCR 预收货识别.
    ///
    /// 设计:
    ///  1. 用户拍照上传送货单 → 本接口
    ///  2. 识别失败时返回 200 + Success=false + 失败原因
    ///  3. 识别成功时匹配供应商和商品建议, 返回 OcrRecognizeResultDto, 前端预填; 用户校对后调 create-takeover 建收货单
    /// </summary>
    [HttpPost("ocr/recognize-delivery-note")]
    [RequestSizeLimit(20 * 1024 * 1024)]
    public async Task<IActionResult> RecognizeDeliveryNote(
        [FromForm] IFormFile file,
        CancellationToken ct = default)
    {
        try
        {
            // An absent or zero-length upload is rejected before any size check or stream is
            // opened.
            if (file == null || file.Length == 0)
            {
                return Ok(new MobileApiResult
                {
                    Code = 400,
                    Message = "请上传图片文件 (字段名 file)",
                });
            }

            // The request limit attribute allows up to 20 MB, so larger uploads still reach this
            // check and get a readable message. The cut-off is 5,242,880 bytes. The MB figure uses
            // integer division, so a 5.9 MB file is reported as "5 MB".
            if (file.Length > 5 * 1024 * 1024)
            {
                return Ok(new MobileApiResult
                {
                    Code = 400,
                    Message = $"图片过大 ({file.Length / 1024 / 1024} MB), 请压缩到 5MB 以内重传",
                });
            }

            OcrResult ocrResult;
            using (var stream = file.OpenReadStream())
            {
                // The upload stream is disposed as soon as recognition returns. Nothing later in
                // the action reads the file again.
                ocrResult = await OcrService.RecognizeDeliveryNoteAsync(stream, ct);
            }

            // 识别失败时返回 200 + Message=失败原因, 前端按 IsSample 区分提示
            if (!ocrResult.Success)
            {
                // A failed recognition still returns Code 200, with Success false and a generic
                // message when the provider gave none. Supplier and goods matching are skipped
                // entirely in this case.
                return Ok(new MobileApiResult<OcrRecognizeResultDto>
                {
                    Code = 200,
                    Message = ocrResult.ErrorMessage ?? "识别失败",
                    Data = new OcrRecognizeResultDto
                    {
                        Success = false,
                        ErrorMessage = ocrResult.ErrorMessage ?? "识别失败",
                        ProviderName = ocrResult.ProviderName,
                        IsSample = ocrResult.IsSample,
                        RawText = ocrResult.RawText ?? string.Empty,
                    },
                });
            }

            // The supplier name read by OCR is matched against stored suppliers. The matched id
            // and name travel separately from the raw OCR text.
            var (supplierId, supplierName) = OcrDal.MatchSupplier(ocrResult.SupplierName);

            var items = new List<OcrLineItemDto>();
            // Each OCR line triggers its own suggestion lookup, so the cost grows with the number
            // of lines. Line fields are copied as recognized, and suggestions are attached for the
            // user to choose from.
            foreach (var item in ocrResult.Items)
            {
                var suggestions = OcrDal.MatchGoodsSuggestions(item.GoodsName, item.Specification);
                items.Add(new OcrLineItemDto
                {
                    GoodsName = item.GoodsName,
                    Specification = item.Specification,
                    BatchNo = item.BatchNo,
                    ExpiryDate = item.ExpiryDate,
                    Quantity = item.Quantity,
                    Unit = item.Unit,
                    UnitPrice = item.UnitPrice,
                    Amount = item.Amount,
                    Confidence = item.Confidence,
                    Suggestions = suggestions,
                });
            }

            // The raw OCR supplier name and the matched supplier are both kept, so the client can
            // show what was read beside what was matched. A null RawText becomes an empty string.
            var dto = new OcrRecognizeResultDto
            {
                Success = true,
                ProviderName = ocrResult.ProviderName,
                IsSample = ocrResult.IsSample,
                SupplierName = ocrResult.SupplierName,
                MatchedSupplierId = supplierId,
                MatchedSupplierName = supplierName,
                DeliveryDate = ocrResult.DeliveryDate,
                OrderNumber = ocrResult.OrderNumber,
                Items = items,
                RawText = ocrResult.RawText ?? string.Empty,
            };

            return Ok(new MobileApiResult<OcrRecognizeResultDto>
            {
                Code = 200,
                Data = dto,
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult
            {
                Code = 500,
                Message = "识别失败: " + ex.Message,
            });
        }
    }

    /// <summary>
    /// 智能补货建议.
    /// </summary>
    [HttpGet("reorder")]
    public IActionResult GetReorderSuggestion([FromQuery] int days = 30)
    {
        try
        {
            var result = SmartDal.GetReorderSuggestion(days);
            return Ok(new MobileApiResult<MobileReorderSuggestionDto>
            {
                Code = 200,
                Data = result,
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult
            {
                Code = 500,
                Message = "查询失败: " + ex.Message,
            });
        }
    }

    /// <summary>
    /// 把 OCR 识别结果正式生成待审收货单.
    ///
    /// 创建步骤:
    ///  1. 用户拍照 → OCR 识别 → 推荐供应商
    ///  2. 用户选择商品建议 → 点【生成待验收收货单】
    ///  3. 客户端调用本接口 → 后端校验 + 建单 → 返回 OrderNo
    ///
    /// 约束:
    ///  - 参数错误返回 400, 系统异常返回 500
    /// </summary>
    [HttpPost("ocr/create-takeover")]
    public async Task<IActionResult> CreateTakeoverFromOcr(
        [FromBody] CreateTakeoverFromOcrParam param)
    {
        try
        {
            // The checks run in order and the first failure returns. Only the supplier and the
            // presence of items are checked here; the line contents are left to the data layer.
            if (param == null)
            {
                return Ok(new MobileApiResult
                {
                    Code = 400,
                    Message = "请求体不能为空",
                });
            }

            if (string.IsNullOrWhiteSpace(param.SupplierId))
            {
                return Ok(new MobileApiResult
                {
                    Code = 400,
                    Message = "请选择供应商",
                });
            }

            if (param.Items == null || param.Items.Count == 0)
            {
                return Ok(new MobileApiResult
                {
                    Code = 400,
                    Message = "明细不能为空",
                });
            }

            // An ArgumentException thrown during creation, including ArgumentNullException, which
            // derives from it, is reported below as Code 400 with its own message.
            var orderNo = await OcrDal.CreateTakeoverFromOcrAsync(param);

            return Ok(new MobileApiResult<CreateTakeoverFromOcrResultDto>
            {
                Code = 200,
                Message = "已生成待审收货单",
                Data = new CreateTakeoverFromOcrResultDto
                {
                    OrderNo = orderNo,
                    Message = "已生成待审收货单, 请在收货单列表审核",
                },
            });
        }
        catch (ArgumentException argEx)
        {
            // Parameter problems found by the data layer surface as Code 400 with that layer's
            // message. Every other exception falls through to the generic 500 handler.
            return Ok(new MobileApiResult
            {
                Code = 400,
                Message = argEx.Message,
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult
            {
                Code = 500,
                Message = "建单失败: " + ex.Message,
            });
        }
    }

    /// <summary>
    /// 手机端 商品AI识图
    /// 拍摄商品 → 上传 → 服务端提取图像特征
    /// → 与已登记商品相似度匹配 → 返回最相似的商品列表 (编码/名称/条码/规格/库存/Score)
    ///
    /// 业务前提: 电脑端先在 「商品图像登记」 里建立特征索引
    /// </summary>
    [HttpPost("image/recognize")]
    [RequestSizeLimit(20 * 1024 * 1024)]
    public async Task<IActionResult> RecognizeGoodsImage(
        [FromForm] IFormFile file,
        CancellationToken ct = default)
    {
        try
        {
            if (file == null || file.Length == 0)
            {
                return Ok(new MobileApiResult { Code = 400, Message = "请上传图片文件 (字段名 file)" });
            }
            if (file.Length > 5 * 1024 * 1024)
            {
                return Ok(new MobileApiResult
                {
                    Code = 400,
                    Message = "图片过大, 请压缩到 5MB 以内重传",
                });
            }

            // 确保当前租户的特征索引已加载
            ImageRecognition.EnsureIndexLoaded(GoodsImageFeatureDalInstance, CurrentUser.TenantId);

            // Stats are read after the tenant's index is ensured. An empty index returns Code 200
            // with IndexedGoodsCount 0 and no items, skipping feature extraction.
            var stats = ImageRecognition.GetIndexStats();
            if (stats.GoodCount == 0)
            {
                return Ok(new MobileApiResult<MobileImageRecognizeResult>
                {
                    Code = 200,
                    Message = "尚未登记任何商品图片，请先在电脑端「商品图像登记」中录入",
                    Data = new MobileImageRecognizeResult { IndexedGoodsCount = 0 },
                });
            }

            // 先把上传文件复制到内存流, 再提取特征
            float[] feature;
            // The upload is buffered into memory and rewound to position 0, because CopyToAsync
            // leaves the position at the end and extraction would otherwise read nothing.
            using (var ms = new MemoryStream())
            {
                await file.CopyToAsync(ms, ct);
                ms.Seek(0, SeekOrigin.Begin);
                // Task.Run moves the extraction off the request thread. The token only stops it
                // from starting if already cancelled; it does not interrupt an extraction that is
                // running.
                feature = await Task.Run(() => ImageRecognition.ExtractFeature(ms), ct);
            }

            // 相似度匹配 (top-5, threshold 0.3)
            var matches = ImageRecognition.Recognize(feature, topK: 5, threshold: 0.3f);

            // 按编码从 DB 补商品名/条码/规格/库存
            var items = new List<MobileImageMatchItem>(matches.Count);
            // Each match costs one goods lookup by code. If the code no longer resolves, the match
            // is still listed with its score, but with blank fields and zero stock. The name
            // stored in the index wins over the database name, and Score is rounded to four
            // places, so 0.876543 becomes 0.8765.
            foreach (var m in matches)
            {
                var g = GoodsDal.GetByGoodCode(m.GoodCode);
                items.Add(new MobileImageMatchItem
                {
                    GoodsId = g?.Id.ToString() ?? string.Empty,
                    GoodCode = m.GoodCode ?? string.Empty,
                    GoodName = string.IsNullOrWhiteSpace(m.GoodName) ? (g?.GoodName ?? string.Empty) : m.GoodName,
                    GoodBarCode = g?.GoodBarCode ?? string.Empty,
                    Spec = g?.Spec ?? string.Empty,
                    StockQuantity = (decimal)(g?.StockQuantity ?? 0),
                    Score = Math.Round(m.Similarity, 4),
                });
            }

            // IndexedGoodsCount is reported even when Items is empty. An empty list with a nonzero
            // count means no indexed goods cleared the 0.3 similarity threshold.
            return Ok(new MobileApiResult<MobileImageRecognizeResult>
            {
                Code = 200,
                Message = "",
                Data = new MobileImageRecognizeResult
                {
                    IndexedGoodsCount = stats.GoodCount,
                    Items = items,
                },
            });
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Only cancellation of this request's own token is mapped to Code 499. Any other
            // OperationCanceledException reaches the generic handler below.
            return Ok(new MobileApiResult { Code = 499, Message = "已取消识别" });
        }
        catch (Exception ex)
        {
            // The exception is logged before its message is returned to the client as Code 500.
            Logger.LogError(ex, "手机端 AI 识图失败");
            return Ok(new MobileApiResult
            {
                Code = 500,
                Message = "识别失败: " + ex.Message,
            });
        }
    }
}
