/*
 * Gives attachment operations to callers by forwarding each request unchanged to AttachmentDal.
 * These cover listing (whole, first match or paged), updating and copying lists, deleting by order
 * number or by a base delete parameter, lookup by id and a distinct list of business names.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Blls
{
	public class AttachmentBll
	{
		private readonly AttachmentDal Dal;

		public AttachmentBll(AttachmentDal dal)
		{
			Dal = dal ?? throw new ArgumentNullException(nameof(dal));
		}

		public List<AttachmentDto> GetAttachmentList(GetAttachmentListParam input)
		{
			return Dal.GetAttachmentList(input);
		}

		/// <summary>
		/// Takes the same filter type as GetAttachmentList but returns a single DTO instead of a
		/// list.
		/// </summary>
		public AttachmentDto GetAttachmentFirstOrDefault(GetAttachmentListParam input)
		{
			return Dal.GetAttachmentFirstOrDefault(input);
		}

		public List<AttachmentDto> UpdateAttachmentList(UpdateAttachmentListParam input)
		{
			return Dal.UpdateAttachmentList(input);
		}

		public List<AttachmentDto> CopyAttachmentList(CopyAttachmentListParam input)
		{
			return Dal.CopyAttachmentList(input);
		}

		public bool DeleteAttachmentListByOrderNo(DeleteAttachmentListParam input)
		{
			return Dal.DeleteAttachmentListByOrderNo(input);
		}

		/// <summary>
		/// This Delete binds to the one on BaseCommonDal&lt;AttachmentEntity&gt;, which is separate
		/// from the order-number delete above.
		/// </summary>
		public bool Delete(BaseDeleteParam input)
		{
			return ((BaseCommonDal<AttachmentEntity>)Dal).Delete(input);
		}

		public PageList<AttachmentDto> GetAttachmentPageList(GetAttachmentPageListParam input)
		{
			return Dal.GetAttachmentPageList(input);
		}

		public AttachmentDto GetById(Guid id)
		{
			return Dal.GetById(id);
		}

		public List<string> GetDistinctBusiNames(BaseParam input)
		{
			return Dal.GetDistinctBusiNames(input);
		}
	}
}
