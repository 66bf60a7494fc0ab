/*
 * Reads and writes attachment records that belong to a business record, identified by BusiName
 * plus an order number and/or an id, through the ORM that BaseCommonDal provides. Lookups add
 * optional filters to a query and map matching rows straight into AttachmentDto. The replace and
 * copy operations run their delete and insert inside one unit of work, so both are committed
 * together by Commit. Only the copy, paged-search and distinct-name queries call UseTenant, while
 * the other queries filter on business fields alone.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Mapster;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    public class AttachmentDal : BaseCommonDal<AttachmentEntity, AttachmentDto>
    {
        /// <summary>
        /// BusiName is always applied, and order number and id narrow the result only when they are
        /// non-blank. A blank pair therefore returns every attachment under that business name.
        /// </summary>
        public List<AttachmentDto> GetAttachmentList(GetAttachmentListParam input)
        {
            var query = Orm.Select<AttachmentEntity>()
                .Where(it => it.BusiName == input.BusiName);

            if (!string.IsNullOrWhiteSpace(input.BusiOrderNo))
            {
                query = query.Where(it => it.BusiOrderNo == input.BusiOrderNo);
            }

            if (!string.IsNullOrWhiteSpace(input.BusiId))
            {
                query = query.Where(it => it.BusiId == input.BusiId);
            }

            return query.ToList<AttachmentDto>();
        }

        /// <summary>
        /// Uses the same filters as GetAttachmentList, then keeps only the newest match by
        /// CreationTime.
        /// </summary>
        public AttachmentDto GetAttachmentFirstOrDefault(GetAttachmentListParam input)
        {
            var query = Orm.Select<AttachmentEntity>()
                .Where(it => it.BusiName == input.BusiName);

            if (!string.IsNullOrWhiteSpace(input.BusiOrderNo))
            {
                query = query.Where(it => it.BusiOrderNo == input.BusiOrderNo);
            }

            if (!string.IsNullOrWhiteSpace(input.BusiId))
            {
                query = query.Where(it => it.BusiId == input.BusiId);
            }

            return query.OrderByDescending(it => it.CreationTime)
                 .Take(1)
                 .ToOne<AttachmentDto>();
        }

        /// <summary>
        /// Replaces the attachment set of one business record by deleting its old rows and then
        /// inserting FileList as given.
        /// </summary>
        public List<AttachmentDto> UpdateAttachmentList(UpdateAttachmentListParam input)
        {
            using var unitOfWork = Orm.CreateUnitOfWork();
            var busiId = input.AttachmentContainerModel.BusiId;
            var busiOrderNo = input.AttachmentContainerModel.BusiOrderNo;
            var hasBusiId = !string.IsNullOrWhiteSpace(busiId);
            var hasBusiOrderNo = !string.IsNullOrWhiteSpace(busiOrderNo);
            // A row is deleted when BusiName matches and either its id or its order number equals
            // a non-blank input. The flags stop a blank value from matching rows whose column is
            // also blank. For example, id "A" with a blank order number deletes only rows with
            // that BusiName and BusiId "A". If both values are blank, nothing is deleted and
            // FileList is simply added.
            unitOfWork.Orm.Delete<AttachmentEntity>()
                .Where(it => it.BusiName == input.AttachmentContainerModel.BusiName
                && ((hasBusiId && it.BusiId == busiId)
                || (hasBusiOrderNo && it.BusiOrderNo == busiOrderNo)))
                .ExecuteAffrows();
            // A null or empty FileList leaves the record with no attachments once the delete has
            // run.
            if (input?.FileList != null && input.FileList.Count > 0)
            {
                unitOfWork.Orm.Insert<AttachmentEntity>(input.FileList.Adapt<List<AttachmentEntity>>()).ExecuteAffrows();
            }

            unitOfWork.Commit();
          
            // Returns the caller's DTOs as passed in rather than re-reading the table.
            return input?.FileList ?? new List<AttachmentDto>();
        }

        public List<AttachmentDto> CopyAttachmentList(Models.Params.CopyAttachmentListParam input)
        {
            using var unitOfWork = Orm.CreateUnitOfWork();
            // 先查询，再复制，再插入，再保存到数据库 
            var originAttachmentList= unitOfWork.Orm.Select<AttachmentEntity>().UseTenant(input)
                .Where(it => it.BusiOrderNo == input.SrcOrderNo)
                .ToList<AttachmentDto>();
            // Copies get fresh ids so they never collide with the source rows; the source is read
            // by order number within the caller's tenant, without a BusiName filter.
            foreach (var item in originAttachmentList)
            {
                item.Id = Guid.NewGuid();
                item.BusiOrderNo = input.DestOrderNo;
                item.BusiId = input.DestOrderId;
            }
            // With ClearHistory set, rows already on the destination order are removed first, so
            // repeated copies do not pile up. Without it, the copies are added alongside the
            // existing rows.
            if (input.ClearHistory)
            {
                unitOfWork.Orm.Delete<AttachmentEntity>().UseTenant(input)
                    .Where(it=>it.BusiOrderNo==input.DestOrderNo)
                    .ExecuteAffrows();
            }
      
            unitOfWork.Orm.Insert<AttachmentEntity>(originAttachmentList.Adapt<List<AttachmentEntity>>()).ExecuteAffrows();

            unitOfWork.Commit();

            return originAttachmentList ?? new List<AttachmentDto>();
        }

        /// <summary>
        /// Removes every attachment with this order number, whatever its BusiName or tenant. It
        /// reports true regardless of how many rows were affected.
        /// </summary>
        public bool DeleteAttachmentListByOrderNo(DeleteAttachmentListParam input)
        {
            Orm.Delete<AttachmentEntity>()
                .Where(it => it.BusiOrderNo == input.OrderNo).ExecuteAffrows();
            return true;
        }

        /// <summary>
        /// A null input returns false without touching the table. Otherwise the row is deleted by
        /// id here, then base.Delete runs with the same input and its result is returned.
        /// </summary>
        public override bool Delete(BaseDeleteParam input)
        {
            if (input == null)
            {
                return false;
            }

            Orm.Delete<AttachmentEntity>()
               .Where(it => it.Id == input.Id).ExecuteAffrows();

            return base.Delete(input);

        }

        public PageList<AttachmentDto> GetAttachmentPageList(GetAttachmentPageListParam input)
        {
            long totalCount = 0;
            var query = Orm.Select<AttachmentEntity>()
                .UseTenant(input);

            // The keyword matches as a substring of the file name, order number or business name.
            // The remaining filters are exact and combine with AND.
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                query = query.Where(x =>
                    x.FileName.Contains(input.Keyword) ||
                    x.BusiOrderNo.Contains(input.Keyword) ||
                    x.BusiName.Contains(input.Keyword)
                 );
            }


            if (!string.IsNullOrWhiteSpace(input.BusiName))
            {
                query = query.Where(x => x.BusiName == input.BusiName);
            }

            if (!string.IsNullOrWhiteSpace(input.Extension))
            {
                query = query.Where(x => x.Extension == input.Extension);
            }

            // Both time bounds are inclusive, and either one can be given alone.
            if (input.StartTime.HasValue)
            {
                query = query.Where(x => x.CreationTime >= input.StartTime);
            }

            if (input.EndTime.HasValue)
            {
                query = query.Where(x => x.CreationTime <= input.EndTime);
            }

            // UsePage applies the paging taken from input and writes the count of all matches into
            // totalCount, which the PageList then carries.
            var records = query.OrderByDescending(x => x.CreationTime)
                .UsePage(input, out totalCount)
                .ToList<AttachmentDto>();

            return new PageList<AttachmentDto>(records, input) { TotalCount = totalCount };
        }

        public AttachmentDto GetById(Guid id)
        {
            var record = Orm.Select<AttachmentEntity>()
                .Where(x => x.Id == id)
                .First<AttachmentDto>();
            return record;
        }

        /// <summary>
        /// Distinct is applied to the selected BusiName column, and blank names are dropped in
        /// memory after loading.
        /// </summary>
        public List<string> GetDistinctBusiNames(BaseParam input)
        {
            return Orm.Select<AttachmentEntity>()
                .UseTenant(input)
                .Distinct()
                .ToList(x => x.BusiName)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToList();
        }
    }
}
