/*
 * Stores knowledge-base document records per tenant through the Orm from BaseDal. AddDoc inserts a
 * record, UpdateDocStatus later records its processing outcome, and DeleteDoc removes the row for
 * good.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.CommonUtils;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// AI 知识库文档 DAL
    /// </summary>
    public class AiKnowledgeDocDal : BaseDal
    {
        /// <summary>获取文档列表 使用 FreeSql ORM</summary>
        public List<AiKnowledgeDocEntity> GetDocList(string tenantId)
        {
            // Newest documents come first by CreationTime; unlike the chat and memory lists, no
            // IsDeleted filter is applied.
            return Orm.Select<AiKnowledgeDocEntity>()
                .Where(x => x.TenantId == tenantId)
                .OrderByDescending(x => x.CreationTime)
                .ToList();
        }

        /// <summary>获取单个文档 使用 FreeSql ORM</summary>
        public AiKnowledgeDocEntity GetDoc(Guid id)
        {
            return Orm.Select<AiKnowledgeDocEntity>()
                .Where(x => x.Id == id)
                .ToOne();
        }

        /// <summary>新增文档 使用 FreeSql ORM</summary>
        public void AddDoc(AiKnowledgeDocEntity entity)
        {
            entity.FileName = entity.FileName.RemoveNonBmpChars();
            Orm.Insert(entity).ExecuteAffrows();
        }

        /// <summary>更新文档状态</summary>
        public void UpdateDocStatus(Guid id, int status, int chunkCount = 0, string errorMessage = "")
        {
            // All three columns are written on every call, so omitting chunkCount or errorMessage
            // resets them to 0 and an empty string; a status change after a failure, for example,
            // clears the earlier error.
            Orm.Update<AiKnowledgeDocEntity>()
                .Where(x => x.Id == id)
                .Set(x => x.Status, status)
                .Set(x => x.ChunkCount, chunkCount)
                .Set(x => x.ErrorMessage, errorMessage.RemoveNonBmpChars())
                .ExecuteAffrows();
        }

        /// <summary>删除文档 使用 FreeSql ORM</summary>
        public void DeleteDoc(Guid id)
        {
            // Hard delete, so the row cannot be recovered afterwards.
            Orm.Delete<AiKnowledgeDocEntity>()
                .Where(x => x.Id == id)
                .ExecuteAffrows();
        }
    }
}
