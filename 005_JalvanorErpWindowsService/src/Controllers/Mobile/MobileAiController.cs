/*
 * Exposes a mobile AI chat API behind Bearer authentication and wraps every outcome in a
 * MobileApiResult whose Code field carries the status, while the HTTP response itself is always
 * 200 OK. Session list, message and delete endpoints read through AiChatDal and check that the
 * caller owns the session. Chat first picks a session on ErpAiChatService, then drains its
 * streamed reply into one string, saves the assistant message and returns text, links and pending
 * actions together. Confirm and cancel endpoints pass an action id to AiActionExecutor and map its
 * result into a DTO.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services.AI;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Text;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

/// <summary>
/// 移动端 AI 对话接口（JWT 鉴权，复用 ErpAiChatService，仅返回完整回复）
/// </summary>
[ApiController]
[Route("api/mobile/ai")]
[Authorize(AuthenticationSchemes = "Bearer")]
public class MobileAiController : ControllerBase
{
    /// <summary>
    /// Chat selects a session on this service with LoadSessionAsync or NewSession before sending,
    /// and only afterwards reads CurrentSessionId, the links and the pending actions from it, so
    /// that order of calls must be kept.
    /// </summary>
    private readonly ErpAiChatService ChatService;
    private readonly AiChatDal ChatDal;
    private readonly ICurrentUser CurrentUser;
    private readonly AiActionExecutor ActionExecutor;

    public MobileAiController(ErpAiChatService chatService, AiChatDal chatDal, ICurrentUser currentUser, AiActionExecutor actionExecutor)
    {
        // Each dependency is checked here, so a missing registration fails when the controller is
        // built rather than inside an action.
        ChatService = chatService ?? throw new ArgumentNullException(nameof(chatService));
        ChatDal = chatDal ?? throw new ArgumentNullException(nameof(chatDal));
        CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        ActionExecutor = actionExecutor ?? throw new ArgumentNullException(nameof(actionExecutor));
    }

    /// <summary>
    /// 获取我的会话列表
    /// </summary>
    [HttpGet("sessions")]
    public IActionResult GetSessions([FromQuery] int limit = 30)
    {
        try
        {
            var tenantId = CurrentUser.TenantId;
            // creatorId is null when the user has no Id, which leads to the 401 result below.
            var creatorId = CurrentUser.Id?.ToString();
            if (string.IsNullOrEmpty(creatorId))
                return Ok(new MobileApiResult { Code = 401, Message = "登录状态无效" });

            // The limit is clamped before Take: 0 becomes 1, 500 becomes 100 and the default 30 is
            // unchanged; the order of the sessions is whatever GetSessionList returns.
            var sessions = ChatDal.GetSessionList(tenantId, creatorId)
                .Take(Math.Clamp(limit, 1, 100))
                .Select(s => new MobileAiSessionDto
                {
                    Id = s.Id.ToString(),
                    Title = s.Title ?? string.Empty,
                    LastMessageTime = s.LastMessageTime ?? s.CreationTime,
                    CreatorName = s.CreatorName ?? string.Empty
                })
                .ToList();

            return Ok(new MobileApiResult<List<MobileAiSessionDto>> { Code = 200, Data = sessions });
        }
        catch (Exception ex)
        {
            // Failures are reported as Code 500 inside a 200 response, with the exception message
            // passed through to the client.
            return Ok(new MobileApiResult { Code = 500, Message = $"获取会话失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 获取指定会话的全部消息，仅创建人可查看
    /// </summary>
    [HttpGet("sessions/{sessionId:guid}/messages")]
    public IActionResult GetSessionMessages(Guid sessionId)
    {
        try
        {
            var session = ChatDal.GetSession(sessionId);
            // The existence check runs before the ownership check, so a missing session yields 404
            // and a session owned by someone else yields 403.
            if (session == null)
                return Ok(new MobileApiResult { Code = 404, Message = "会话不存在" });
            if (!IsSessionOwned(session))
                return Ok(new MobileApiResult { Code = 403, Message = "无权访问该会话（仅创建人可打开）" });

            var messages = ChatDal.GetMessages(sessionId)
                .Select(m => new MobileAiMessageDto
                {
                    Role = m.Role ?? string.Empty,
                    Content = m.Content ?? string.Empty,
                    CreatedAt = m.CreationTime
                })
                .ToList();

            return Ok(new MobileApiResult<List<MobileAiMessageDto>> { Code = 200, Data = messages });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = $"获取消息失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 删除会话（仅创建人可删除）
    /// </summary>
    [HttpDelete("sessions/{sessionId:guid}")]
    public IActionResult DeleteSession(Guid sessionId)
    {
        try
        {
            var session = ChatDal.GetSession(sessionId);
            // Deleting a missing session also reports success, so repeating a delete returns 200
            // each time.
            if (session == null)
                return Ok(new MobileApiResult { Code = 200, Message = "已删除" });
            if (!IsSessionOwned(session))
                return Ok(new MobileApiResult { Code = 403, Message = "无权删除（仅创建人可删除）" });

            ChatDal.DeleteSession(sessionId);
            return Ok(new MobileApiResult { Code = 200, Message = "已删除" });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = $"删除失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// AI 对话（流式内部执行，收集完整结果后一次性返回）
    /// </summary>
    [HttpPost("chat")]
    public async Task<IActionResult> Chat([FromBody] MobileAiChatRequest request, CancellationToken cancellationToken)
    {
        // Empty or whitespace-only messages are rejected before any session is touched, so there
        // is nothing to roll back.
        if (request == null || string.IsNullOrWhiteSpace(request.Message))
            return Ok(new MobileApiResult { Code = 400, Message = "消息内容不能为空" });

        // Once the assistant reply has been saved, a later failure must not roll back the user
        // message, and this flag records that point.
        var assistantSaved = false;
        try
        {
            // An id that does not parse, does not exist or belongs to another user quietly starts
            // a new session; the client learns which session was used from SessionId in the reply.
            if (!string.IsNullOrWhiteSpace(request.SessionId) && Guid.TryParse(request.SessionId, out var sid))
            {
                var existSession = ChatDal.GetSession(sid);
                if (existSession != null && IsSessionOwned(existSession))
                    await ChatService.LoadSessionAsync(sid);
                else
                    ChatService.NewSession();
            }
            else
            {
                ChatService.NewSession();
            }

            var sb = new StringBuilder();
            // The cancellation token reaches the stream, so a client abort surfaces as
            // OperationCanceledException below; chunks with empty text add nothing.
            await foreach (var chunk in ChatService.SendMessageStreamingAsync(request.Message, cancellationToken))
            {
                if (!string.IsNullOrEmpty(chunk.Text))
                    sb.Append(chunk.Text);
            }

            var fullText = sb.ToString();
            var links = ChatService.GetGeneratedLinks();
            var pendingActions = ChatService.GetPendingActions();

            // Links and pending actions are saved with the reply, so a reloaded session can show
            // them again.
            await ChatService.SaveAssistantMessageAsync(fullText, links, pendingActions);
            assistantSaved = true;

            return Ok(new MobileApiResult<MobileAiChatReply>
            {
                Code = 200,
                Data = new MobileAiChatReply
                {
                    SessionId = ChatService.CurrentSessionId?.ToString() ?? string.Empty,
                    Reply = fullText,
                    Links = links?.Select(l => new MobileAiLinkDto { Text = l.Text, Url = l.Url }).ToList() ?? new List<MobileAiLinkDto>(),
                    Actions = pendingActions?.Select(MobileAiActionDto.From).ToList() ?? new List<MobileAiActionDto>()
                }
            });
        }
        catch (OperationCanceledException)
        {
            // Code 499 marks a cancelled request; if nothing was saved yet, the user message is
            // rolled back so it is not left without a reply.
            if (!assistantSaved)
                await TryRollbackOrphan();
            return Ok(new MobileApiResult { Code = 499, Message = "请求已取消" });
        }
        catch (Exception ex)
        {
            if (!assistantSaved)
                await TryRollbackOrphan();
            return Ok(new MobileApiResult { Code = 500, Message = $"AI 对话失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// Rollback errors are swallowed so that the cancel or error result is still returned to the
    /// client.
    /// </summary>
    private async Task TryRollbackOrphan()
    {
        try { await ChatService.RollbackLastUserMessageAsync(); } catch { }
    }

    /// <summary>
    /// 确认执行 AI 待办的业务操作
    /// </summary>
    [HttpPost("actions/{actionId:guid}/confirm")]
    public async Task<IActionResult> ConfirmAction(Guid actionId)
    {
        try
        {
            var result = await ActionExecutor.ConfirmAsync(actionId);
            return Ok(new MobileApiResult<MobileAiActionResultDto>
            {
                Code = result.Success ? 200 : 400,
                Message = result.Message,
                Data = MobileAiActionResultDto.From(result)
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = $"执行失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 取消 AI 待办操作
    /// </summary>
    [HttpPost("actions/{actionId:guid}/cancel")]
    public IActionResult CancelAction(Guid actionId)
    {
        try
        {
            var result = ActionExecutor.Cancel(actionId);
            return Ok(new MobileApiResult<MobileAiActionResultDto>
            {
                Code = result.Success ? 200 : 400,
                Message = result.Message,
                Data = MobileAiActionResultDto.From(result)
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = $"取消失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// A session counts as owned only when it is not null, its tenant matches, the current user has
    /// an Id and the creator matches; both string comparisons ignore case.
    /// </summary>
    private bool IsSessionOwned(AiChatSessionEntity? session)
    {
        var creatorId = CurrentUser.Id?.ToString();
        return session != null
            && string.Equals(session.TenantId, CurrentUser.TenantId, StringComparison.OrdinalIgnoreCase)
            && !string.IsNullOrEmpty(creatorId)
            && string.Equals(session.CreatorId, creatorId, StringComparison.OrdinalIgnoreCase);
    }
}

/// <summary>
/// SessionId is a raw string that Chat parses itself; a null or unparsable value starts a new
/// session.
/// </summary>
public class MobileAiChatRequest
{
    public string? SessionId { get; set; }
    public string Message { get; set; } = string.Empty;
}

public class MobileAiChatReply
{
    public string SessionId { get; set; } = string.Empty;
    public string Reply { get; set; } = string.Empty;
    public List<MobileAiLinkDto> Links { get; set; } = new();
    public List<MobileAiActionDto> Actions { get; set; } = new();
}

public class MobileAiActionDto
{
    public string Id { get; set; } = string.Empty;
    public string ActionType { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public List<string> SummaryLines { get; set; } = new();
    public decimal? Amount { get; set; }
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// Status is sent as the ToString text of the action's status, and the other fields are
    /// assigned directly from the action.
    /// </summary>
    public static MobileAiActionDto From(AiPendingAction action)
    {
        return new MobileAiActionDto
        {
            Id = action.Id.ToString(),
            ActionType = action.ActionType,
            Title = action.Title,
            SummaryLines = action.SummaryLines,
            Amount = action.Amount,
            Status = action.Status.ToString()
        };
    }
}

public class MobileAiActionResultDto
{
    public bool Success { get; set; }
    public string Message { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string? LinkText { get; set; }
    public string? LinkUrl { get; set; }

    /// <summary>
    /// When the result carries no link, LinkText and LinkUrl are both null.
    /// </summary>
    public static MobileAiActionResultDto From(AiActionExecuteResult result)
    {
        return new MobileAiActionResultDto
        {
            Success = result.Success,
            Message = result.Message,
            Status = result.Status.ToString(),
            LinkText = result.Link?.Text,
            LinkUrl = result.Link?.Url
        };
    }
}

/// <summary>
/// LastMessageTime is already filled from the creation time when no message time exists.
/// </summary>
public class MobileAiSessionDto
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public DateTime LastMessageTime { get; set; }
    public string CreatorName { get; set; } = string.Empty;
}

/// <summary>
/// Role and Content are never null here, because GetSessionMessages turns null values into empty
/// strings.
/// </summary>
public class MobileAiMessageDto
{
    public string Role { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}

/// <summary>
/// Text and Url hold one generated link, copied from the service's link list in Chat.
/// </summary>
public class MobileAiLinkDto
{
    public string Text { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
}
