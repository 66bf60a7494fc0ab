/*
 * Combines two DALs: BaseDal supplies order numbers, and GridviewConfigDal stores and resets grid
 * view column settings. The order-number and update calls screen out null input before reaching a
 * DAL.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Blls
{
	public class CommonBll
	{
		private readonly GridviewConfigDal Dal;

		private readonly BaseDal BaseDal;

		public CommonBll(GridviewConfigDal dal, BaseDal baseDal)
		{
			Dal = dal ?? throw new ArgumentNullException(nameof(dal));
			BaseDal = baseDal ?? throw new ArgumentNullException(nameof(baseDal));
		}

		/// <summary>
		/// 获取订单号
		/// </summary>
		public string CreateOrderNo(CreateOrdernoParam input)
		{
			// A null parameter yields an empty string instead of a DAL call.
			if (input == null)
			{
				return string.Empty;
			}
			return BaseDal.CreateOrderNo(input);
		}

		/// <summary>
		/// 修改视图列表配置
		/// </summary>
		public bool UpdateGridviewConfig(UpdateGridviewConfigParam input)
		{
			// Returns false when the parameter or its Configs list is null, without touching the
			// DAL; the reset below has no such check.
			if (input?.Configs == null)
			{
				return false;
			}
			return Dal.UpdateGridviewConfig(input);
		}

		/// <summary>
		/// 重置配置
		/// </summary>
		public List<MisSysGridviewConfig> ResetGridviewConfig(UpdateGridviewConfigParam input)
		{
			return Dal.ResetGridviewConfig(input);
		}
	}
}
