/*
 * View models for a chat conversation: a message with its optional tool call, page links and
 * pending write-action cards, and a chunk type for streamed text. AiActionCardView carries action
 * state to the UI. It is built either from a live AiPendingAction or from a stored
 * AiActionSnapshot.
 */
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Windows.Service.Services.AI
{
    public class ChatMessageItem
    {
        /// <summary>
        /// Each new message gets a 32-character hex id with no hyphens. Timestamp uses local time,
        /// not UTC.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public ChatMessageRole Role { get; set; }
        public string Content { get; set; } = "";
        public DateTime Timestamp { get; set; } = DateTime.Now;
        public bool IsStreaming { get; set; }

        public ToolCallInfo? ToolCall { get; set; }

        /// <summary>消息中附带的页面链接。</summary>
        public List<PageLink> Links { get; set; } = new();

        /// <summary>AI 提出的待确认写操作卡片（双段式）。</summary>
        public List<AiActionCardView> Actions { get; set; } = new();

        /// <summary>
        /// 深度思考：推理模型输出的推理内容。
        /// </summary>
        public string? ThinkContent { get; set; }

        /// <summary>
        /// 思考块之后的正文。
        /// </summary>
        public string? VisibleContent { get; set; }

        /// <summary>思考块是否展开。</summary>
        public bool ThinkExpanded { get; set; }
    }

    public class ToolCallInfo
    {
        public string ToolName { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string Arguments { get; set; } = "";
        public string? Result { get; set; }
        public ToolCallStatus Status { get; set; }
        /// <summary>工具执行耗时（毫秒）。</summary>
        public long ElapsedMs { get; set; }
    }

    /// <summary>AI 生成的页面链接（导航或操作按钮）。</summary>
    public class PageLink
    {
        /// <summary>链接显示文字。</summary>
        public string Text { get; set; } = "";
        /// <summary>导航路径，如 /fin/payment/save/{uid}。</summary>
        public string Url { get; set; } = "";
    }

    /// <summary>AI 提出的待确认写操作卡片视图（双段式：提案→确认/撤回→回执）。</summary>
    public class AiActionCardView
    {
        /// <summary>
        /// From and FromSnapshot both copy the source's Id, which links the card back to its
        /// action.
        /// </summary>
        public Guid Id { get; set; }
        public string Title { get; set; } = "";
        public List<string> SummaryLines { get; set; } = new();
        public decimal? Amount { get; set; }
        public AiPendingActionStatus Status { get; set; }
        public string? ResultMessage { get; set; }
        public PageLink? ResultLink { get; set; }
        /// <summary>
        /// Neither factory sets this flag, so every card they create starts not busy.
        /// </summary>
        public bool Busy { get; set; }

        /// <summary>
        /// Copies the display fields of a live action, including its current status and result.
        /// </summary>
        public static AiActionCardView From(AiPendingAction action) => new()
        {
            Id = action.Id,
            Title = action.Title,
            SummaryLines = action.SummaryLines,
            Amount = action.Amount,
            Status = action.Status,
            ResultMessage = action.ResultMessage,
            ResultLink = action.ResultLink
        };

        /// <summary>把持久化快照映射为卡片视图。实时状态优先取服务端内存；拿不到则按快照还原。</summary>
        public static AiActionCardView FromSnapshot(AiActionSnapshot snapshot, AiPendingAction? live)
        {
            // When the action is still held in memory, its live state is used and the snapshot is
            // ignored.
            if (live != null)
                return From(live);

            // With no live action, a snapshot still marked Pending is shown as Expired; every
            // other status is shown as stored.
            return new AiActionCardView
            {
                Id = snapshot.Id,
                Title = snapshot.Title,
                SummaryLines = snapshot.SummaryLines,
                Amount = snapshot.Amount,
                Status = snapshot.Status == AiPendingActionStatus.Pending
                    ? AiPendingActionStatus.Expired
                    : snapshot.Status,
                ResultMessage = snapshot.ResultMessage,
                ResultLink = snapshot.ResultLink
            };
        }
    }

    /// <summary>流式对话片段。</summary>
    public class StreamingChatChunk
    {
        public string Text { get; set; } = "";
        public bool IsComplete { get; set; }
    }
}
