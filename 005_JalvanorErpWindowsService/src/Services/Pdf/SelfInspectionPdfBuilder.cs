/*
 * Turns a self-inspection result into PDF bytes using QuestPDF: Build tries one font family after
 * another and calls BuildWithFont for each until one attempt finishes without a font-missing
 * error. BuildWithFont lays out an A4 page whose header, content and footer are filled by the
 * builder methods below, each writing into the container it is given. The content shows severity
 * counts, a stacked bar and one table per item category. The only shared state is the read-only
 * colour constants, the candidate font list and PrimaryFont, which is set once when the class is
 * first used.
 */
using Jalvanor.Erp.Models.Dtos.Mobile;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Jalvanor.Erp.Windows.Service.Services.Pdf
{
    /// <summary>
    /// Stateless apart from static read-only fields, so concurrent Build calls share nothing that
    /// changes.
    /// </summary>
    public static class SelfInspectionPdfBuilder
    {
        // 采用 Material 风格的语义色
        private const string ColorCritical = "#EF4444";   // Red-500
        private const string ColorWarning = "#F59E0B";    // Amber-500
        private const string ColorInfo = "#3B82F6";       // Blue-500
        private const string ColorPassed = "#10B981";     // Emerald-500
        private const string ColorText = "#111827";       // Gray-900
        private const string ColorTextSub = "#6B7280";    // Gray-500
        private const string ColorBorder = "#E5E7EB";     // Gray-200
        private const string ColorBgLight = "#F9FAFB";    // Gray-50

        // 候选字体优先级：Windows 字体 > 思源/Noto CJK > 文泉驿 > macOS 字体（按部署环境能力逐级降级）
        private static readonly string[] CjkFontCandidates = new[]
        {
            "Microsoft YaHei",      // Windows 微软雅黑
            "SimHei",               // Windows 黑体
            "Source Han Sans CN",   // Linux 思源黑体
            "Noto Sans CJK SC",     // Linux/Android 思源中文字体
            "Noto Sans SC",
            "WenQuanYi Micro Hei",  // Linux 文泉驿微米黑（Debian/Ubuntu 常见）
            "PingFang SC",          // macOS
            "Hiragino Sans GB",     // macOS
            "sans-serif",
        };

        /// <summary>
        /// 主字体 — 取 OS 类型的首选（Windows -> Microsoft YaHei, macOS -> PingFang SC, 其他 -> Source Han Sans CN）
        /// </summary>
        private static readonly string PrimaryFont = SelectPrimaryFont();

        /// <summary>
        /// Runs once, from the PrimaryFont initializer. Each name it can return is also in
        /// CjkFontCandidates, so EnumerateFontCandidates drops the duplicate later.
        /// </summary>
        private static string SelectPrimaryFont()
        {
            if (System.OperatingSystem.IsWindows()) return "Microsoft YaHei";
            if (System.OperatingSystem.IsMacOS()) return "PingFang SC";
            return "Source Han Sans CN";
        }

        /// <summary>
        /// 依次尝试候选字体构造 PDF；若全部失败才抛出明确异常。
        /// </summary>
        public static byte[] Build(SelfInspectionResultDto r)
        {
            // A null result would otherwise fail inside the layout delegates, where the error is
            // far harder to trace.
            if (r == null) throw new ArgumentNullException(nameof(r));

            // Holds the latest font-missing exception so the final error can carry it as the inner
            // exception.
            Exception? lastError = null;
            // Only exceptions that IsFontMissingException accepts move on to the next font. Any
            // other exception leaves Build at once with no retry.
            foreach (var font in EnumerateFontCandidates())
            {
                try
                {
                    // The first font that renders without a matching exception wins, and the
                    // remaining candidates are never tried.
                    return BuildWithFont(r, font);
                }
                catch (Exception ex) when (IsFontMissingException(ex))
                {
                    lastError = ex;
                    // 字体不存在 / 包未安装：降级到下一个候选
                    continue;
                }
            }

            // PrimaryFont is always yielded, so reaching this line means at least one attempt
            // failed and set lastError. The fallback InvalidOperationException only covers an
            // empty candidate sequence.
            throw new PdfBuildException(
                "PDF 生成失败: 服务器未安装任何中文字体, 已降级到文本报告。请在部署环境安装 fonts-noto-cjk 或 fonts-wqy-microhei。",
                lastError ?? new InvalidOperationException("No CJK font available"));
        }

        /// <summary>
        /// 主字体放首位，剩余候选字体保持原有顺序。
        /// </summary>
        private static IEnumerable<string> EnumerateFontCandidates()
        {
            // The font for the current OS goes first, so the usual case needs a single attempt.
            yield return PrimaryFont;
            foreach (var f in CjkFontCandidates)
            {
                // Case-insensitive skip of the primary font, so it is not tried twice. On Windows
                // the order becomes Microsoft YaHei, SimHei, Source Han Sans CN, and the rest in
                // list order.
                if (!string.Equals(f, PrimaryFont, StringComparison.OrdinalIgnoreCase))
                    yield return f;
            }
        }

        private static byte[] BuildWithFont(SelfInspectionResultDto r, string fontName)
        {
            // Every attempt builds a new document. Nothing from a failed font attempt is reused.
            var document = Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(40);
                    page.PageColor(Colors.White);
                    // The font chosen for this attempt is set only here, as the page default.
                    // Every text element below takes it from this style.
                    page.DefaultTextStyle(x => x.FontFamily(fontName).FontSize(10).FontColor(ColorText));

                    page.Header().Element(h => BuildHeader(h, r));
                    page.Content().Element(c => BuildContent(c, r));
                    // The footer needs no result data, so the method group is passed directly.
                    page.Footer().Element(BuildFooter);
                });
            });

            // The PDF is written to an in-memory stream and copied out as a byte array. Exceptions
            // from layout or generation go up to Build's filter.
            using var ms = new MemoryStream();
            document.GeneratePdf(ms);
            return ms.ToArray();
        }

        /// <summary>
        /// 判断异常是否为"字体找不到/未安装"导致 —— 给上一层 PDF 构建降级重试下一候选字体。
        /// </summary>
        private static bool IsFontMissingException(Exception ex)
        {
            // 以类型名包含 "Font" + ("Missing" 或 "NotFound") 做模糊匹配，避免依赖 QuestPDF 内部命名空间。
            var typeName = ex.GetType().Name;
            // Matches on the exception type name. For example, a type named MissingFontException
            // contains both "Font" and "Missing" and counts as a missing font.
            if (typeName.IndexOf("Font", StringComparison.OrdinalIgnoreCase) >= 0
                && (typeName.IndexOf("NotFound", StringComparison.OrdinalIgnoreCase) >= 0
                    || typeName.IndexOf("Missing", StringComparison.OrdinalIgnoreCase) >= 0))
            {
                return true;
            }
            // 兜底：异常消息里出现"font"且包含缺失关键词
            var msg = ex.Message ?? string.Empty;
            // Fallback test on the message: it needs "font" plus one of the missing-font phrases,
            // all compared without regard to case. "font file not found" matches, while "font too
            // large" does not.
            return msg.IndexOf("font", StringComparison.OrdinalIgnoreCase) >= 0
                && (msg.IndexOf("not found", StringComparison.OrdinalIgnoreCase) >= 0
                    || msg.IndexOf("missing", StringComparison.OrdinalIgnoreCase) >= 0
                    || msg.IndexOf("无法找到", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static void BuildHeader(IContainer container, SelfInspectionResultDto r)
        {
            // Bottom padding and border set the header apart from the content below it.
            container.PaddingBottom(12).BorderBottom(1).BorderColor(ColorBorder).Column(headerCol =>
            {
                headerCol.Item().Text("飞检自查报告").FontSize(20).SemiBold().FontColor(ColorText);
                headerCol.Item().PaddingTop(4).Row(row =>
                {
                    row.RelativeItem().Text(txt =>
                    {
                        txt.Span("门店: ").FontColor(ColorTextSub);
                        // A null or empty store name is shown as "-" so the label is never left
                        // without a value. The run-by name gets the same treatment below.
                        txt.Span(string.IsNullOrEmpty(r.StoreName) ? "-" : r.StoreName).SemiBold();
                    });
                    row.RelativeItem().Text(txt =>
                    {
                        txt.Span("执行人: ").FontColor(ColorTextSub);
                        txt.Span(string.IsNullOrEmpty(r.RunByName) ? "-" : r.RunByName).SemiBold();
                    });
                    row.RelativeItem().Text(txt =>
                    {
                        txt.Span("执行时间: ").FontColor(ColorTextSub);
                        // RunAt is printed in 24-hour form down to the second.
                        txt.Span(r.RunAt.ToString("yyyy-MM-dd HH:mm:ss")).SemiBold();
                    });
                });
            });
        }

        private static void BuildContent(IContainer container, SelfInspectionResultDto r)
        {
            container.PaddingTop(16).Column(col =>
            {
                // Sets a 16-unit gap between the summary block and the category block.
                col.Spacing(16);

                // 严重度统计卡片
                col.Item().Element(sev => BuildSeveritySummary(sev, r));

                // 分类区块
                col.Item().Element(items => BuildItemsSection(items, r));
            });
        }

        private static void BuildSeveritySummary(IContainer container, SelfInspectionResultDto r)
        {
            container.Column(col =>
            {
                col.Item().Text("严重度分布").FontSize(13).SemiBold().FontColor(ColorText);

                col.Item().PaddingTop(8).Row(row =>
                {
                    row.Spacing(10);
                    // Four cards of equal relative width. Passed is shown as a card but is not
                    // part of the bar total.
                    row.RelativeItem().Element(c => BuildStatCard(c, "严重", r.Critical, ColorCritical));
                    row.RelativeItem().Element(c => BuildStatCard(c, "警告", r.Warning, ColorWarning));
                    row.RelativeItem().Element(c => BuildStatCard(c, "提醒", r.Info, ColorInfo));
                    row.RelativeItem().Element(c => BuildStatCard(c, "已通过", r.PassedCount, ColorPassed));
                });

                // 可视化条（按严重度堆叠）
                var total = Math.Max(1, r.Critical + r.Warning + r.Info);
                // total is at least 1, so the divisions below cannot divide by zero. For example,
                // Critical 2, Warning 1, Info 1 give total 4 and segment weights 0.5, 0.25, 0.25.
                col.Item().PaddingTop(10).Height(10).Row(row =>
                {
                    // Zero counts add no segment, so no zero-weight item is created.
                    if (r.Critical > 0) row.RelativeItem((float)r.Critical / total).Background(ColorCritical);
                    if (r.Warning > 0) row.RelativeItem((float)r.Warning / total).Background(ColorWarning);
                    if (r.Info > 0) row.RelativeItem((float)r.Info / total).Background(ColorInfo);
                    // A full passed-colour bar is drawn only when TotalIssues is 0. This depends
                    // on TotalIssues, not on the three counts summed above.
                    if (r.TotalIssues == 0) row.RelativeItem(1).Background(ColorPassed);
                });

                // ElapsedMs is printed as given, with a "ms" suffix added.
                col.Item().PaddingTop(4).Text($"问题总数 {r.TotalIssues}  耗时 {r.ElapsedMs} ms").FontSize(9).FontColor(ColorTextSub);
            });
        }

        private static void BuildStatCard(IContainer container, string label, int value, string color)
        {
            // Only the number takes the severity colour. Border, background and label text look
            // the same on every card.
            container.Border(1).BorderColor(ColorBorder).Background(ColorBgLight).Padding(8).Column(col =>
            {
                col.Item().Text(label).FontSize(9).FontColor(ColorTextSub);
                col.Item().Text(value.ToString()).FontSize(18).SemiBold().FontColor(color);
            });
        }

        private static void BuildItemsSection(IContainer container, SelfInspectionResultDto r)
        {
            container.Column(col =>
            {
                col.Item().Text("分类明细").FontSize(13).SemiBold().FontColor(ColorText);

                // A null or empty Items list prints a placeholder, so the section never comes out
                // as a bare heading.
                if (r.Items == null || r.Items.Count == 0)
                {
                    col.Item().PaddingTop(8).Text("无明细").FontSize(10).FontColor(ColorTextSub);
                }
                else
                {
                    // GroupBy keeps categories in the order they first appear in Items, and keeps
                    // items within each category in their original order.
                    foreach (var g in r.Items.GroupBy(i => i.Category).ToList())
                    {
                        col.Item().PaddingTop(10).Element(cat => BuildCategoryBlock(cat, g.Key, g.ToList()));
                    }
                }
            });
        }

        private static void BuildCategoryBlock(IContainer container, string categoryName, List<SelfInspectionItemDto> items)
        {
            container.Column(col =>
            {
                col.Item().Background(ColorBgLight).Padding(6).Text(txt =>
                {
                    // A null category key goes into the interpolation as an empty string, giving
                    // "[]".
                    txt.Span($"[{categoryName}]").SemiBold().FontColor(ColorText);
                    txt.Span($"  共 {items.Count} 项").FontSize(9).FontColor(ColorTextSub);
                });

                col.Item().Table(table =>
                {
                    table.ColumnsDefinition(cd =>
                    {
                        // A fixed 50-unit severity column. The remaining width is split 3:4:3,
                        // which is 30%, 40% and 30% among title, description and suggestion.
                        cd.ConstantColumn(50);
                        cd.RelativeColumn(3);
                        cd.RelativeColumn(4);
                        cd.RelativeColumn(3);
                    });

                    // 表头
                    table.Header(h =>
                    {
                        h.Cell().Element(CellHeader).Text("严重度");
                        h.Cell().Element(CellHeader).Text("标题");
                        h.Cell().Element(CellHeader).Text("描述");
                        h.Cell().Element(CellHeader).Text("整改建议");
                    });

                    foreach (var it in items)
                    {
                        // Severity strings are matched exactly and with case. Any other value,
                        // "critical" for example, falls back to the secondary text colour.
                        var color = it.Severity switch
                        {
                            "Critical" => ColorCritical,
                            "Warning" => ColorWarning,
                            "Info" => ColorInfo,
                            "Passed" => ColorPassed,
                            _ => ColorTextSub
                        };
                        // Known severities are shown with their Chinese labels, and any other
                        // value is printed as it is.
                        var sev = it.Severity switch
                        {
                            "Critical" => "严重",
                            "Warning" => "警告",
                            "Info" => "提醒",
                            "Passed" => "通过",
                            _ => it.Severity
                        };

                        table.Cell().Element(CellBody).Text(sev).SemiBold().FontColor(color);
                        // Null text fields become empty cells, so every row still fills all four
                        // columns.
                        table.Cell().Element(CellBody).Text(it.Title ?? string.Empty);
                        table.Cell().Element(CellBody).Text(it.Description ?? string.Empty).FontSize(9).FontColor(ColorTextSub);
                        table.Cell().Element(CellBody).Text(it.Suggestion ?? string.Empty).FontSize(9).FontColor(ColorTextSub);
                    }
                });
            });
        }

        /// <summary>
        /// 表头单元格样式。
        /// </summary>
        internal static IContainer CellHeader(IContainer c) =>
            c.Background(ColorBgLight).BorderBottom(1).BorderColor(ColorBorder).Padding(5)
                .DefaultTextStyle(x => x.SemiBold().FontSize(9));

        /// <summary>
        /// Body cells use a thinner bottom border (0.5) than the header cell (1), and they set no
        /// text style of their own.
        /// </summary>
        internal static IContainer CellBody(IContainer c) =>
            c.BorderBottom(0.5f).BorderColor(ColorBorder).Padding(5);

        private static void BuildFooter(IContainer container)
        {
            // Padding is applied both before and after the top border, which leaves space on each
            // side of the rule.
            container.PaddingTop(6).BorderTop(1).BorderColor(ColorBorder).PaddingTop(6).Row(row =>
            {
                // The timestamp is the local time when the PDF is generated, not RunAt. It is
                // shown only to the minute.
                row.RelativeItem().Text($"药安通 GSP 飞检自查助手  生成于 {DateTime.Now:yyyy-MM-dd HH:mm}")
                    .FontSize(8).FontColor(ColorTextSub);
                row.ConstantItem(60).AlignRight().Text(txt =>
                {
                    txt.Span("第 ").FontSize(8).FontColor(ColorTextSub);
                    // CurrentPageNumber and TotalPages are placeholders filled in for each page,
                    // so the footer reads like "第 2 / 5 页".
                    txt.CurrentPageNumber().FontSize(8).FontColor(ColorTextSub);
                    txt.Span(" / ").FontSize(8).FontColor(ColorTextSub);
                    txt.TotalPages().FontSize(8).FontColor(ColorTextSub);
                    txt.Span(" 页").FontSize(8).FontColor(ColorTextSub);
                });
            });
        }
    }
}
