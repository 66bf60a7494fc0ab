/*
 * Reads and writes AI chat sessions, their messages and one settings row per tenant through the
 * Orm inherited from BaseDal. Most methods issue a single query; AddMessage and SaveSettings read
 * before they write. Sessions are hidden by setting IsDeleted, while messages are removed
 * outright, and DeleteSession leaves a session's messages in place. Free-text fields pass through
 * RemoveNonBmpChars on the insert and update paths here before they reach the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.CommonUtils;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// AI 聊天模块 DAL - 使用 FreeSql ORM
    /// </summary>
    public class AiChatDal : BaseDal
    {
        #region AiChatSessionEntity

        /// <summary>获取会话列表 使用 FreeSql ORM</summary>
        public List<AiChatSessionEntity> GetSessionList(string tenantId, string creatorId = "")
        {
            // Only the tenant's non-deleted sessions are listed, most recently active first by
            // LastMessageTime.
            var query = Orm.Select<AiChatSessionEntity>()
                .Where(x => x.TenantId == tenantId && x.IsDeleted == false);
            // A null or empty creatorId skips the creator filter and returns every creator's
            // sessions in the tenant.
            if (!string.IsNullOrEmpty(creatorId))
            {
                query = query.Where(x => x.CreatorId == creatorId);
            }
            return query.OrderByDescending(x => x.LastMessageTime).ToList();
        }

        /// <summary>获取会话详情 使用 FreeSql ORM</summary>
        public AiChatSessionEntity GetSession(Guid sessionId)
        {
            // Soft-deleted sessions count as absent, so the id of a session removed with
            // DeleteSession yields no entity.
            return Orm.Select<AiChatSessionEntity>()
                .Where(x => x.Id == sessionId && x.IsDeleted == false)
                .ToOne();
        }

        /// <summary>创建会话 使用 FreeSql ORM</summary>
        public void CreateSession(AiChatSessionEntity entity)
        {
            entity.Title = entity.Title.RemoveNonBmpChars();
            Orm.Insert(entity).ExecuteAffrows();
        }

        /// <summary>更新会话标题 使用 FreeSql ORM</summary>
        public void UpdateSessionTitle(Guid sessionId, string title)
        {
            // There is no IsDeleted check here, so a soft-deleted session's title can still be
            // changed.
            Orm.Update<AiChatSessionEntity>()
                .Where(x => x.Id == sessionId)
                .Set(x => x.Title, title.RemoveNonBmpChars())
                .ExecuteAffrows();
        }

        /// <summary>更新最后消息时间</summary>
        public void UpdateLastMessageTime(Guid sessionId, DateTime time)
        {
            Orm.Update<AiChatSessionEntity>()
                .Where(x => x.Id == sessionId)
                .Set(x => x.LastMessageTime, time)
                .ExecuteAffrows();
        }

        /// <summary>软删除会话 使用 FreeSql ORM</summary>
        public void DeleteSession(Guid sessionId)
        {
            // Soft delete: the row stays and only IsDeleted flips, which drops it from
            // GetSessionList and GetSession; its messages are untouched.
            Orm.Update<AiChatSessionEntity>()
                .Where(x => x.Id == sessionId)
                .Set(x => x.IsDeleted, true)
                .ExecuteAffrows();
        }

        #endregion

        #region AiChatMessageEntity

        /// <summary>获取会话消息</summary>
        public List<AiChatMessageEntity> GetMessages(Guid sessionId)
        {
            // The two OrderBy calls stack into CreationTime then SortOrder, so the SortOrder set
            // by AddMessage breaks ties between messages stored with the same timestamp.
            return Orm.Select<AiChatMessageEntity>()
                .Where(x => x.SessionId == sessionId)
                .OrderBy(x => x.CreationTime)
                .OrderBy(x => x.SortOrder)
                .ToList();
        }

        /// <summary>添加消息</summary>
        public void AddMessage(AiChatMessageEntity entity)
        {
            entity.Content = entity.Content.RemoveNonBmpChars();
            entity.ThinkContent = entity.ThinkContent.RemoveNonBmpChars();
            entity.LinksJson = entity.LinksJson.RemoveNonBmpChars();
            // SortOrder continues the session's sequence at one more than its current maximum,
            // e.g. existing values 1, 2, 3 give the new message 4.
            entity.SortOrder = Orm.Select<AiChatMessageEntity>()
                .Where(x => x.SessionId == entity.SessionId)
                .Max(x => x.SortOrder) + 1;
            Orm.Insert(entity).ExecuteAffrows();
        }

        /// <summary>删除会话所有消息</summary>
        public void DeleteMessages(Guid sessionId)
        {
            // Physical delete of every message in the session, unlike the soft delete used for
            // sessions.
            Orm.Delete<AiChatMessageEntity>()
                .Where(x => x.SessionId == sessionId)
                .ExecuteAffrows();
        }

        #endregion

        #region AiSettingsEntity

        /// <summary>获取 AI 设置</summary>
        public AiSettingsEntity GetSettings(string tenantId)
        {
            // At most one settings row per tenant is expected, because SaveSettings keys its
            // upsert on TenantId.
            return Orm.Select<AiSettingsEntity>()
                .Where(x => x.TenantId == tenantId)
                .ToOne();
        }

        /// <summary>保存 AI 设置（存在则更新，不存在则插入）</summary>
        public void SaveSettings(AiSettingsEntity entity)
        {
            entity.SystemPrompt = entity.SystemPrompt.RemoveNonBmpChars();
            // The lookup by TenantId decides between insert and update, so repeated saves for a
            // tenant update the same row.
            var existing = Orm.Select<AiSettingsEntity>()
                .Where(x => x.TenantId == entity.TenantId)
                .ToOne();
            if (existing == null)
            {
                Orm.Insert(entity).ExecuteAffrows();
            }
            else
            {
                // The update targets the existing row's Id and overwrites only the listed columns,
                // so Id, TenantId and unlisted fields keep their stored values while
                // LastModifiedTime is stamped with local time.
                Orm.Update<AiSettingsEntity>()
                    .Where(x => x.Id == existing.Id)
                    .Set(x => x.Provider, entity.Provider)
                    .Set(x => x.ApiKey, entity.ApiKey)
                    .Set(x => x.Endpoint, entity.Endpoint)
                    .Set(x => x.Model, entity.Model)
                    .Set(x => x.Temperature, entity.Temperature)
                    .Set(x => x.MaxTokens, entity.MaxTokens)
                    .Set(x => x.SystemPrompt, entity.SystemPrompt)
                    .Set(x => x.EnabledPlugins, entity.EnabledPlugins)
                    .Set(x => x.TavilyApiKey, entity.TavilyApiKey)
                    .Set(x => x.EmbeddingModel, entity.EmbeddingModel)
                    .Set(x => x.EmbeddingEndpoint, entity.EmbeddingEndpoint)
                    .Set(x => x.EmbeddingApiKey, entity.EmbeddingApiKey)
                    .Set(x => x.ExtendedSettingsJson, entity.ExtendedSettingsJson)
                    .Set(x => x.LastModifiedTime, DateTime.Now)
                    .ExecuteAffrows();
            }
        }

        #endregion
    }
}
