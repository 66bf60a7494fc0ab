/*
 * Reads all data parameters, and saves only those whose values changed, through DataParamDal.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Blls
{
	public class DataParamBll
	{
		private readonly DataParamDal Dal;

		public DataParamBll(DataParamDal dal)
		{
			Dal = dal ?? throw new ArgumentNullException(nameof(dal));
		}

		public List<DataParamDto> GetAllDataParamList(BaseGetParam input)
		{
			return Dal.GetAllDataParamList(input);
		}

        public int SaveDataParamList(List<DataParamDto> list)
        {
            if (list == null || list.Count == 0) return 0;
            // FindAll builds a new list, so the caller's list is left as it was. With five items
            // of which two have IsValueChanged set, only those two reach the DAL. If none changed,
            // zero is returned with no DAL call.
            list = list.FindAll(it => it.IsValueChanged);
            if (list.Count == 0) return 0;
            return Dal.SaveDataParamList(list);
        }
    }
}
