/*
 * Handles AI chat sessions, their messages and per-tenant AI settings by passing every call
 * straight to one AiChatDal. Sessions are listed by tenant and creator strings but fetched,
 * renamed and deleted by Guid, and messages are read and added per session id.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Blls
{
	/// <summary>
	/// AI对话业务类
	/// </summary>
	public class AiChatBll
	{
		private readonly AiChatDal Dal;

		public AiChatBll(AiChatDal dal)
		{
			Dal = dal;
		}

		public List<AiChatSessionEntity> GetSessionList(string tenantId, string creatorId)
		{
			return Dal.GetSessionList(tenantId, creatorId);
		}

		public AiChatSessionEntity GetSession(Guid sessionId)
		{
			return Dal.GetSession(sessionId);
		}

		public void CreateSession(AiChatSessionEntity entity)
		{
			Dal.CreateSession(entity);
		}

		public void UpdateSessionTitle(Guid sessionId, string title)
		{
			Dal.UpdateSessionTitle(sessionId, title);
		}

		public void DeleteSession(Guid sessionId)
		{
			Dal.DeleteSession(sessionId);
		}

		public List<AiChatMessageEntity> GetMessages(Guid sessionId)
		{
			return Dal.GetMessages(sessionId);
		}

		public void AddMessage(AiChatMessageEntity entity)
		{
			Dal.AddMessage(entity);
		}

		public AiSettingsEntity GetSettings(string tenantId)
		{
			return Dal.GetSettings(tenantId);
		}

		/// <summary>
		/// SaveSettings takes no tenant argument, unlike GetSettings; it receives only the entity
		/// to store.
		/// </summary>
		public void SaveSettings(AiSettingsEntity entity)
		{
			Dal.SaveSettings(entity);
		}
	}
}
