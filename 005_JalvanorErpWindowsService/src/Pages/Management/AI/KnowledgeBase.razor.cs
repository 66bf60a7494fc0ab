/*
 * Renders the knowledge-base admin page as a hand-built render tree with two tabs: one lists
 * stored documents and accepts uploads, the other runs test searches. On first load and after each
 * upload or delete, RefreshDocList pulls the document list from KnowledgeBaseService on a
 * thread-pool thread. An upload checks the file's extension and size, copies it to a GUID-named
 * file in the service's upload directory, and inserts a record with status 0. It then starts
 * ImportDocumentAsync in the background without waiting for it. The Loading, Uploading and
 * Searching flags are shared between the handlers and the render tree: they drive spinners and
 * stop a handler from running twice at once.
 */
using System.Linq.Expressions;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AI;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.AI;

/// <summary>
/// 知识库管理页面
/// </summary>
[Route("/management/ai/knowledge-base")]
public class KnowledgeBase : ComponentBase
{
    /// <summary>
    /// The framework sets these injected properties before OnInitializedAsync runs, so every
    /// handler can use them without a null check.
    /// </summary>
    [Inject]
    private ILogger<KnowledgeBase> Logger { get; set; }

    [Inject]
    private AppMessageService Message { get; set; }

    [Inject]
    private ModelCreatorService ModelCreator { get; set; }

    [Inject]
    private AiKnowledgeDocDal DocDal { get; set; }

    [Inject]
    private KnowledgeBaseService KnowledgeBaseService { get; set; }

    /// <summary>
    /// Only the two tab buttons set this field, to "docs" or "search", and the render tree compares
    /// it exactly. Any other value would render neither tab body.
    /// </summary>
    private string ActiveTab = "docs";
    /// <summary>
    /// Starts as true so the first render, which happens before OnInitializedAsync finishes, shows
    /// the spinner instead of the empty-list message.
    /// </summary>
    private bool Loading = true;
    /// <summary>
    /// Stops OnFilesSelected from running again while an upload is in progress, and drives the busy
    /// state and caption of the file-select button.
    /// </summary>
    private bool Uploading = false;
    private string SearchQuery = "";
    private bool Searching = false;
    /// <summary>
    /// Tells "no search run yet" apart from "search returned nothing". The not-found message needs
    /// this flag to be true and the results to be empty. It is cleared at the start of each search,
    /// so a failed search shows neither the results nor the message.
    /// </summary>
    private bool SearchExecuted = false;

    /// <summary>
    /// RefreshDocList replaces this list as a whole after each successful load. A failed load
    /// leaves the previous list in place.
    /// </summary>
    private List<AiKnowledgeDocEntity> DocList = new();
    private List<SearchHit> SearchResults = new();

    /// <summary>
    /// 页面布局
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals tied to each source location so Blazor's diff can
        // match frames between renders. Rows inside loops reuse the same numbers on every pass.
        // Gaps in the numbering are harmless, but a number must not be computed or reused at a
        // different call site.
        builder.OpenComponent<EditPageLayout>(0);
        builder.AddAttribute(1, "Title", "知识库管理");
        builder.AddAttribute(2, "Subtitle", "上传企业文档（Word/Excel/PDF），AI 助手可从中检索信息回答问题");
        builder.AddAttribute(3, "HeaderActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<SpaceItem>(4);
            actions.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<Button>(6);
                // The refresh button calls the same RefreshDocList as the first load, and its
                // Loading attribute mirrors the page flag, so the button spins while a reload
                // runs.
                item.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshDocList));
                item.AddAttribute(8, "Loading", Loading);
                item.AddAttribute(9, "ChildContent", (RenderFragment)(btn =>
                {
                    btn.OpenComponent<Icon>(10);
                    btn.AddAttribute(11, "Type", "reload");
                    btn.AddAttribute(12, "Theme", "outline");
                    btn.CloseComponent();
                    btn.AddMarkupContent(13, "\r\n                    刷新\r\n                ");
                }));
                item.CloseComponent();
            }));
            actions.CloseComponent();
        }));
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(15, "div");
            content.AddAttribute(16, "class", "sp-tab-nav");
            content.OpenElement(17, "button");
            content.AddAttribute(18, "class", TabCls("docs"));
            // An EventCallback created with this component as receiver re-renders the component
            // after the handler, so switching tabs needs no explicit StateHasChanged.
            content.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ActiveTab = "docs"; }));
            content.AddMarkupContent(20, "文档管理");
            content.CloseElement();
            content.OpenElement(22, "button");
            content.AddAttribute(23, "class", TabCls("search"));
            content.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ActiveTab = "search"; }));
            content.AddMarkupContent(25, "搜索测试");
            content.CloseElement();
            content.CloseElement();

            // The docs and search bodies are separate if blocks. Because ActiveTab holds one value
            // at a time, at most one of them renders.
            if (ActiveTab == "docs")
            {
                content.OpenElement(26, "div");
                content.AddAttribute(27, "class", "sp-tab-content");

                // 上传区域
                content.OpenElement(28, "div");
                content.AddAttribute(29, "class", "sp-section");
                content.AddMarkupContent(30, "<div class=\"sp-section-title\">上传文档</div>");
                content.OpenElement(31, "div");
                content.AddAttribute(32, "class", "sp-section-body");
                content.OpenElement(33, "div");
                content.AddAttribute(34, "style", "border: 2px dashed #d9d9d9; border-radius: 8px; padding: 24px; text-align: center; background: #fafafa; transition: border-color 0.3s;");
                content.OpenElement(35, "div");
                content.AddAttribute(36, "style", "margin-bottom: 8px;");
                content.OpenComponent<Icon>(37);
                content.AddAttribute(38, "Type", "cloud-upload");
                content.AddAttribute(39, "Theme", "outline");
                content.AddAttribute(40, "Style", "font-size: 32px; color: #1890ff;");
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(42, "<div style=\"margin-bottom: 8px; color: #595959;\">\r\n                                    选择文件上传到知识库\r\n                                </div>");
                content.AddMarkupContent(43, "<div style=\"margin-bottom: 12px; color: #8c8c8c; font-size: 12px;\">\r\n                                    支持 .docx / .xlsx / .pdf / .txt 格式，单文件最大 50MB\r\n                                </div>");
                // Whether the file picker is shown is decided by PermView for the "Add" action.
                // When it renders nothing, users cannot upload but can still see the list.
                content.OpenComponent<PermView>(44);
                content.AddAttribute(45, "Action", "Add");
                content.AddAttribute(46, "ChildContent", (RenderFragment)(perm =>
                {
                    perm.OpenComponent<BridgeFileSelect>(47);
                    perm.AddAttribute(48, "Title", "选择知识库文档");
                    // Filter uses the description|pattern pairs of a desktop file dialog, while
                    // Accept uses the browser's comma list. Both name the same six extensions as
                    // supportedExts in OnFilesSelected, and these three lists must be changed
                    // together.
                    perm.AddAttribute(49, "Filter", "文档文件 (*.docx;*.xlsx;*.pdf;*.txt;*.csv;*.md)|*.docx;*.xlsx;*.pdf;*.txt;*.csv;*.md|所有文件 (*.*)|*.*");
                    perm.AddAttribute(50, "Accept", ".docx,.xlsx,.pdf,.txt,.csv,.md");
                    perm.AddAttribute(51, "Loading", Uploading);
                    perm.AddAttribute(52, "ButtonText", Uploading ? "上传中..." : "选择文件");
                    // The selected files arrive as a list. OnFilesSelected uses only the first
                    // entry.
                    perm.AddAttribute(53, "OnFilesSelected", EventCallback.Factory.Create<List<SelectedFileInfo>>(this, OnFilesSelected));
                    perm.CloseComponent();
                }));
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();

                // 文档列表
                content.OpenElement(55, "div");
                content.AddAttribute(56, "class", "sp-section");
                content.AddAttribute(57, "style", "margin-top: 16px;");
                content.OpenElement(58, "div");
                content.AddAttribute(59, "class", "sp-section-title");
                content.AddMarkupContent(60, "已上传文档 (");
                // The count comes from DocList even while Loading is true, so during a refresh it
                // still shows the previous number of rows.
                content.AddContent(61, DocList.Count);
                content.AddContent(62, ")");
                content.CloseElement();
                content.OpenElement(64, "div");
                content.AddAttribute(65, "class", "sp-section-body");

                // Exactly one of three views is shown, in this order of precedence: spinner while
                // loading, empty-state message when the list has no items, otherwise the table.
                // During a refresh the old rows are hidden behind the spinner.
                if (Loading)
                {
                    content.OpenElement(66, "div");
                    content.AddAttribute(67, "style", "text-align: center; padding: 40px;");
                    content.OpenComponent<Spin>(68);
                    content.AddAttribute(69, "Tip", "加载中...");
                    content.CloseComponent();
                    content.CloseElement();
                }
                else if (!DocList.Any())
                {
                    content.OpenElement(70, "div");
                    content.AddAttribute(71, "style", "text-align: center; padding: 40px; color: #8c8c8c;");
                    content.OpenComponent<Icon>(72);
                    content.AddAttribute(73, "Type", "inbox");
                    content.AddAttribute(74, "Theme", "outline");
                    content.AddAttribute(75, "Style", "font-size: 40px; color: #d9d9d9; display: block; margin-bottom: 8px;");
                    content.CloseComponent();
                    content.AddMarkupContent(76, "\r\n                                    暂无文档，请上传文档到知识库\r\n                                ");
                    content.CloseElement();
                }
                else
                {
                    content.OpenElement(77, "table");
                    content.AddAttribute(78, "style", "width: 100%; border-collapse: collapse;");
                    content.AddMarkupContent(79, "<thead><tr style=\"background: #fafafa; border-bottom: 1px solid #f0f0f0;\">"
                        + "<th style=\"padding: 10px 12px; text-align: left; font-weight: 500; color: #595959; font-size: 13px;\">文件名</th>"
                        + "<th style=\"padding: 10px 12px; text-align: left; font-weight: 500; color: #595959; font-size: 13px; width: 80px;\">类型</th>"
                        + "<th style=\"padding: 10px 12px; text-align: left; font-weight: 500; color: #595959; font-size: 13px; width: 80px;\">大小</th>"
                        + "<th style=\"padding: 10px 12px; text-align: left; font-weight: 500; color: #595959; font-size: 13px; width: 80px;\">分块数</th>"
                        + "<th style=\"padding: 10px 12px; text-align: left; font-weight: 500; color: #595959; font-size: 13px; width: 80px;\">状态</th>"
                        + "<th style=\"padding: 10px 12px; text-align: left; font-weight: 500; color: #595959; font-size: 13px; width: 150px;\">上传时间</th>"
                        + "<th style=\"padding: 10px 12px; text-align: center; font-weight: 500; color: #595959; font-size: 13px; width: 60px;\">操作</th>"
                        + "</tr></thead>");
                    content.OpenElement(80, "tbody");
                    // Rows carry no keys, so Blazor matches them to the previous render by
                    // position. Each row reuses sequence numbers 81 to 137.
                    foreach (var doc in DocList)
                    {
                        content.OpenElement(81, "tr");
                        content.AddAttribute(82, "style", "border-bottom: 1px solid #f0f0f0;");

                        content.OpenElement(83, "td");
                        content.AddAttribute(84, "style", "padding: 10px 12px; font-size: 13px;");
                        content.OpenElement(85, "span");
                        content.AddAttribute(86, "style", "margin-right: 6px;");
                        content.AddContent(87, GetFileIcon(doc.FileType));
                        content.CloseElement();
                        content.AddContent(89, doc.FileName);
                        content.CloseElement();

                        content.OpenElement(91, "td");
                        content.AddAttribute(92, "style", "padding: 10px 12px; font-size: 13px; color: #8c8c8c;");
                        // Uploads store the type without its leading dot, so ".pdf" is shown here
                        // as "PDF".
                        content.AddContent(93, doc.FileType.ToUpper());
                        content.CloseElement();

                        content.OpenElement(95, "td");
                        content.AddAttribute(96, "style", "padding: 10px 12px; font-size: 13px; color: #8c8c8c;");
                        // The byte count is shown in human-readable form. For example, 2,621,440
                        // bytes is shown as "2.5 MB".
                        content.AddContent(97, FormatFileSize(doc.FileSize));
                        content.CloseElement();

                        content.OpenElement(99, "td");
                        content.AddAttribute(100, "style", "padding: 10px 12px; font-size: 13px; color: #8c8c8c;");
                        content.AddContent(101, doc.ChunkCount);
                        content.CloseElement();

                        content.OpenElement(103, "td");
                        content.AddAttribute(104, "style", "padding: 10px 12px;");
                        // Status codes map to tags: 0 pending (the value an upload writes), 1
                        // indexing, 2 indexed, and 3 failed, where the tooltip shows ErrorMessage.
                        // Any other value leaves the status cell empty.
                        switch (doc.Status)
                        {
                            case 0:
                                content.OpenComponent<Tag>(105);
                                content.AddAttribute(106, "Color", "default");
                                content.AddAttribute(107, "ChildContent", (RenderFragment)(tag => tag.AddMarkupContent(108, "待处理")));
                                content.CloseComponent();
                                break;
                            case 1:
                                content.OpenComponent<Tag>(109);
                                content.AddAttribute(110, "Color", "processing");
                                content.AddAttribute(111, "ChildContent", (RenderFragment)(tag => tag.AddMarkupContent(112, "索引中")));
                                content.CloseComponent();
                                break;
                            case 2:
                                content.OpenComponent<Tag>(113);
                                content.AddAttribute(114, "Color", "success");
                                content.AddAttribute(115, "ChildContent", (RenderFragment)(tag => tag.AddMarkupContent(116, "已索引")));
                                content.CloseComponent();
                                break;
                            case 3:
                                content.OpenComponent<Tooltip>(117);
                                content.AddAttribute(118, "Title", doc.ErrorMessage);
                                content.AddAttribute(119, "ChildContent", (RenderFragment)(tip =>
                                {
                                    tip.OpenComponent<Tag>(120);
                                    tip.AddAttribute(121, "Color", "error");
                                    tip.AddAttribute(122, "ChildContent", (RenderFragment)(tag => tag.AddMarkupContent(123, "失败")));
                                    tip.CloseComponent();
                                }));
                                content.CloseComponent();
                                break;
                        }
                        content.CloseElement();

                        content.OpenElement(125, "td");
                        content.AddAttribute(126, "style", "padding: 10px 12px; font-size: 13px; color: #8c8c8c;");
                        // The creation time is shown to the minute. Seconds are dropped.
                        content.AddContent(127, doc.CreationTime.ToString("yyyy-MM-dd HH:mm"));
                        content.CloseElement();

                        content.OpenElement(129, "td");
                        content.AddAttribute(130, "style", "padding: 10px 12px; text-align: center;");
                        content.OpenComponent<PermView>(131);
                        content.AddAttribute(132, "Action", "Delete");
                        content.AddAttribute(133, "ChildContent", (RenderFragment)(perm =>
                        {
                            perm.OpenElement(134, "a");
                            perm.AddAttribute(135, "class", "btn-action-delete");
                            // The lambda captures the foreach variable. C# creates a fresh
                            // variable for each iteration, so every delete link acts on its own
                            // row's document.
                            perm.AddAttribute(136, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(doc)));
                            perm.AddMarkupContent(137, "删除");
                            perm.CloseElement();
                        }));
                        content.CloseComponent();
                        content.CloseElement();

                        content.CloseElement();
                    }
                    content.CloseElement();
                    content.CloseElement();
                }

                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }

            // The search tab sends the typed query to SearchAsync and shows each returned hit with
            // its file name, relevance and matched text.
            if (ActiveTab == "search")
            {
                content.OpenElement(138, "div");
                content.AddAttribute(139, "class", "sp-tab-content");
                content.OpenElement(140, "div");
                content.AddAttribute(141, "class", "sp-section");
                content.AddMarkupContent(142, "<div class=\"sp-section-title\">语义搜索测试</div>");
                content.OpenElement(143, "div");
                content.AddAttribute(144, "class", "sp-section-body");
                content.AddMarkupContent(145, "<div style=\"margin-bottom: 8px; color: #8c8c8c; font-size: 12px;\">\r\n                                输入问题或关键词，测试知识库的语义检索效果\r\n                            </div>");

                content.OpenElement(146, "div");
                content.AddAttribute(147, "style", "display: flex; gap: 8px; margin-bottom: 16px;");
                content.OpenComponent<Input<string>>(148);
                content.AddAttribute(149, "Placeholder", "输入搜索关键词或问题...");
                content.AddAttribute(150, "Style", "flex: 1;");
                // Pressing Enter and clicking the button both call OnSearchClick. The Searching
                // guard there keeps the two from starting overlapping searches.
                content.AddAttribute(151, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchClick));
                content.AddAttribute(152, "Value", SearchQuery);
                // Value, ValueChanged and ValueExpression together give the two-way binding
                // Input<string> expects. SearchQuery is updated as the user types, so
                // OnSearchClick reads the current text.
                content.AddAttribute(153, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { SearchQuery = value; }));
                content.AddAttribute(154, "ValueExpression", (Expression<Func<string>>)(() => SearchQuery));
                content.CloseComponent();
                content.OpenComponent<Button>(156);
                content.AddAttribute(157, "Type", "primary");
                content.AddAttribute(158, "Loading", Searching);
                content.AddAttribute(159, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
                content.AddAttribute(160, "ChildContent", (RenderFragment)(btn =>
                {
                    btn.OpenComponent<Icon>(161);
                    btn.AddAttribute(162, "Type", "search");
                    btn.AddAttribute(163, "Theme", "outline");
                    btn.CloseComponent();
                    btn.AddMarkupContent(164, "\r\n                                    搜索\r\n                                ");
                }));
                content.CloseComponent();
                content.CloseElement();

                // Results take precedence over the not-found message. The message appears only
                // when a search completed with an empty list.
                if (SearchResults.Any())
                {
                    content.OpenElement(165, "div");
                    content.AddAttribute(166, "style", "color: #595959; font-size: 12px; margin-bottom: 12px;");
                    content.AddMarkupContent(167, "\r\n                                    找到 ");
                    content.AddContent(168, SearchResults.Count);
                    content.AddMarkupContent(169, " 条相关结果\r\n                                ");
                    content.CloseElement();

                    foreach (var result in SearchResults)
                    {
                        content.OpenElement(170, "div");
                        content.AddAttribute(171, "style", "border: 1px solid #f0f0f0; border-radius: 8px; padding: 12px; margin-bottom: 8px; background: #fafafa;");
                        content.OpenElement(172, "div");
                        content.AddAttribute(173, "style", "display: flex; justify-content: space-between; margin-bottom: 6px;");
                        content.OpenElement(174, "span");
                        content.AddAttribute(175, "style", "font-size: 13px; font-weight: 500; color: #262626;");
                        // The icon key comes from the hit's file name. For example, "plan.PDF"
                        // gives ".PDF", which becomes "PDF" after the dot is trimmed and matches
                        // "pdf" in GetFileIcon's case-insensitive lookup. A name with no extension
                        // gives "", which falls to the default icon.
                        content.AddContent(176, GetFileIcon(Path.GetExtension(result.FileName).TrimStart('.')));
                        content.AddMarkupContent(177, " ");
                        content.AddContent(178, result.FileName);
                        content.CloseElement();
                        content.OpenComponent<Tag>(180);
                        content.AddAttribute(181, "Color", "blue");
                        content.AddAttribute(182, "Style", "font-size: 11px;");
                        content.AddAttribute(183, "ChildContent", (RenderFragment)(tag =>
                        {
                            tag.AddMarkupContent(184, "相关度: ");
                            // The "P0" format turns a fraction into a whole percentage. For
                            // example, 0.873 is shown as "87%".
                            tag.AddContent(185, result.Relevance.ToString("P0"));
                        }));
                        content.CloseComponent();
                        content.CloseElement();
                        content.OpenElement(187, "div");
                        content.AddAttribute(188, "style", "font-size: 13px; color: #595959; line-height: 1.6; white-space: pre-wrap; max-height: 120px; overflow-y: auto;");
                        content.AddContent(189, result.Content);
                        content.CloseElement();
                        content.CloseElement();
                    }
                }
                else if (SearchExecuted)
                {
                    content.AddMarkupContent(190, "<div style=\"text-align: center; padding: 24px; color: #8c8c8c;\">\r\n                                    未找到相关结果，请尝试其他关键词\r\n                                </div>");
                }

                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The first render happens before this await finishes, and Loading is true at that point. When
    /// RefreshDocList completes it re-renders with the loaded list.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await RefreshDocList();
    }

    /// <summary>
    /// 刷新文档列表
    /// </summary>
    private async Task RefreshDocList()
    {
        // The flag is set and a render is requested before the call, so the spinner appears at
        // once. Task.Run keeps the synchronous GetDocList from blocking the render thread.
        Loading = true;
        StateHasChanged();

        try
        {
            DocList = await Task.Run(() => KnowledgeBaseService.GetDocList());
            Logger.LogInformation("文档列表加载完成, 共 {Count} 条记录", DocList.Count);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "加载文档列表失败");
            // On failure DocList keeps its previous contents. The user sees a message and the
            // error is logged.
            await Message.Error("加载文档列表失败: " + ex.Message);
        }
        finally
        {
            // This runs in finally so the spinner is cleared whether the load succeeded or threw.
            Loading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// 选择文件后处理上传
    /// </summary>
    private async Task OnFilesSelected(List<SelectedFileInfo> files)
    {
        // Ignores a second selection while an upload runs, as well as a null or empty selection.
        if (Uploading || files == null || files.Count == 0)
            return;

        Uploading = true;
        StateHasChanged();

        try
        {
            // Only the first selected file is processed. Any others in the list are dropped
            // without notice.
            var selected = files.First();
            Logger.LogInformation("开始处理文件: {FileName}, 大小: {Size}", selected.FileName, selected.FileSize);

            // The extension is lowercased before checking, so "Report.PDF" passes as ".pdf". The
            // lowercased form is also used for the saved name and for FileType.
            var ext = Path.GetExtension(selected.FileName).ToLowerInvariant();
            var supportedExts = new[] { ".docx", ".xlsx", ".pdf", ".txt", ".csv", ".md" };
            if (!supportedExts.Contains(ext))
            {
                await Message.Warning("不支持的文件类型: " + ext);
                return;
            }

            // The limit is 50 × 1024 × 1024 = 52,428,800 bytes. It is checked against the reported
            // FileSize and passed again to OpenReadStream as the stream's limit.
            const long maxSize = 50L * 1024L * 1024L;
            if (selected.FileSize > maxSize)
            {
                await Message.Warning("文件大小不能超过 50MB");
                return;
            }

            // The "N" format gives 32 hex digits without hyphens, for example "3f2a…c9.pdf". The
            // file is stored under a new name each time, so uploads with the same original name
            // never overwrite each other. The original name is kept only in the record.
            var saveName = $"{Guid.NewGuid():N}{ext}";
            var uploadDir = KnowledgeBaseService.UploadDirectory;
            var filePath = Path.Combine(uploadDir, saveName);

            Logger.LogInformation("保存文件到: {Path}", filePath);

            // The using blocks close both streams before the record is written and indexing
            // starts, so the saved file is complete and released by then.
            using (var src = selected.OpenReadStream(maxSize))
            await using (var dest = new FileStream(filePath, FileMode.Create))
            {
                await src.CopyToAsync(dest);
            }

            Logger.LogInformation("文件保存完成, 创建数据库记录...");

            // Id is read for DocumentId before AddDoc runs, so the entity must already carry its
            // Id when Create returns.
            var docEntity = ModelCreator.Create<AiKnowledgeDocEntity>();
            docEntity.FileName = selected.FileName;
            docEntity.FileType = ext.TrimStart('.');
            docEntity.FileSize = selected.FileSize;
            docEntity.StoragePath = filePath;
            docEntity.DocumentId = docEntity.Id.ToString();
            docEntity.Status = 0;

            // The database insert runs on a thread-pool thread. If it throws, the copied file
            // stays in the upload directory and the catch below reports the failure.
            await Task.Run(() => DocDal.AddDoc(docEntity));

            Logger.LogInformation("数据库记录创建成功: {Id}", docEntity.Id);

            await Message.Success($"文件 {selected.FileName} 已上传，开始索引...");

            // These values are copied into locals so the background task captures only an id and
            // strings, not the entity or the selected-file object.
            var docId = docEntity.Id;
            var docFileName = selected.FileName;
            // This task is started and not awaited, so the page continues at once. Indexing errors
            // are only logged, and the page does not reload when indexing ends; the list shows
            // whatever status exists at the next refresh.
            _ = Task.Run(async () =>
            {
                try
                {
                    await KnowledgeBaseService.ImportDocumentAsync(docId, filePath, docFileName);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "后台索引失败: {FileName}", docFileName);
                }
            });

            // Reloads the list so the new record appears, typically still with its pending status
            // because indexing has only just begun.
            await RefreshDocList();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "上传文件失败");
            await Message.Error("上传失败: " + ex.Message);
        }
        finally
        {
            Uploading = false;
            // InvokeAsync runs the render request through the component's dispatcher. The finally
            // block clears Uploading even after an early return for a bad extension or size.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// 删除文档
    /// </summary>
    private async Task OnDeleteClick(AiKnowledgeDocEntity doc)
    {
        // Waits for the user's answer. Declining returns without touching the record or the list.
        var confirm = await Message.ConfirmDeleteAsync($"确定删除「{doc.FileName}」？删除后知识库中相关内容也会清除。", "确认删除");
        if (!confirm)
            return;

        try
        {
            // Deletion runs on a thread-pool thread. The list is reloaded only after the call
            // succeeds.
            await Task.Run(() => KnowledgeBaseService.DeleteDocument(doc.Id));

            await Message.Success("文档已删除");
            await RefreshDocList();
        }
        catch (Exception ex)
        {
            // On failure the list is not reloaded, so the row stays visible, and the error is not
            // logged here.
            await Message.Error("删除失败: " + ex.Message);
        }
    }

    /// <summary>
    /// 执行搜索
    /// </summary>
    private async Task OnSearchClick()
    {
        // An empty or whitespace-only query does nothing: the previous results and flags are left
        // unchanged.
        if (string.IsNullOrWhiteSpace(SearchQuery))
            return;

        if (Searching)
            return;

        // No explicit render is requested here. The event callback renders once the handler first
        // yields at its await, which shows the button spinner and the cleared results during the
        // search.
        Searching = true;
        SearchExecuted = false;
        SearchResults.Clear();

        try
        {
            // The query and the two numeric arguments are passed to SearchAsync unchanged. The
            // returned list replaces SearchResults.
            var results = await KnowledgeBaseService.SearchAsync(SearchQuery, 5, 0.3);
            SearchResults = results;
            SearchExecuted = true;
        }
        catch (Exception ex)
        {
            await Message.Error("搜索失败: " + ex.Message);
        }
        finally
        {
            // Cleared in finally so the button becomes clickable again after either success or
            // failure. The event callback's render after the handler completes shows the final
            // state.
            Searching = false;
        }
    }

    /// <summary>
    /// Adds the "active" class only to the button whose key equals ActiveTab.
    /// </summary>
    private string TabCls(string key) => ActiveTab == key ? "sp-tab-btn active" : "sp-tab-btn";

    /// <summary>
    /// A null type passes through ?. as null and falls to the default icon. Matching ignores case,
    /// so "PDF" and "pdf" get the same icon.
    /// </summary>
    private static string GetFileIcon(string fileType)
    {
        return fileType?.ToLower() switch
        {
            "docx" or "doc" => "📄",
            "xlsx" or "xls" => "📊",
            "pdf" => "📕",
            "txt" => "📝",
            "csv" => "📝",
            "md" => "📝",
            _ => "📁"
        };
    }

    /// <summary>
    /// Uses 1024-based units with one decimal place. For example, 1023 gives "1023 B", 1536 gives
    /// "1.5 KB", and 5,242,880 gives "5.0 MB". Sizes larger than that stay in MB, and the decimal
    /// separator follows the current culture.
    /// </summary>
    private static string FormatFileSize(long bytes)
    {
        if (bytes < 1024) return $"{bytes} B";
        if (bytes < 1024 * 1024) return $"{bytes / 1024.0:F1} KB";
        return $"{bytes / (1024.0 * 1024):F1} MB";
    }
}
