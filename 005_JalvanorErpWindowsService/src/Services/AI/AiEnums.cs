/*
 * Declares the enumerations that the AI chat code uses for pending-action states, message senders
 * and tool-call status.
 */
namespace Jalvanor.Erp.Windows.Service.Services.AI;

/// <summary>AI 待确认操作的状态（新登记的操作为 Pending）。</summary>
public enum AiPendingActionStatus
{
    Pending,
    Confirmed,
    Cancelled,
    Expired
}

/// <summary>对话气泡的发送方。</summary>
public enum ChatMessageRole
{
    User,
    Assistant
}

/// <summary>工具调用的执行状态。</summary>
public enum ToolCallStatus
{
}
