/*
 * Drives a chat page that streams replies from ErpAiChatService, keeps a sidebar of saved
 * sessions, and turns proposed actions into cards the user confirms or cancels. Sending adds a
 * user message and an empty assistant message, fills the assistant message chunk by chunk, and
 * re-splits `<think>` text from visible text on every chunk. When the stream ends, the page saves
 * the reply with its links and actions, then reloads the session list. Switching sessions rebuilds
 * the message list from stored rows, restoring links and action cards from their JSON. The
 * IsSending flag and a per-send CancellationTokenSource are shared by sending, session switching
 * and disposal.
 */
using AntDesign;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AI;
using Markdig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net;
using System.Text;
using System.Text.Json;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.AI
{
    [Route("/management/ai/assistant")]
    public partial class AiAssistant : ComponentBase, IDisposable
    {
        private List<ChatMessageItem> Messages = new();
        private List<AiChatSessionEntity> Sessions = new();
        private string? vInputText = "";
        private bool IsSending;
        private bool shouldPreventDefault;
        private CancellationTokenSource? Cts;

        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        [Inject] private AppMessageService MessageService { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] private AiPendingActionStore ActionStore { get; set; } = null!;
        [Inject] private AiActionExecutor ActionExecutor { get; set; } = null!;
        [Inject] private ErpAiChatService AiChatService { get; set; } = null!;

        private ElementReference messagesContainer;
        private ElementReference inputElement;

        /// <summary>
        /// True only when the input holds non-whitespace text and no reply is streaming;
        /// OnSendClick checks the same two conditions itself, so key presses and quick actions are
        /// guarded too.
        /// </summary>
        private bool CanSend => !string.IsNullOrWhiteSpace(vInputText) && !IsSending;

        // 配置 Markdig 管线（启用表格、代码块等扩展）
        private static readonly MarkdownPipeline MarkdownPipeline = new MarkdownPipelineBuilder()
            .UseAdvancedExtensions()
            .DisableHtml()
            .Build();

        protected override async Task OnInitializedAsync()
        {
            // Only sessions are loaded here; messages stay empty until a session is chosen or a
            // message is sent.
            await LoadSessionsAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Focus waits for the first render because element references are only populated
                // after the component has rendered.
                await FocusInput();
            }
        }

        // ==================== 会话管理 ====================

        private async Task LoadSessionsAsync()
        {
            try
            {
                // Any failure leaves the sidebar empty rather than breaking the page.
                Sessions = await AiChatService.GetSessionsAsync();
            }
            catch (Exception)
            {
                Sessions = new List<AiChatSessionEntity>();
            }
        }

        private async Task OnNewChatClick()
        {
            Messages.Clear();
            // Clears the service-side history as well as the local list, so the next send starts
            // from an empty conversation.
            AiChatService.ClearHistory();
            await LoadSessionsAsync();
            StateHasChanged();
            await FocusInput();
        }

        private async Task OnSwitchSessionClick(Guid sessionId)
        {
            // Ignored while a reply is streaming, and when the chosen session is already the
            // current one.
            if (IsSending || (AiChatService.CurrentSessionId.HasValue && sessionId == AiChatService.CurrentSessionId)) return;

            try
            {
                await AiChatService.LoadSessionAsync(sessionId);
                var messages = await AiChatService.GetSessionMessagesAsync(sessionId);

                // Only "user" and "assistant" rows are shown; rows with any other role are
                // dropped.
                Messages = messages
                    .Where(m => m.Role == "user" || m.Role == "assistant")
                    .Select(m =>
                    {
                        var item = new ChatMessageItem
                        {
                            Role = m.Role == "user" ? ChatMessageRole.User : ChatMessageRole.Assistant,
                            Content = m.Content ?? "",
                            ThinkContent = m.ThinkContent,
                            Timestamp = m.CreationTime
                        };
                        // 从 Content 中剥离 </think> 之后的可见部分
                        if (!string.IsNullOrEmpty(m.ThinkContent))
                        {
                            // Stored rows keep the raw content and the think text separately;
                            // visible text is rebuilt here, and rows without think text fall back
                            // to Content through GetVisibleContent.
                            item.VisibleContent = ExtractVisibleFromContent(m.Content, m.ThinkContent);
                        }
                        // 恢复持久化链接
                        if (!string.IsNullOrEmpty(m.LinksJson))
                        {
                            // A corrupt links or actions payload leaves that message without links
                            // or cards instead of failing the whole session load.
                            try { item.Links = JsonSerializer.Deserialize<List<PageLink>>(m.LinksJson) ?? new List<PageLink>(); }
                            catch { /* 忽略损坏的链接数据 */ }
                        }
                        // 恢复待确认操作卡片
                        if (!string.IsNullOrEmpty(m.ActionsJson))
                        {
                            try
                            {
                                var snapshots = JsonSerializer.Deserialize<List<AiActionSnapshot>>(m.ActionsJson) ?? new List<AiActionSnapshot>();
                                // Each persisted snapshot is paired with the pending-action
                                // store's entry for the same id when the card view is built.
                                item.Actions = snapshots.Select(s => AiActionCardView.FromSnapshot(s, ActionStore.Get(s.Id))).ToList();
                            }
                            catch { /* 忽略损坏的数据 */ }
                        }
                        return item;
                    })
                    .ToList();

                StateHasChanged();
                await ScrollToBottom();
            }
            catch (Exception ex)
            {
                await MessageService.Error("加载会话失败: " + ex.Message);
            }
        }

        private async Task OnDeleteSessionClick(Guid sessionId)
        {
            try
            {
                await AiChatService.DeleteSessionAsync(sessionId);
                // The sidebar entry is removed locally, so no reload is needed after a successful
                // delete.
                Sessions.RemoveAll(s => s.Id == sessionId);

                // 如果删除的是当前会话，清空消息
                if (AiChatService.CurrentSessionId == sessionId)
                {
                    Messages.Clear();
                }

                StateHasChanged();
            }
            catch (Exception ex)
            {
                await MessageService.Error("删除失败: " + ex.Message);
            }
        }

        /// <summary>
        /// For example, "Hi&lt;think&gt;abc&lt;/think&gt; there" gives start 2 and end 12, and 12 +
        /// 8 skips the eight-character closing tag, giving "Hi" + " there" → "Hi there".
        /// </summary>
        private string ExtractVisibleFromContent(string? content, string? thinkContent)
        {
            if (string.IsNullOrEmpty(content)) return "";
            if (string.IsNullOrEmpty(thinkContent)) return content;

            // 从 <think> 标签开始截断
            var thinkStart = content.IndexOf("<think>");
            var thinkEnd = content.IndexOf("</think>");
            if (thinkStart == -1) return content;
            // An unclosed think block hides everything from `<think>` onwards.
            if (thinkEnd == -1) return content.Substring(0, thinkStart).Trim();

            return (content.Substring(0, thinkStart) + content.Substring(thinkEnd + 8)).Trim();
        }

        // ==================== 消息渲染 ====================

        /// <summary>
        /// 将 Markdown 文本转为 HTML（用于渲染 AI 回复）
        /// 使用 Markdig 引擎，支持表格、代码块、列表等完整特性
        /// </summary>
        private string RenderMarkdown(string? content)
        {
            if (string.IsNullOrEmpty(content)) return "";

            try
            {
                // Rendering uses the sanitizer's output, and the pipeline's DisableHtml means raw
                // HTML in the reply is not emitted as markup.
                var safeContent = AiMarkdownSanitizer.EscapeTableEmphasis(content);
                return Markdown.ToHtml(safeContent, MarkdownPipeline);
            }
            catch
            {
                // Markdown 解析异常时降级为转义 + 换行转 <br/>
                return WebUtility.HtmlEncode(content)
                    .Replace("\n", "<br/>");
            }
        }

        /// <summary>
        /// Called with the whole accumulated text on every chunk, so a tag split across chunks is
        /// found once both halves arrive. For example, "&lt;think&gt;ab&lt;/think&gt;ok" has start
        /// 0 and end 9, so the think text is Substring(7, 2) = "ab" and the visible text is "ok".
        /// </summary>
        private void ParseThinkBlocks(ChatMessageItem msg, string rawContent)
        {
            var thinkStart = rawContent.IndexOf("<think>");
            if (thinkStart == -1)
            {
                msg.ThinkContent = null;
                msg.VisibleContent = rawContent;
                return;
            }

            var thinkEnd = rawContent.IndexOf("</think>");
            if (thinkEnd == -1)
            {
                // 还在思考中，think 块未结束
                msg.ThinkContent = rawContent.Substring(thinkStart + 7); // 跳过 "<think>"
                msg.VisibleContent = rawContent.Substring(0, thinkStart).Trim();
                return;
            }

            msg.ThinkContent = rawContent.Substring(thinkStart + 7, thinkEnd - thinkStart - 7);
            msg.VisibleContent = (rawContent.Substring(0, thinkStart) + rawContent.Substring(thinkEnd + 8)).Trim();
        }

        private string GetVisibleContent(ChatMessageItem msg)
        {
            // Visible text wins, then raw content, then empty, so history rows that have no think
            // split still render.
            return msg.VisibleContent ?? msg.Content ?? "";
        }

        private async Task OnSendClick()
        {
            var input = vInputText?.Trim();
            if (string.IsNullOrEmpty(input) || IsSending) return;

            // The box is cleared before streaming, so a quick action and a typed message follow
            // the same path.
            vInputText = "";
            IsSending = true;
            shouldPreventDefault = false;

            // 添加用户消息
            Messages.Add(new ChatMessageItem
            {
                Role = ChatMessageRole.User,
                Content = input
            });

            // 添加 AI 消息（空），用于流式填充
            var aiMsg = new ChatMessageItem
            {
                Role = ChatMessageRole.Assistant,
                Content = "",
                IsStreaming = true,
                ThinkExpanded = true // 思考过程默认展开
            };
            Messages.Add(aiMsg);

            StateHasChanged();
            await ScrollToBottom();

            try
            {
                // A fresh source is created for each send, and Dispose cancels it when the page
                // goes away mid-stream.
                Cts = new CancellationTokenSource();
                var rawContent = new StringBuilder();

                await foreach (var chunk in AiChatService.SendMessageStreamingAsync(input, Cts.Token))
                {
                    rawContent.Append(chunk.Text);
                    // Content always holds the full raw text so far, not just the latest chunk.
                    aiMsg.Content = rawContent.ToString();

                    // 实时解析 think 块
                    ParseThinkBlocks(aiMsg, aiMsg.Content);

                    StateHasChanged();
                    await ScrollToBottom();
                }

                aiMsg.IsStreaming = false;
                // The think panel is open while streaming and collapsed once the reply is
                // complete.
                aiMsg.ThinkExpanded = false;

                var finalText = rawContent.ToString();

                // 收集并分配页面链接
                var links = AiChatService.GetGeneratedLinks();
                // Links and actions are read from the service after the stream ends and attached
                // only when there are any.
                if (links.Any())
                {
                    aiMsg.Links = links;
                }

                // 收集待执行操作卡片
                var actions = AiChatService.GetPendingActions();
                if (actions.Any())
                {
                    aiMsg.Actions = actions.Select(AiActionCardView.From).ToList();
                }

                // 自动保存：若创建了新会话，同步到侧边栏
                try
                {
                    // A failed save is swallowed so the finished reply still shows; the session
                    // reload below still runs.
                    await AiChatService.SaveAssistantMessageAsync(finalText, links, actions);
                }
                catch (Exception)
                {
                    // 保存失败不影响对话展示
                }
                // Reloading makes a session created by this send appear in the sidebar.
                await LoadSessionsAsync();
            }
            catch (OperationCanceledException)
            {
                // The marker is appended before re-parsing, so if cancellation hits inside an
                // unclosed think block it lands in the think text.
                aiMsg.Content += "\n[已取消]";
                aiMsg.IsStreaming = false;
                ParseThinkBlocks(aiMsg, aiMsg.Content);
            }
            catch (Exception ex)
            {
                aiMsg.IsStreaming = false;
                // 流式中途中断时保留已接收的部分内容
                var partialContent = aiMsg.Content;
                if (!string.IsNullOrEmpty(partialContent) && partialContent != "")
                {
                    // Partial output is saved before the display is replaced with the error text,
                    // so history keeps what arrived.
                    try { await AiChatService.SaveAssistantMessageAsync(partialContent, null, null); } catch { }
                }
                aiMsg.Content = "抱歉，发生了错误: " + ex.Message;
                aiMsg.ThinkContent = null;
                aiMsg.VisibleContent = aiMsg.Content;
            }
            finally
            {
                IsSending = false;
                // Nulling after disposal keeps Dispose from calling Cancel on an already disposed
                // source.
                Cts?.Dispose();
                Cts = null;
                StateHasChanged();
                await FocusInput();
            }
        }

        private async Task OnQuickActionClick(string text)
        {
            vInputText = text;
            await OnSendClick();
        }

        /// <summary>
        /// 用户在卡片上确认执行操作（由服务端执行，AI 无法伪造确认）
        /// </summary>
        private async Task OnConfirmActionClick(AiActionCardView card)
        {
            // Busy blocks a second click on the same card while a confirm or cancel is in
            // progress.
            if (card.Busy) return;

            card.Busy = true;
            StateHasChanged();

            try
            {
                var result = await ActionExecutor.ConfirmAsync(card.Id);
                // The card takes its status, message and link from the executor's result, whether
                // or not it succeeded.
                card.Status = result.Status;
                card.ResultMessage = result.Message;
                card.ResultLink = result.Link;

                if (result.Success)
                {
                    await MessageService.Success(result.Message);
                }
                else
                {
                    await MessageService.Error(result.Message);
                }
            }
            catch (Exception ex)
            {
                await MessageService.Error("执行失败: " + ex.Message);
            }
            finally
            {
                card.Busy = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// 用户在卡片上取消操作
        /// </summary>
        private async Task OnCancelActionClick(AiActionCardView card)
        {
            if (card.Busy) return;

            card.Busy = true;
            StateHasChanged();

            try
            {
                var result = ActionExecutor.Cancel(card.Id);
                card.Status = result.Status;
                // A result message is shown only when cancelling failed because the action had
                // already been confirmed.
                if (!result.Success && result.Status == AiPendingActionStatus.Confirmed)
                {
                    card.ResultMessage = result.Message;
                }
            }
            catch (Exception ex)
            {
                await MessageService.Error("取消失败: " + ex.Message);
            }
            finally
            {
                card.Busy = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Any status other than the three listed gets the expired styling.
        /// </summary>
        private string GetActionCardClass(AiActionCardView card) => card.Status switch
        {
            AiPendingActionStatus.Pending => "ai-action-pending",
            AiPendingActionStatus.Confirmed => "ai-action-confirmed",
            AiPendingActionStatus.Cancelled => "ai-action-cancelled",
            _ => "ai-action-expired"
        };

        /// <summary>
        /// Mirrors GetActionCardClass; any status outside the three listed reads as no longer
        /// valid.
        /// </summary>
        private string GetActionStatusText(AiActionCardView card) => card.Status switch
        {
            AiPendingActionStatus.Pending => "待确认",
            AiPendingActionStatus.Confirmed => "已执行",
            AiPendingActionStatus.Cancelled => "已取消",
            _ => "已失效"
        };

        private async Task OnKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter" && !e.ShiftKey)
            {
                // Enter without Shift sends and records that the key's default should be
                // suppressed; Shift+Enter and other keys clear the flag.
                shouldPreventDefault = true;
                await OnSendClick();
            }
            else
            {
                shouldPreventDefault = false;
            }
        }

        private void NavigateToLink(string url)
        {
            NavigationManager.NavigateTo(url);
        }

        private void GoToSettings()
        {
            NavigationManager.NavigateTo("/management/ai/settings");
        }

        private async Task ScrollToBottom()
        {
            try
            {
                // Waits 30 ms after the render has been queued before asking the page script to
                // scroll; interop failures are ignored.
                await Task.Delay(30);
                await JSRuntime.InvokeVoidAsync("aiChat.scrollToBottom", messagesContainer);
            }
            catch
            {
                // 忽略滚动异常
            }
        }

        private async Task FocusInput()
        {
            try
            {
                await JSRuntime.InvokeVoidAsync("aiChat.focusInput", inputElement);
            }
            catch
            {
                // 忽略聚焦异常
            }
        }

        private string FormatTime(DateTime time)
        {
            var now = DateTime.Today;
            // Today shows the time, such as "14:05"; yesterday shows a word; other days this year
            // show month and day; older dates show year-month-day.
            if (time.Date == now)
                return time.ToString("HH:mm");
            if (time.Date == now.AddDays(-1))
                return "昨天";
            if (time.Year == now.Year)
                return time.ToString("M月d日");
            return time.ToString("yyyy-MM-dd");
        }

        public void Dispose()
        {
            // Cancelling stops an in-flight stream, which OnSendClick then handles through its
            // OperationCanceledException path.
            Cts?.Cancel();
            Cts?.Dispose();
        }
    }
}
