/*
 * Creates or updates, lists, deletes and marks as default datalib records by forwarding each call
 * to DatalibDal. Creation and update share one entry point that returns the stored entity, while
 * the other calls return a page of DTOs, a success flag or a single DTO.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Blls
{
	public class DatalibBll
	{
		private readonly DatalibDal Dal;

		public DatalibBll(DatalibDal dal)
		{
			Dal = dal ?? throw new ArgumentNullException(nameof(dal));
		}

		public DatalibEntity CreateOrUpdateDatalib(CreateDatalibParam input)
		{
			return Dal.CreateOrUpdateDatalib(input);
		}

		public PageList<DatalibDto> GetDatalibList(BaseGetParam input)
		{
			return Dal.GetDatalibList(input);
		}

		public bool DeleteDatalib(BaseDeleteParam input)
		{
			return Dal.DeleteDatalib(input);
		}

		public DatalibDto UpdateDefault(CreateDatalibDefautParam input)
		{
			return Dal.UpdateDefault(input);
		}
	}
}
