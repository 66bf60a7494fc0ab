/*
 * Provides the supplier data access layer over FreeSql. It validates and saves supplier master
 * rows, applies partial updates coming back from an external sync, writes first-approval outcomes
 * and soft deletes, answers paged and keyed queries, generates supplier codes, and builds account
 * summaries and payment history. Every write in the class passes ActiveTransaction, so it joins
 * whatever transaction the injected unit of work has open. The account summary and history methods
 * first resolve one supplier through GetSupplierByKeyword. Its rule of ID first, then ranked
 * keyword matching, therefore decides whose accounts are read.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Supplier;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Mapster;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
	/// <summary>
	/// 供货商模块数据访问层，负责供货商基础信息、账户历史和审批相关查询。
	/// </summary>
	public partial class SupplierDal : BaseDal<SupplierEntity>
	{
		private readonly ISupplierRepository Repository;
		/// <summary>
		/// Unit of work whose FreeSql transaction is fetched, or begun, by ActiveTransaction each
		/// time a write runs.
		/// </summary>
		private readonly IJalvanorUnitOfWork Uow;
		/// <summary>
		/// Supplies the configured SupplierCodeLen that CreateSupplierCode pads new codes to.
		/// </summary>
		private readonly ISystemContext _systemContext;
		/// <summary>
		/// 当前显式事务；未启用 FreeSql UoW 时返回 null，否则返回已启用的 DbTransaction。
		/// </summary>
		private System.Data.Common.DbTransaction ActiveTransaction => Uow?.FreeSqlUnitOfWork?.GetOrBeginTransaction(enabledAutoCommit: true);
		/// <summary>
		/// 初始化供货商数据访问层。
		/// <para>1. 接收 Repository 并传入基类 BaseDal，负责统一 CRUD 访问。</para>
		/// <para>2. 保存工作单元依赖，用于获取显式事务。</para>
		/// <para>3. 初始化系统上下文，用于生成供货商编码。</para>
		/// </summary>
		/// <param name="repo">供货商 Repository，负责实际数据访问。</param>
		/// <param name="uow">工作单元，当前类内供货商业务可按需使用事务。</param>
		/// <param name="systemContext">系统上下文，用于读取系统配置。</param>
		public SupplierDal(ISupplierRepository repo, IJalvanorUnitOfWork uow, ISystemContext systemContext) : base(repo)
		{
			// Each dependency is checked here, so a missing registration fails at construction
			// rather than on the first query or code generation.
			this.Repository = repo ?? throw new ArgumentNullException(nameof(repo));
			this.Uow = uow ?? throw new ArgumentNullException(nameof(uow));
			this._systemContext = systemContext ?? throw new ArgumentNullException(nameof(systemContext));
		}

		#region [保存供货商]
		/// <summary>
		/// 保存供货商基础信息。
		/// <para>1. 当前供货商快照保留 Id，并按 Id 判断保存更新还是新增。</para>
		/// <para>2. 保存前校验供货商编码和名称不能为空。</para>
		/// <para>3. 按租户隔离校验现有供货商编码和名称。</para>
		/// <para>4. 更新前跳过当前 Id，避免把自己判定为重复数据。</para>
		/// <para>5. 占用校验通过后再执行新增或更新操作。</para>
		/// <para>6. 存在工作单元时沿用其事务执行。</para>
		/// </summary>
		/// <param name="input">供货商创建参数。</param>
		/// <returns>保存后的供货商 DTO。</returns>
		public SupplierDto SaveSupplier(CreateSupplierParam input)
		{
			var supplierDto = input.Supplier;
			if (supplierDto is null)
			{
				// A null Supplier payload is rejected before any database access, with a plain
				// Exception rather than ArgumentNullException.
				throw new Exception("无效的参数信息");
			}

			// IsNullOrWhiteSpace treats an all-space code as empty, so "   " is rejected here
			// rather than being stored.
			if (string.IsNullOrWhiteSpace(supplierDto.SupplierCode))
			{
				throw new Exception("供货商编码不能为空");
			}

			if (string.IsNullOrWhiteSpace(supplierDto.SupplierName))
			{
				throw new Exception("供货商名称不能为空");
			}

			// Mapster maps the DTO onto a new entity, and its Id comes from the DTO. That Id alone
			// decides below whether the call updates or inserts.
			var supplierEntity = supplierDto.Adapt<SupplierEntity>();
			// The existence test runs inside the tenant filter that UseTenant applies. An Id that
			// is not visible under this tenant therefore takes the insert path.
			if (Orm.Select<SupplierEntity>().UseTenant(input).Where(x => x.Id == supplierEntity.Id).Any())
			{
				// The current row is excluded, so re-saving supplier A with its own code passes.
				// If supplier B already holds that code, the save throws before anything is
				// written.
				if (Orm.Select<SupplierEntity>().UseTenant(input).Where(x => x.Id != supplierEntity.Id && x.SupplierCode == supplierEntity.SupplierCode).Any())
				{
					throw new Exception("供货商编码:" + supplierEntity.SupplierCode + " 已经被占用，请更换编码后重新尝试！");
				}

				// The name uniqueness check follows the same rule: a clash only counts when it is
				// with a different row in the tenant.
				if (Orm.Select<SupplierEntity>().UseTenant(input).Where(x => x.Id != supplierEntity.Id && x.SupplierName == supplierEntity.SupplierName).Any())
				{
					throw new Exception("供货商名称:" + supplierEntity.SupplierName + " 已经存在！");
				}

				// SetSource writes the mapped entity back, matched by its primary key. Columns
				// left empty in the DTO are written as they came from the mapping.
				Orm.Update<SupplierEntity>()
					.SetSource(supplierEntity)
					.WithTransaction(ActiveTransaction)
					.ExecuteAffrows();
			}
			else
			{
				// On insert no Id exclusion is needed, so any existing row in the tenant with the
				// same code blocks the new supplier.
				if (Orm.Select<SupplierEntity>().UseTenant(input).Where(x => x.SupplierCode == supplierEntity.SupplierCode).Any())
				{
					throw new Exception("供货商编码:" + supplierEntity.SupplierCode + " 已经被占用，请更换编码后重新尝试！");
				}

				if (Orm.Select<SupplierEntity>().UseTenant(input).Where(x => x.SupplierName == supplierEntity.SupplierName).Any())
				{
					throw new Exception("供货商名称:" + supplierEntity.SupplierName + " 已经存在！");
				}

				// The insert runs only after both uniqueness checks pass, so a duplicate never
				// reaches the database through this path.
				Orm.Insert(supplierEntity)
					.WithTransaction(ActiveTransaction)
					.ExecuteAffrows();
			}

			
			// The caller receives the same DTO instance it passed in. The row is not read back
			// after saving.
			return supplierDto;
		}

		/// <summary>
		/// 更新外部平台同步返回的供货商 EntId / RefEntId 及企业资料。
		/// <para>1. 按供货商 Id 更新本地同步标识。</para>
		/// <para>2. RefEntId 为当前外部供货商主键，EntId 为企业内供货商主键。</para>
		/// <para>3. 仅更新传入的字段，避免覆盖本地已维护的供货商资料。</para>
		/// <para>4. 供货商模块内 DAL 统一负责 DB 操作。</para>
		/// </summary>
		/// <param name="input">供货商 EntId / RefEntId 更新参数。</param>
		/// <returns>更新后的供货商 DTO。</returns>
		public SupplierDto UpdateSupplierRefEntId(UpdateSupplierEntIdParam input)
		{
			if (input is null)
			{
				throw new Exception("无效的参数信息");
			}

			// The Id is compared as text further down, so it must be non-blank and match the
			// textual form of the stored Guid.
			if (string.IsNullOrWhiteSpace(input.Id))
			{
				throw new Exception("无效的参数信息");
			}

			// At least one field must be supplied. EntId and RefEntId count only when non-blank,
			// while the other fields count as soon as they are non-null. An empty SupplierName
			// therefore passes this check and is written as an empty string.
			if (string.IsNullOrWhiteSpace(input.RefEntId)
				&& string.IsNullOrWhiteSpace(input.EntId)
				&& input.SupplierName is null
				&& input.CompanyName is null
				&& input.CompanyNameSimple is null
				&& input.CocialCreditCode is null
				&& input.CompanyRegisterAddress is null
				&& input.CompanyRegisterAddressProvince is null
				&& input.CompanyRegisterAddressCity is null
				&& input.CompanyRegisterAddressArea is null
				&& input.CompanyRegisterAddressAreaCode is null
				&& input.SupplierType is null)
			{
				throw new Exception("无效的参数信息");
			}

			// Each SetIf adds its column only when its condition holds, so the UPDATE touches just
			// the supplied fields. A blank EntId leaves the stored EntId unchanged rather than
			// clearing it.
			Orm.Update<SupplierEntity>()
				.UseTenant(input)
				.SetIf(!string.IsNullOrWhiteSpace(input.EntId), it => it.EntId, input.EntId)
				.SetIf(!string.IsNullOrWhiteSpace(input.RefEntId), it => it.RefEntId, input.RefEntId)
				.SetIf(input.SupplierName is not null, it => it.SupplierName, input.SupplierName)
				.SetIf(input.CompanyName is not null, it => it.CompanyName, input.CompanyName)
				.SetIf(input.CompanyNameSimple is not null, it => it.CompanyNameSimple, input.CompanyNameSimple)
				.SetIf(input.CocialCreditCode is not null, it => it.CocialCreditCode, input.CocialCreditCode)
				.SetIf(input.CompanyRegisterAddress is not null, it => it.CompanyRegisterAddress, input.CompanyRegisterAddress)
				.SetIf(input.CompanyRegisterAddressProvince is not null, it => it.CompanyRegisterAddressProvince, input.CompanyRegisterAddressProvince)
				.SetIf(input.CompanyRegisterAddressCity is not null, it => it.CompanyRegisterAddressCity, input.CompanyRegisterAddressCity)
				.SetIf(input.CompanyRegisterAddressArea is not null, it => it.CompanyRegisterAddressArea, input.CompanyRegisterAddressArea)
				.SetIf(input.CompanyRegisterAddressAreaCode is not null, it => it.CompanyRegisterAddressAreaCode, input.CompanyRegisterAddressAreaCode)
				.SetIf(input.SupplierType is not null, it => it.SupplierType, input.SupplierType)
				.Where(it => it.Id.ToString() == input.Id)
				.WithTransaction(ActiveTransaction)
				.ExecuteAffrows();

			// The row is re-read under the same tenant filter, so columns this call did not set
			// come back with their stored values.
			return Orm.Select<SupplierEntity>()
				.UseTenant(input)
				.Where(it => it.Id.ToString() == input.Id)
				.ToOne<SupplierDto>();
		}

		#endregion

		#region [ 供应商审批方法（1. 供应商初拟申请 ）]

		/// <summary>
		/// 审批通过供应商。
		/// <para>1. 将IsFirstApv设置为true（初拟申请通过）。</para>
		/// <para>2. 将状态设置为Verifyok（审批通过）。</para>
		/// <para>3. 新增或更新审核意见字段（业务部、质量部、经理部）及审核时间。</para>
		/// <para>4. 所有操作在同一个Where条件下完成，确保数据一致性。</para>
		/// </summary>
		/// <param name="id">供应商唯一标识。</param>
		/// <param name="businessView">业务部审核意见。</param>
		/// <param name="isBusinessAuditSuccess">业务部审核是否通过。</param>
		/// <param name="qualityView">质量部审核意见。</param>
		/// <param name="isQualityAuditSuccess">质量部审核是否通过。</param>
		/// <param name="managerView">经理部审核意见。</param>
		/// <param name="isManagerAuditSuccess">经理部审核是否通过。</param>
		/// <returns>受影响的行数。</returns>
		public int ApproveSupplier(Guid id, string businessView, bool isBusinessAuditSuccess, string qualityView, bool isQualityAuditSuccess, string managerView, bool isManagerAuditSuccess)
		{
			// Approval sets IsFirstApv to true, which is what places the row under "approved" in
			// GetFirstApprovalList. The row is matched by Id alone, and each DateTime.Now call
			// reads the local clock separately.
			return Orm.Update<SupplierEntity>()
				.Set(x => x.IsFirstApv, true)
				.Set(x => x.DataStatus, SupplierStatus.Verifyok)
				.Set(x => x.BusinessView, businessView)
				.Set(x => x.IsBusinessAuditSuccess, isBusinessAuditSuccess)
				.Set(x => x.BusinessReportDate, DateTime.Now)
				.Set(x => x.QualityView, qualityView)
				.Set(x => x.IsQualityAuditSuccess, isQualityAuditSuccess)
				.Set(x => x.QualityAuditDate, DateTime.Now)
				.Set(x => x.ManagerView, managerView)
				.Set(x => x.IsManagerAuditSuccess, isManagerAuditSuccess)
				.Set(x => x.ManagerDate, DateTime.Now)
				.Where(x => x.Id == id)
				.WithTransaction(ActiveTransaction)
				.ExecuteAffrows();
		}

		/// <summary>
		/// 审批驳回供应商。
		/// <para>1. 将IsFirstApv设置为false（初拟申请未通过）。</para>
		/// <para>2. 将状态设置为Verifyfail（审批失败）。</para>
		/// <para>3. 新增或更新审核意见字段（业务部、质量部、经理部）。</para>
		/// <para>4. 所有操作在同一个Where条件下完成，确保数据一致性。</para>
		/// </summary>
		/// <param name="id">供应商唯一标识。</param>
		/// <param name="businessView">业务部审核意见。</param>
		/// <param name="isBusinessAuditSuccess">业务部审核是否通过。</param>
		/// <param name="qualityView">质量部审核意见。</param>
		/// <param name="isQualityAuditSuccess">质量部审核是否通过。</param>
		/// <param name="managerView">经理部审核意见。</param>
		/// <param name="isManagerAuditSuccess">经理部审核是否通过。</param>
		/// <returns>受影响的行数。</returns>
		public int RejectSupplier(Guid id, string businessView, bool isBusinessAuditSuccess, string qualityView, bool isQualityAuditSuccess, string managerView, bool isManagerAuditSuccess)
		{
			// Rejection writes the views and flags but leaves all three review dates untouched.
			// Dates from an earlier approval stay in place. IsFirstApv false together with a
			// status other than Apply puts the row under "rejected" in GetFirstApprovalList.
			return Orm.Update<SupplierEntity>()
				.Set(x => x.IsFirstApv, false)
				.Set(x => x.DataStatus, SupplierStatus.Verifyfail)
				.Set(x => x.BusinessView, businessView)
				.Set(x => x.IsBusinessAuditSuccess, isBusinessAuditSuccess)
				.Set(x => x.QualityView, qualityView)
				.Set(x => x.IsQualityAuditSuccess, isQualityAuditSuccess)
				.Set(x => x.ManagerView, managerView)
				.Set(x => x.IsManagerAuditSuccess, isManagerAuditSuccess)
				.Where(x => x.Id == id)
				.WithTransaction(ActiveTransaction)
				.ExecuteAffrows();
		}

		/// <summary>
		/// 保存审批意见而不更改审批状态。
		/// </summary>
		/// <param name="id">供应商唯一标识。</param>
		/// <param name="businessView">业务部审核意见。</param>
		/// <param name="isBusinessAuditSuccess">业务部审核是否通过。</param>
		/// <param name="qualityView">质量部审核意见。</param>
		/// <param name="isQualityAuditSuccess">质量部审核是否通过。</param>
		/// <param name="managerView">经理部审核意见。</param>
		/// <param name="isManagerAuditSuccess">经理部审核是否通过。</param>
		/// <returns>受影响的行数。</returns>
		public int SaveSupplierApprovalViews(Guid id, string businessView, bool isBusinessAuditSuccess,
			string qualityView, bool isQualityAuditSuccess, string managerView, bool isManagerAuditSuccess)
		{
			// Only the views and success flags change. IsFirstApv and DataStatus keep their
			// values, so the row stays in the same GetFirstApprovalList bucket.
			return Orm.Update<SupplierEntity>()
				.Set(x => x.BusinessView, businessView)
				.Set(x => x.IsBusinessAuditSuccess, isBusinessAuditSuccess)
				.Set(x => x.QualityView, qualityView)
				.Set(x => x.IsQualityAuditSuccess, isQualityAuditSuccess)
				.Set(x => x.ManagerView, managerView)
				.Set(x => x.IsManagerAuditSuccess, isManagerAuditSuccess)
				.Where(x => x.Id == id)
				.WithTransaction(ActiveTransaction)
				.ExecuteAffrows();
		}

        /// <summary>
        /// 逻辑删除供货商。
        /// <para>1. 通过主键 ID 更新 IsDeleted 为 true。</para>
        /// <para>2. 不执行物理删除，保留索引单/供应记录中的供应商名关联。</para>
        /// <para>3. 供货商模块内 DAL 统一负责 DB 操作。</para>
        /// </summary>
        /// <param name="id">目标供货商 ID。</param>
        /// <returns>受影响的行数。</returns>
        public int SoftDeleteSupplier(Guid id)
        {
            // The row is kept and only flagged. GetFirstApprovalList hides it by testing IsDeleted
            // == false, while GetEnterprisesForTrace has no such test.
            return Orm.Update<SupplierEntity>()
                .Set(x => x.IsDeleted, true)
                .Where(x => x.Id == id)
                .WithTransaction(ActiveTransaction)
                .ExecuteAffrows();
        }

		#endregion


		#region [供应商查询]

		/// <summary>
		/// 分页查询供货商列表。
		/// <para>1. 按供货商编码升序排序。</para>
		/// <para>2. 当供货商 ID 有值时先拼接精确 ID 条件。</para>
		/// <para>3. 当关键词有值时拼接供货商名称、联系人、联系电话和对账编码模糊条件。</para>
		/// <para>4. 使用统一分页扩展写入总数并返回供货商列表。</para>
		/// </summary>
		/// <param name="input">供货商查询参数。</param>
		/// <returns>供货商分页列表数据。</returns>
		public PageList<SupplierDto> GetSupplierList(GetSupplierParam input)
		{
			// UsePage writes the total into count through its out parameter. That value is then
			// copied into TotalCount.
			long count = 0;
			var baseSQL = Orm.Select<SupplierEntity>().UseTenant(input);

			// The supplier Id is matched by its text form, the same way UpdateSupplierRefEntId
			// matches it.
			if (!string.IsNullOrWhiteSpace(input.SupplierId))
			{
				baseSQL = baseSQL.Where(it => it.Id.ToString() == input.SupplierId);
			}

			if (!string.IsNullOrWhiteSpace(input.Keyword))
			{
				// The keyword is ORed across name, phone, contact and reconciliation code, so a
				// hit in any one column is enough.
				baseSQL = baseSQL.Where(it => it.SupplierName.Contains(input.Keyword)
				|| it.ContactPersonPhone.Contains(input.Keyword)
				|| it.ContactPerson.Contains(input.Keyword)
				|| it.SupplierDoCode.Contains(input.Keyword));
			}

			// IsSynced is a three-state filter. True keeps rows with a RefEntId, false keeps rows
			// without one, and null applies no sync filter.
			if (input.IsSynced == true)
			{
				baseSQL = baseSQL.Where(it => !string.IsNullOrWhiteSpace(it.RefEntId));
			}
			else if (input.IsSynced == false)
			{
				baseSQL = baseSQL.Where(it => string.IsNullOrWhiteSpace(it.RefEntId));
			}

			// Sorting is on the code string. Zero-padded codes of equal length, such as "000009"
			// before "000010", sort in numeric order. Unpadded ones would put "10" before "9".
			return new PageList<SupplierDto>(baseSQL
				.OrderBy(it => it.SupplierCode)
				.UsePage(input, out count).ToList<SupplierDto>(), input)
			{
				TotalCount = count
			};

		}
		
		/// <summary>
		/// 分页查询供货商列表（供外部模块调用，按供应商名查询）。
		/// <para>1. 不按供货商 ID 筛选，关键词按供货商名称精确匹配。</para>
		/// <para>2. 保留当前租户过滤并分页返回。</para>
		/// </summary>
		/// <param name="input">供货商查询参数。</param>
		/// <returns>供货商分页列表数据。</returns>
		public PageList<SupplierDto> GetSupplierListBySupplierName(GetSupplierParam input)
		{
			long count = 0;
			var baseSQL = Orm.Select<SupplierEntity>().UseTenant(input);

			if (!string.IsNullOrWhiteSpace(input.Keyword))
			{
				// The keyword must equal the supplier name exactly, and no ordering is applied, so
				// the order of rows in a page is left to the database.
				baseSQL = baseSQL.Where(it => it.SupplierName == input.Keyword);
			}

			return new PageList<SupplierDto>(baseSQL
				.UsePage(input, out count).ToList<SupplierDto>(), input)
			{
				TotalCount = count
			};

		}

		/// <summary>
		/// 企业搜索：按 EntId / RefEntId 查询当前租户下的供货商。
		/// <para>1. 不按供货商名模糊查询，仅匹配 EntId 或 RefEntId。</para>
		/// <para>2. 按当前租户做隔离，避免跨租户误匹配。</para>
		/// <para>3. 允许外部系统用 EntId / RefEntId 直接搜索供货商。</para>
		/// </summary>
		/// <param name="input">供货商查询参数。</param>
		/// <returns>供货商分页列表数据。</returns>
		public PageList<SupplierDto> GetSupplierListByEntId(GetSupplierParam input)
		{
			long count = 0;
			var baseSQL = Orm.Select<SupplierEntity>().UseTenant(input);

			if (!string.IsNullOrWhiteSpace(input.Keyword))
			{
				// One keyword is tested against both EntId and RefEntId. A blank keyword returns
				// every supplier in the tenant, paged.
				baseSQL = baseSQL.Where(it => it.EntId == input.Keyword || it.RefEntId == input.Keyword);
			}

			return new PageList<SupplierDto>(baseSQL
				.UsePage(input, out count).ToList<SupplierDto>(), input)
			{
				TotalCount = count
			};

		}

		/// <summary>
		/// 根据供应商 ID 查询单条供应商信息。
		/// <para>1. 根据输入的 GUID ID 进行精确查询。</para>
		/// <para>2. 返回唯一供应商实体信息。</para>
		/// </summary>
		/// <param name="id">供应商 GUID 主键。</param>
		/// <returns>匹配的供应商实体，未匹配返回 null。</returns>
		public SupplierEntity GetSupplierById(Guid id)
		{
			// The lookup is by Id with no tenant filter, and it returns null when no row matches.
			return Orm.Select<SupplierEntity>().Where(x => x.Id == id).First();
		}

		#endregion

		/// <summary>
		/// 创建供货商编码。
		/// <para>1. 取当前租户下数值最大的供货商编码并 +1。</para>
		/// <para>2. 按系统配置的编码长度左补零。</para>
		/// <para>3. 无法解析最大编码时，按供货商总数 +1 并补足 6 位。</para>
		/// </summary>
		/// <param name="input">供货商编码查询传参。</param>
		/// <returns>生成的供货商编码。</returns>
		public string CreateSupplierCode(CreateSupplierCodeParam input)
		{
			// Codes are parsed in memory and non-numeric codes are skipped. When the tenant has
			// no rows the maximum is 0, which gives the code 1; when no code is numeric the
			// fallback below is used.
			var supplierCodes = Orm.Select<SupplierEntity>()
				.UseTenant(input)
				.ToList(x => x.SupplierCode);
			// Only codes that parse as long are kept. For example, "000007", "A01" and "000012"
			// yield 7 and 12.
			var numericCodes = supplierCodes.Where(code => long.TryParse(code, out _)).Select(code => long.Parse(code)).ToList();
			// There are three outcomes. A tenant with no rows gives "0". Rows with no numeric code
			// give null, which forces the fallback. Otherwise the result is the largest number as
			// text, for example "12".
			var currentMaxCode = supplierCodes.Count == 0 ? "0" : numericCodes.Count == 0 ? null : numericCodes.Max().ToString();
			long currentCode = 0;
			if (long.TryParse(currentMaxCode, out currentCode))
			{
				// With a maximum of 12 and SupplierCodeLen 6, the code is "000013". PadLeft never
				// truncates, so a number longer than the setting is returned in full.
				return (currentCode + 1).ToString().PadLeft(_systemContext.Settings.SupplierCodeLen, '0');
			}
			else
			{
				// The fallback counts suppliers without the tenant filter and pads to a fixed 6
				// digits. For example, a count of 40 gives "000041". The code is only computed
				// here and nothing reserves it, so SaveSupplier's duplicate-code check is what
				// rejects a clash.
				currentCode = Orm.Select<SupplierEntity>().Count();
				return (currentCode + 1).ToString().PadLeft(6, '0');
			}
		}

		/// <summary>
		/// 根据供应商 ID 或关键词获取供货商主档。
		/// <para>1. 优先使用 SupplierId 精确查询。</para>
		/// <para>2. 支持按编码、名称、对账单编码、企业名称和联系人模糊匹配。</para>
		/// <para>3. 按当前租户隔离数据。</para>
		/// </summary>
		/// <param name="input">供货商账户查询参数。</param>
		/// <returns>供应商 DTO。</returns>
		public SupplierDto GetSupplierByKeyword(GetSupplierAccountParam input)
		{
			if (input is null)
			{
				throw new ArgumentNullException(nameof(input));
			}

			var baseSQL = Orm.Select<SupplierEntity>().UseTenant(input);

			// A SupplierId takes precedence. When it has a value, the keyword is ignored even if
			// one was also supplied.
			if (input.SupplierId.HasValue)
			{
				return baseSQL.Where(it => it.Id == input.SupplierId.Value).ToOne<SupplierDto>();
			}

			// With no Id and a blank keyword, null is returned. Both account methods below turn
			// that into an empty result.
			if (string.IsNullOrWhiteSpace(input.SupplierKeyword))
			{
				return null;
			}

			var keyword = input.SupplierKeyword.Trim();
			// The equality terms are also covered by the Contains terms. Exact matches are picked
			// out by the in-memory ranking below, not by this filter.
			baseSQL = baseSQL.Where(it => it.SupplierCode == keyword
				|| it.SupplierName == keyword
				|| it.SupplierDoCode == keyword
				|| it.CompanyName == keyword
				|| it.SupplierCode.Contains(keyword)
				|| it.SupplierName.Contains(keyword)
				|| it.SupplierDoCode.Contains(keyword)
				|| it.CompanyName.Contains(keyword)
				|| it.ContactPerson.Contains(keyword)
				|| it.ContactPersonPhone.Contains(keyword));

			// All matches are loaded, then ranked in this order: exact code, exact name, exact
			// reconciliation code, then code ascending. For example, the keyword "ACME" prefers
			// the supplier named "ACME" over "ACME Steel". Case is ignored in this ranking.
			return baseSQL.ToList<SupplierDto>()
				.OrderByDescending(it => string.Equals(it.SupplierCode, keyword, StringComparison.OrdinalIgnoreCase))
				.ThenByDescending(it => string.Equals(it.SupplierName, keyword, StringComparison.OrdinalIgnoreCase))
				.ThenByDescending(it => string.Equals(it.SupplierDoCode, keyword, StringComparison.OrdinalIgnoreCase))
				.ThenBy(it => it.SupplierCode)
				.FirstOrDefault();
		}

		/// <summary>
		/// 汇总某个供应商的往来账户信息。
		/// <para>1. 优先读取供应商账户汇总表。</para>
		/// <para>2. 若汇总表缺失则基于历史表动态汇总。</para>
		/// <para>3. 优先使用最新历史记录中的剩余欠款金额。</para>
		/// </summary>
		/// <param name="input">供货商账户查询参数。</param>
		/// <returns>单个供应商汇总结果。</returns>
		public SupplierAccountEntity GetSupplierAccountSummary(GetSupplierAccountParam input)
		{
			if (input is null)
			{
				throw new ArgumentNullException(nameof(input));
			}

			// The target supplier comes from GetSupplierByKeyword, so the same ID-first and
			// ranking rules decide which supplier is summarised.
			var supplier = GetSupplierByKeyword(input);
			if (supplier is null)
			{
				return null;
			}

			// A stored account row, when present, is returned in preference to anything computed
			// from history.
			var account = Orm.Select<SupplierAccountEntity>().UseTenant(input).Where(it => it.SupplierId == supplier.Id).ToOne();
			if (account is not null)
			{
				// Blank contact, code and name on the account are filled from the supplier master
				// on the returned object only; nothing is saved.
				account.ContactPerson = string.IsNullOrWhiteSpace(account.ContactPerson) ? supplier.ContactPerson : account.ContactPerson;
				account.SupplierCode = string.IsNullOrWhiteSpace(account.SupplierCode) ? supplier.SupplierCode : account.SupplierCode;
				account.SupplierName = string.IsNullOrWhiteSpace(account.SupplierName) ? supplier.SupplierName : account.SupplierName;
				return account;
			}

			// With no stored account, history rows are read newest first. The first element is
			// therefore the latest transaction.
			var histories = Orm.Select<SupplierAccountHistoryEntity>()
				.UseTenant(input)
				.Where(it => it.SupplierId == supplier.Id)
				.OrderByDescending(it => it.TransactionDate)
				.ToList();

			// The latest RemainingAmount is used when it exists. No history at all yields 0.
			var latestBalance = histories.FirstOrDefault()?.RemainingAmount ?? 0m;
			// Only positive Amounts count as payable. Payment rows written by RecordPayment carry
			// Amount 0, so they add nothing here.
			var totalPayable = histories.Where(it => it.Amount > 0).Sum(it => it.Amount);
			var paidAmount = histories.Sum(it => it.PaymentAmount);

			// A latest balance of 0 is treated as unknown, and the balance is computed instead.
			// For example, amounts of 500 and 300 with a 200 payment give 800 - 200 = 600.
			// LastPaymentDate is the newest row with a positive PaymentAmount.
			return new SupplierAccountEntity
			{
				SupplierId = supplier.Id,
				SupplierCode = supplier.SupplierCode,
				SupplierName = supplier.SupplierName,
				ContactPerson = supplier.ContactPerson,
				ContactPhone = supplier.ContactPersonPhone,
				TotalPayable = totalPayable,
				PaidAmount = paidAmount,
				RemainingPayable = latestBalance == 0 ? totalPayable - paidAmount : latestBalance,
				LastTransactionDate = histories.FirstOrDefault()?.TransactionDate,
				LastPaymentDate = histories
					.Where(it => it.PaymentAmount > 0)
					.OrderByDescending(it => it.TransactionDate)
					.Select(it => (DateTime?)it.TransactionDate)
					.FirstOrDefault()
			};
		}

		/// <summary>
		/// 查询某个供应商的往来历史明细。
		/// <para>1. 先通过供应商 ID 或关键词定位唯一供应商。</para>
		/// <para>2. 按交易日期倒序查询该供应商的历史记录。</para>
		/// <para>3. 支持开始时间和结束时间筛选并返回分页结果。</para>
		/// </summary>
		/// <param name="input">供货商账户查询参数。</param>
		/// <returns>供货商账户历史分页数据。</returns>
		public PageList<SupplierAccountHistoryEntity> GetSupplierAccountHistoryList(GetSupplierAccountParam input)
		{
			if (input is null)
			{
				throw new ArgumentNullException(nameof(input));
			}

			var supplier = GetSupplierByKeyword(input);
			if (supplier is null)
			{
				// An unresolved supplier yields an empty page. TotalCount is left at its default.
				return new PageList<SupplierAccountHistoryEntity>(new List<SupplierAccountHistoryEntity>(), input);
			}

			long count = 0;
			var query = Orm.Select<SupplierAccountHistoryEntity>()
				.UseTenant(input)
				.Where(it => it.SupplierId == supplier.Id);

			if (input.StartTime.HasValue)
			{
				// Both bounds are inclusive and compared exactly. An EndTime at midnight therefore
				// excludes later transactions on that day, unlike GetSupplierAccountList, which
				// extends its end date.
				query = query.Where(it => it.TransactionDate >= input.StartTime.Value);
			}

			if (input.EndTime.HasValue)
			{
				query = query.Where(it => it.TransactionDate <= input.EndTime.Value);
			}

			// Rows are ordered newest first before paging, so page 1 holds the most recent
			// transactions.
			return new PageList<SupplierAccountHistoryEntity>(query
				.OrderByDescending(it => it.TransactionDate)
				.UsePage(input, out count).ToList(), input)
			{
				TotalCount = count
			};
		}

		#region 供应商管理页查询

		/// <summary>
		/// 分页查询初次审核列表（供应商管理页）。
		/// <para>1. 按租户隔离，排除已逻辑删除的供应商。</para>
		/// <para>2. 支持按供应商名称模糊查询。</para>
		/// <para>3. 支持按审批状态筛选：已通过、审批中、未通过。</para>
		/// <para>4. 按创建时间倒序排序并分页。</para>
		/// </summary>
		/// <param name="tenantId">租户ID</param>
		/// <param name="supplierName">供应商名称关键词（可选）</param>
		/// <param name="approvalStatus">审批状态筛选：approved/pending/rejected（null 表示全部）</param>
		/// <param name="page">当前页码</param>
		/// <param name="pageSize">每页条数</param>
		/// <returns>分页结果与总条数</returns>
		public (List<SupplierEntity> List, long Total) GetFirstApprovalList(
			string tenantId,
			string supplierName,
			string approvalStatus,
			int page,
			int pageSize)
		{
			// The tenant is passed explicitly here instead of through UseTenant, and soft-deleted
			// suppliers are excluded.
			var baseSQL = Orm.Select<SupplierEntity>()
				.Where(x => x.TenantId == tenantId && x.IsDeleted == false);

			if (!string.IsNullOrWhiteSpace(supplierName))
			{
				baseSQL = baseSQL.Where(x => x.SupplierName.Contains(supplierName));
			}

			// Only the exact lowercase values "approved", "pending" and "rejected" filter
			// anything. Any other value, including null, lists every status.
			if (approvalStatus == "approved")
			{
				baseSQL = baseSQL.Where(x => x.IsFirstApv == true);
			}
			if (approvalStatus == "pending")
			{
				// Pending means not yet approved and still in Apply status. Rejected is every
				// other unapproved status, such as Verifyfail set by RejectSupplier.
				baseSQL = baseSQL.Where(x => x.IsFirstApv == false && x.DataStatus == SupplierStatus.Apply);
			}
			if (approvalStatus == "rejected")
			{
				baseSQL = baseSQL.Where(x => x.IsFirstApv == false && x.DataStatus != SupplierStatus.Apply);
			}

			baseSQL = baseSQL.OrderByDescending(x => x.CreationTime);

			// The count is taken before paging, so Total covers all matches, not just the current
			// page.
			var count = baseSQL.Count();
			var items = baseSQL.Page(page, pageSize).ToList();
			return (items, count);
		}

		/// <summary>
		/// 分页查询供应商账户（供应商管理页）。
		/// <para>1. 按租户隔离，按供应商名称或编码模糊查询。</para>
		/// <para>2. 支持最近交易日期范围筛选。</para>
		/// <para>3. 按最近交易日期倒序排序并分页。</para>
		/// </summary>
		/// <param name="tenantId">租户ID</param>
		/// <param name="supplierName">供应商名称或编码关键词（可选）</param>
		/// <param name="startDate">最近交易开始日期（可选）</param>
		/// <param name="endDate">最近交易结束日期（可选）</param>
		/// <param name="page">当前页码</param>
		/// <param name="pageSize">每页条数</param>
		/// <returns>分页结果与总条数</returns>
		public (List<SupplierAccountEntity> List, long Total) GetSupplierAccountList(
			string tenantId,
			string supplierName,
			DateTime? startDate,
			DateTime? endDate,
			int page,
			int pageSize)
		{
			// Rows come from the stored account table only. Suppliers whose summary exists only as
			// history, as computed in GetSupplierAccountSummary, do not appear.
			var baseSQL = Orm.Select<SupplierAccountEntity>()
				.Where(x => x.TenantId == tenantId);

			if (!string.IsNullOrWhiteSpace(supplierName))
			{
				baseSQL = baseSQL.Where(x => x.SupplierName.Contains(supplierName) || x.SupplierCode.Contains(supplierName));
			}

			if (startDate.HasValue)
			{
				baseSQL = baseSQL.Where(x => x.LastTransactionDate >= startDate.Value);
			}

			if (endDate.HasValue)
			{
				// The end date is moved to midnight of the following day, so an end of noon on day
				// D still includes the whole of day D. Midnight of D+1 itself also matches,
				// because the comparison uses <=.
				baseSQL = baseSQL.Where(x => x.LastTransactionDate <= endDate.Value.Date.AddDays(1));
			}

			baseSQL = baseSQL.OrderByDescending(x => x.LastTransactionDate);

			var count = baseSQL.Count();
			var items = baseSQL.Page(page, pageSize).ToList();
			return (items, count);
		}

		#endregion

		#region 企业库生命周期查询

		/// <summary>
		/// 分页查询企业库列表（按创建时间倒序）。
		/// <para>1. 按租户隔离，返回所有供应商记录。</para>
		/// <para>2. 支持按企业名称或编码模糊查询。</para>
		/// <para>3. 按 CreationTime 倒序排序。</para>
		/// </summary>
		/// <param name="tenantId">租户ID</param>
		/// <param name="keyword">关键词搜索（可选）</param>
		/// <param name="page">当前页码</param>
		/// <param name="pageSize">每页条数</param>
		/// <returns>分页结果与总条数</returns>
		public (List<SupplierEntity> List, long Total) GetEnterprisesForTrace(
			string tenantId,
			string keyword,
			int page,
			int pageSize)
		{
			// No IsDeleted filter is applied, so soft-deleted suppliers are listed too.
			var baseSQL = Orm.Select<SupplierEntity>()
				.Where(x => x.TenantId == tenantId);

			if (!string.IsNullOrWhiteSpace(keyword))
			{
				baseSQL = baseSQL.Where(x => x.SupplierName.Contains(keyword) || x.SupplierCode.Contains(keyword));
			}

			// Count(out count) records the total for the filtered query within the same chain,
			// before Page limits the rows.
			var count = 0L;
			var items = baseSQL
				.OrderByDescending(x => x.CreationTime)
				.Count(out count)
				.Page(page, pageSize)
				.ToList();

			return (items, count);
		}

		#endregion

		#region [供应商账户]
		/// <summary>
		/// 记录供应商付款历史明细。
		/// </summary>
		/// <param name="tenantId">租户ID</param>
		/// <param name="supplierId">供应商ID</param>
		/// <param name="supplierName">供应商名称</param>
		/// <param name="supplierCode">供应商编码</param>
		/// <param name="amount">付款金额</param>
		/// <param name="paymentMethod">付款方式枚举（byte）</param>
		/// <param name="paymentMethodName">付款方式名称</param>
		/// <param name="paymentAccount">付款账号</param>
		/// <param name="remark">备注</param>
		/// <param name="operatorName">操作人</param>
		public void RecordPayment(string tenantId, Guid supplierId, string supplierName,
			string supplierCode, decimal amount, byte paymentMethod,
			string paymentMethodName, string paymentAccount, string remark, string operatorName)
		{
			// A payment is stored as a history row with Amount 0 and the sum in PaymentAmount. It
			// adds to PaidAmount but never to TotalPayable in the computed summary. The OrderNo
			// has one-second resolution, so two payments in the same second share it. Only this
			// history row is written; the account summary table is not updated here.
			var history = new SupplierAccountHistoryEntity
			{
				Id = Guid.NewGuid(),
				TenantId = tenantId,
				SupplierId = supplierId,
				SupplierCode = supplierCode,
				SupplierName = supplierName,
				TransactionDate = DateTime.Now,
				TransactionType = 3,
				TransactionTypeName = "付款",
				OrderNo = "PAY-" + DateTime.Now.ToString("yyyyMMddHHmmss"),
				Amount = 0,
				PaymentAmount = amount,
				PaymentMethod = paymentMethod,
				PaymentMethodName = paymentMethodName,
				PaymentAccount = paymentAccount,
				Remark = remark,
				Operator = operatorName,
				SettlementStatus = 0
			};

			// This insert joins ActiveTransaction, so it runs inside any open unit of work.
			Orm.Insert(history).WithTransaction(ActiveTransaction).ExecuteAffrows();
		}
		#endregion
	}
}
