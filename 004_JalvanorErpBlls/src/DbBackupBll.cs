/*
 * Keeps database backup records through DbBackupDal. Records are created from a DTO parameter or
 * inserted as entities, read by id and tenant, listed in pages and deleted by id and tenant. The
 * connection string is the one exception: it comes from the shared OrmDb instance instead of the
 * DAL.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Blls
{
	public class DbBackupBll
	{
		private readonly DbBackupDal Dal;

		public DbBackupBll(DbBackupDal dal)
		{
			Dal = dal ?? throw new ArgumentNullException(nameof(dal));
		}

		/// <summary>
		/// 获取数据库连接字符串
		/// </summary>
		public string GetConnectionString()
		{
			return OrmDb.Instance.Fsql.Ado.ConnectionString;
		}

		/// <summary>
		/// 创建备份记录
		/// </summary>
		public DbBackupRecordDto Create(BaseParam<DbBackupRecordDto> input)
		{
			// Uses the generic Create of BaseCommonDal<DbBackupRecordEntity, DbBackupRecordDto>,
			// which takes a DTO wrapper and returns a DTO, whereas InsertRecord below works on the
			// entity directly.
			return ((BaseCommonDal<DbBackupRecordEntity, DbBackupRecordDto>)Dal).Create(input);
		}

		/// <summary>
		/// 插入备份记录
		/// </summary>
		public DbBackupRecordEntity InsertRecord(DbBackupRecordEntity entity)
		{
			return Dal.InsertRecord(entity);
		}

		/// <summary>
		/// 根据ID获取备份记录
		/// </summary>
		public DbBackupRecordEntity GetById(Guid id, string tenantId)
		{
			return Dal.GetById(id, tenantId);
		}

		/// <summary>
		/// 获取备份记录列表
		/// </summary>
		public PageList<DbBackupRecordDto> GetDbBackupRecordList(BaseGetParam input)
		{
			return Dal.GetDbBackupRecordList(input);
		}

		public void DeleteBackupRecord(Guid id, string tenantId)
		{
			Dal.DeleteBackupRecord(id, tenantId);
		}
	}
}
