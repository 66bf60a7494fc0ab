/*
 * Reads and writes settlement log rows (YbBillLogEntity) and a pending-call table
 * (YbAcctMualidCallLogEntity) through the shared FreeSql instance at OrmDb.Instance.Fsql. Each
 * method runs its own query and keeps no state between calls. Callers pass and receive the
 * YbBillLog model, and MapToEntity and MapToDto convert it at the boundary, both taking TenantId
 * from the injected ICurrentUser. Rows are found by a business key (setl_id, mdtrt_id,
 * refd_setl_flag, sometimes psn_no or medfee_sumamt), by SaleNo plus SettlementNumber, or by a
 * Guid Id parsed from a string. Single-row updates report success as affected rows above zero,
 * while the batch update returns the raw count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreeSql;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;

namespace Jalvanor.Erp.Dals.Medical;

public class YbBillLogDal
{
    /// <summary>
    /// Supplies TenantId to rows written by MapToEntity and InsertAcctMualidCallLog and to models
    /// built by MapToDto; none of the Where clauses in this class use it.
    /// </summary>
    private readonly ICurrentUser CurrentUser;
    public YbBillLogDal(ICurrentUser currentUser)
    {
        // Rejecting null here means the later TenantId reads in the mappers and in
        // InsertAcctMualidCallLog never meet a null user.
        CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser)); ;
    }
    /// <summary>
    /// 是否存在重复记录（按业务键判断）
    /// </summary>
    public bool IsExists(string setlId, string mdtrtId, int refdSetlFlag)
    {
        // Null setlId or mdtrtId is replaced by an empty string before comparing, so a call with
        // null keys matches rows whose key columns hold that empty value; Count above zero means
        // at least one match.
        var count = OrmDb.Instance.Fsql.Select<YbBillLogEntity>()
            .Where(x => x.setl_id == (setlId ?? "") && x.mdtrt_id == (mdtrtId ?? "") && x.refd_setl_flag == refdSetlFlag)
            .Count();
        return count > 0;
    }

    public bool IsExists(string setlId, string mdtrtId, string medfeeSumamt, string psnNo)
    {
        // This overload compares the arguments exactly as given, with no null replacement, and
        // keys on medfee_sumamt and psn_no instead of refd_setl_flag.
        var exists = OrmDb.Instance.Fsql.Select<YbBillLogEntity>()
         .Where(x => x.setl_id == setlId && x.mdtrt_id == mdtrtId
         && x.medfee_sumamt == medfeeSumamt && x.psn_no == psnNo)
         .Count();
        return exists > 0;
    }

    /// <summary>
    /// 插入记录，若已存在则直接返回true（幂等）
    /// </summary>
    public bool Insert(YbBillLog model)
    {
        // A match on the three-part key counts as success, so a retried insert adds no second
        // copy; the existing row keeps its old values and the new model is discarded.
        if (IsExists(model.setl_id, model.mdtrt_id, model.refd_setl_flag))
        {
            return true;
        }

        // MapToEntity keeps model.ID when it parses to a non-empty Guid, otherwise it assigns a
        // fresh one.
        var entity = MapToEntity(model);
        var result = OrmDb.Instance.Fsql.Insert(entity).ExecuteAffrows();
        return result > 0;
    }

    /// <summary>
    /// 插入记录；共济账户记录不做重复判断
    /// </summary>
    public bool Insert(YbBillLog model, bool isAcctMualid)
    {
        // With the flag false this is exactly the idempotent Insert above. With it true the
        // duplicate check is skipped, so several rows can share one key, and the caller's model
        // object is itself changed to is_acct_mulaid = true before mapping.
        if (!isAcctMualid)
        {
            return Insert(model);
        }
        model.is_acct_mulaid = true;
        var entity = MapToEntity(model);
        var result = OrmDb.Instance.Fsql.Insert(entity).ExecuteAffrows();
        return result > 0;
    }

    public bool UpdateAcctMualidProofState(string saleNo, string settlementNumber, int ybProofState, bool isAcctMualid = true)
    {
        // The is_acct_mulaid condition means the default call only touches rows written by
        // Insert(model, true); passing false targets the other rows with the same SaleNo and
        // SettlementNumber.
        return OrmDb.Instance.Fsql.Update<YbBillLogEntity>()
              .Set(x => x.YbProofState, ybProofState)
              .Where(x => x.SaleNo == saleNo && x.SettlementNumber == settlementNumber && x.is_acct_mulaid == isAcctMualid)
              .ExecuteAffrows() > 0;
    }

    public bool InsertAcctMualidCallLog(string mdtrtId, string setlId, string setlTime)
    {
        // Every call writes a new row with a fresh Guid and state 0, which is what
        // ListAcctMualidCallLogPending selects; null arguments are stored as empty strings, and
        // there is no duplicate check.
        var entity = new YbAcctMualidCallLogEntity
        {
            Id = Guid.NewGuid().ToString(),
            mdtrtId = mdtrtId ?? "",
            setlId = setlId ?? "",
            setltime = setlTime ?? "",
            state = 0,
            TenantId = CurrentUser.TenantId
        };
        return OrmDb.Instance.Fsql.Insert(entity).ExecuteAffrows() > 0;
    }

    public bool MarkAcctMualidCallLogHandled(string setlId)
    {
        // A blank setlId returns false before any query runs.
        if (string.IsNullOrWhiteSpace(setlId)) return false;
        // Sets state 1 on every row with this setlId, so all copies created by repeated
        // InsertAcctMualidCallLog calls leave the pending list together; it also returns false
        // when no row matched.
        return OrmDb.Instance.Fsql.Update<YbAcctMualidCallLogEntity>()
            .Set(x => x.state, 1)
            .Where(x => x.setlId == setlId)
            .ExecuteAffrows() > 0;
    }

    public List<YbAcctMualidCallLogEntity> ListAcctMualidCallLogPending()
    {
        // setltime is a string, so the descending order is text order, which follows time order
        // only while the stored values share one fixed-width format.
        return OrmDb.Instance.Fsql.Select<YbAcctMualidCallLogEntity>()
            .Where(x => x.state == 0)
            .OrderByDescending(x => x.setltime)
            .ToList();
    }

    /// <summary>
    /// 根据销售单号和结算号更新撤销标志
    /// </summary>
    public bool UpdateRefdSetlFlag(string saleNo, string settlementNumber, int refdSetlFlag)
    {
        // Changes every row with this SaleNo and SettlementNumber pair, whatever their
        // is_acct_mulaid value or current flag.
        return OrmDb.Instance.Fsql.Update<YbBillLogEntity>()
              .Set(x => x.refd_setl_flag, refdSetlFlag)
              .Where(x => x.SaleNo == saleNo && x.SettlementNumber == settlementNumber)
              .ExecuteAffrows() > 0;
    }

    /// <summary>
    /// 按主键 Id 更新医保撤销标志
    /// </summary>
    public bool UpdateRefdSetlFlagById(string id, int refdSetlFlag)
    {
        // A non-Guid id returns false without touching the database.
        if (!Guid.TryParse(id, out var gid)) return false;
        return OrmDb.Instance.Fsql.Update<YbBillLogEntity>()
            .Set(x => x.refd_setl_flag, refdSetlFlag)
            .Where(x => x.Id == gid)
            .ExecuteAffrows() > 0;
    }

    public bool UpdateYbProofState(string medinsSetlId, int state)
    {
        // A blank medinsSetlId returns true with no query, unlike the Id-based updates, which
        // return false on bad input.
        if (string.IsNullOrWhiteSpace(medinsSetlId)) return true;
        return OrmDb.Instance.Fsql.Update<YbBillLogEntity>()
             .Set(x => x.YbProofState, state)
             .Where(x => x.medins_setl_id == medinsSetlId)
             .ExecuteAffrows() > 0;
    }

    /// <summary>
    /// 根据 yb_bill_log.Id 设置为已对账成功状态
    /// </summary>
    public bool UpdateYbProofStateById(string id)
    {
        if (!Guid.TryParse(id, out var gid)) return false;
        // Writes YbProofState 1 together with stmt_rslt "0", the same pair BatchMarkProofed passes
        // to BatchSetProofState.
        return OrmDb.Instance.Fsql.Update<YbBillLogEntity>()
            .Set(x => x.YbProofState, 1)
            .Set(x => x.stmt_rslt, "0")
            .Where(x => x.Id == gid)
            .ExecuteAffrows() > 0;
    }

    /// <summary>
    /// 批量将给定主键 Id 的账单状态设置为已对账成功（YbProofState=1）
    /// </summary>
    public int BatchMarkProofed(IEnumerable<string> ids)
    {
        return BatchSetProofState(ids, 1, "0");
    }

    /// <summary>
    /// 批量更新对账状态及结果码。
    /// </summary>
    public int BatchSetProofState(IEnumerable<string> ids, int state, string stmtRslt)
    {
        // Unparsable strings and Guid.Empty are dropped and duplicates collapse; for example ["x",
        // A, A, Guid.Empty] becomes the single id [A].
        var idList = (ids ?? Enumerable.Empty<string>())
            .Select(s => Guid.TryParse(s, out var g) ? (Guid?)g : null)
            .Where(g => g.HasValue && g.Value != Guid.Empty)
            .Select(g => g!.Value)
            .Distinct()
            .ToList();
        // An empty or null input returns 0 and never reaches the database.
        if (idList.Count == 0) return 0;

        // idList.Contains becomes an IN condition on Id; the result counts changed rows, so it can
        // be lower than idList.Count when some Ids have no row, and a null stmtRslt is stored as
        // an empty string.
        return OrmDb.Instance.Fsql.Update<YbBillLogEntity>()
            .Set(x => x.YbProofState, state)
            .Set(x => x.stmt_rslt, stmtRslt ?? string.Empty)
            .Where(x => idList.Contains(x.Id))
            .ExecuteAffrows();
    }

    /// <summary>
    /// 根据 Id 更新 setl_time
    /// </summary>
    public bool UpdateSetlTime(string id, string setlTime)
    {
        // Only setl_time is written; a non-Guid id returns false.
        if (!Guid.TryParse(id, out var gid)) return false;
        return OrmDb.Instance.Fsql.Update<YbBillLogEntity>()
            .Set(x => x.setl_time, setlTime)
            .Where(x => x.Id == gid)
            .ExecuteAffrows() > 0;
    }

    public bool UpdateSetlInfo(
        string id,
        string setlId,
        string mdtrtId,
        string psnNo,
        string medfeeSumamt,
        string fundPaySumamt,
        string acctPay,
        string medinsSetlId,
        string insutype,
        string clrType,
        string cashPayamt,
        string clrOptins)
    {
        // Overwrites the settlement fields of one row by Id and also resets refd_setl_flag to 0,
        // so the row becomes visible again to GetBySaleNo and GetByMedinsSetlId, which only return
        // flag 0.
        if (!Guid.TryParse(id, out var gid)) return false;

        return OrmDb.Instance.Fsql.Update<YbBillLogEntity>()
            .Set(x => x.setl_id, setlId)
            .Set(x => x.mdtrt_id, mdtrtId)
            .Set(x => x.psn_no, psnNo)
            .Set(x => x.medfee_sumamt, medfeeSumamt)
            .Set(x => x.fund_pay_sumamt, fundPaySumamt)
            .Set(x => x.acct_pay, acctPay)
            .Set(x => x.medins_setl_id, medinsSetlId)
            .Set(x => x.insutype, insutype)
            .Set(x => x.clr_type, clrType)
            .Set(x => x.cash_payamt, cashPayamt)
            .Set(x => x.refd_setl_flag, 0)
            .Set(x => x.clr_optins, clrOptins)
            .Where(x => x.Id == gid)
            .ExecuteAffrows() > 0;
    }

    /// <summary>
    /// 根据业务键删除记录
    /// </summary>
    public bool Delete(string setlId, string mdtrtId, int refdSetlFlag, string medfeeSumamt, string psnNo)
    {
        // All five key parts must match, so passing a refd_setl_flag value removes only the rows
        // carrying that flag and leaves the others sharing the same keys.
        return OrmDb.Instance.Fsql.Delete<YbBillLogEntity>()
            .Where(x => x.setl_id == setlId
                     && x.mdtrt_id == mdtrtId
                     && x.refd_setl_flag == refdSetlFlag
                     && x.medfee_sumamt == medfeeSumamt
                     && x.psn_no == psnNo)
            .ExecuteAffrows() > 0;
    }

    public string GetResponse(string saleNo, string settlNumber, int refdSetlFlag = 0)
    {
        // First(x => x.Response) selects only that column; with no match the null result is
        // returned as an empty string.
        return OrmDb.Instance.Fsql
            .Select<YbBillLogEntity>()
            .Where(x => x.SaleNo == saleNo && x.SettlementNumber == settlNumber && x.refd_setl_flag == refdSetlFlag)
            .First(x => x.Response) ?? "";
    }

    public YbBillLog? Get(string saleNo, string settlNumber, int refdSetlFlag = 0)
    {
        // When several rows match, First returns one of them without any ordering.
        var entity = OrmDb.Instance.Fsql
            .Select<YbBillLogEntity>()
            .Where(x => x.SaleNo == saleNo && x.SettlementNumber == settlNumber && x.refd_setl_flag == refdSetlFlag)
            .First();
        return entity != null ? MapToDto(entity) : null;
    }

    /// <summary>
    /// 根据销售单号获取记录（refd_setl_flag=0）
    /// </summary>
    public YbBillLog? GetBySaleNo(string saleNo)
    {
        // Only rows with refd_setl_flag 0 are considered, so rows whose flag was changed by
        // UpdateRefdSetlFlag are skipped.
        var entity = OrmDb.Instance.Fsql
            .Select<YbBillLogEntity>()
            .Where(x => x.SaleNo == saleNo && x.refd_setl_flag == 0)
            .First();
        return entity != null ? MapToDto(entity) : null;
    }

    /// <summary>
    /// 根据医药机构结算ID获取记录（refd_setl_flag=0）
    /// </summary>
    public YbBillLog? GetByMedinsSetlId(string medinsSetlId)
    {
        // Same flag-0 restriction as GetBySaleNo, keyed on medins_setl_id.
        var entity = OrmDb.Instance.Fsql
            .Select<YbBillLogEntity>()
            .Where(x => x.medins_setl_id == medinsSetlId && x.refd_setl_flag == 0)
            .First();
        return entity != null ? MapToDto(entity) : null;
    }

    /// <summary>
    /// 根据业务键获取记录
    /// </summary>
    public YbBillLog? Get(string setlId, string mdtrtId, int refdSetlFlag, string psnNo)
    {
        // Like GetBySetlid below, but psn_no must also match.
        var entity = OrmDb.Instance.Fsql
            .Select<YbBillLogEntity>()
            .Where(x => x.setl_id == setlId && x.mdtrt_id == mdtrtId && x.refd_setl_flag == refdSetlFlag && x.psn_no == psnNo)
            .First();
        return entity != null ? MapToDto(entity) : null;
    }

    public YbBillLog? GetBySetlid(string setlId, string mdtrtId, int refdSetlFlag)
    {
        var entity = OrmDb.Instance.Fsql
            .Select<YbBillLogEntity>()
            .Where(x => x.setl_id == setlId && x.mdtrt_id == mdtrtId && x.refd_setl_flag == refdSetlFlag)
            .First();
        return entity != null ? MapToDto(entity) : null;
    }

    public YbBillLog? Get(SiInterfaceParameter para)
    {
        // SettlementNumber is compared with setl_id, HospitalNumber with mdtrt_id and PersonalCode
        // with psn_no; there is no refd_setl_flag condition, so a row with any flag can be
        // returned.
        var entity = OrmDb.Instance.Fsql.Select<YbBillLogEntity>()
            .Where(x => x.SaleNo == para.SaleNo
                     && x.psn_no == para.PersonalCode
                     && x.setl_id == para.SettlementNumber
                     && x.mdtrt_id == para.HospitalNumber)
            .First();
        return entity != null ? MapToDto(entity) : null;
    }

    public List<YbBillLog> ListSetlTimeNull()
    {
        // Entities are loaded first and mapped in memory, so MapToDto's defaults for null columns
        // and the current TenantId apply to each row.
        return OrmDb.Instance.Fsql.Select<YbBillLogEntity>()
            .Where(x => string.IsNullOrEmpty(x.setl_time))
            .ToList()
            .Select(MapToDto).ToList();
    }

    public List<YbBillLog> ListSetlInfoNull()
    {
        // Same load-then-map path as ListSetlTimeNull, selecting rows with no setl_id.
        return OrmDb.Instance.Fsql.Select<YbBillLogEntity>()
            .Where(x => string.IsNullOrEmpty(x.setl_id))
            .ToList()
            .Select(MapToDto).ToList();
    }
    public List<YbBillLogEntity> ListBillDetail(DateTime fromTime, DateTime toTime, string? insutype = null, string? clrType = null)
    {
        // The lower bound keeps only the date while the upper keeps the time, and both are
        // compared with setl_time as text: any start time on day D becomes "D", which sorts before
        // every "D hh:mm:ss", so the whole of day D is included.
        var fromStr = fromTime.ToString("yyyy-MM-dd");
        var toStr = toTime.ToString("yyyy-MM-dd HH:mm:ss");
        //  proof_status = 0:未对账，1:已对账成功，2:已对账失败
        var query = OrmDb.Instance.Fsql.Select<YbBillLogEntity>()
            .Where("setl_time >= ?fromStr AND setl_time < ?toStr", new { fromStr, toStr })
            .Where(x => x.YbProofState == 0 || x.YbProofState == 1 || x.YbProofState == 2);
        // Blank clrType or insutype adds no condition.
        if (!string.IsNullOrWhiteSpace(clrType))
        {
            query = query.Where(x => x.clr_type == clrType);
        }
        if (!string.IsNullOrWhiteSpace(insutype))
        {
            query = query.Where(x => x.insutype == insutype);
        }
        return query
            .OrderByDescending(x => x.setl_time)
            .ToList();
    }

    /// <summary>
    /// 医保账单：按结算时间（setl_time）筛选；结算标识 insutype、人员编号模糊匹配；分页。
    /// </summary>
    public (List<YbBillLogEntity> Items, long Total) ListSettlementBill(
        DateTime fromTime,
        DateTime toTime,
        string insutype,
        string psnNoKeyword,
        int pageIndex,
        int pageSize)
    {
        // Both bounds carry a time and both comparisons are strict, so a row whose setl_time
        // equals fromStr is excluded, unlike the inclusive lower bound in ListBillDetail and
        // ListByPsnNo.
        var fromStr = fromTime.ToString("yyyy-MM-dd HH:mm:ss");
        var toStr = toTime.ToString("yyyy-MM-dd HH:mm:ss");
        var query = OrmDb.Instance.Fsql.Select<YbBillLogEntity>()
            .Where("setl_time > ?fromStr AND setl_time < ?toStr", new { fromStr, toStr })
            .Where(x => x.YbProofState == 0 || x.YbProofState == 1 || x.YbProofState == 2);
        // The literal "全部类型" works like a blank value and adds no insutype condition.
        if (!string.IsNullOrWhiteSpace(insutype) && insutype != "全部类型")
        {
            query = query.Where(x => x.insutype == insutype);
        }
        if (!string.IsNullOrWhiteSpace(psnNoKeyword))
        {
            var kw = psnNoKeyword.Trim();
            // The trimmed keyword is matched anywhere inside psn_no, not only as a prefix.
            query = query.Where(x => x.psn_no.Contains(kw));
        }

        // Count runs on the filtered query before ordering and paging, so Total is the full number
        // of matches and Items holds only the requested page.
        var total = query.Count();
        var items = query
            .OrderByDescending(x => x.setl_time)
            .Page(pageIndex, pageSize)
            .ToList();
        return (items, total);
    }

    /// <summary>
    /// 按人员编号查询账单（可选结算时间范围）。
    /// </summary>
    public List<YbBillLogEntity> ListByPsnNo(string psnNo, DateTime? from, DateTime? to)
    {
        // A blank psnNo returns an empty list without a query; otherwise the value is trimmed and
        // matched exactly.
        if (string.IsNullOrWhiteSpace(psnNo)) return new List<YbBillLogEntity>();
        var query = OrmDb.Instance.Fsql.Select<YbBillLogEntity>()
            .Where(x => x.psn_no == psnNo.Trim());
        if (from.HasValue)
        {
            var fromStr = from.Value.ToString("yyyy-MM-dd HH:mm:ss");
            // Each bound is optional and inclusive, compared with setl_time as text in the same
            // format.
            query = query.Where("setl_time >= ?fromStr", new { fromStr });
        }
        if (to.HasValue)
        {
            var toStr = to.Value.ToString("yyyy-MM-dd HH:mm:ss");
            query = query.Where("setl_time <= ?toStr", new { toStr });
        }
        return query.OrderByDescending(x => x.setl_time).ToList();
    }

    #region Entity <-> Dto 映射

    /// <summary>
    /// The nullable columns refd_setl_flag, is_acct_mulaid and YbProofState become 0, false and 0
    /// when null; TenantId comes from the current user, not from the row.
    /// </summary>
    private YbBillLog MapToDto(YbBillLogEntity e) => new YbBillLog
    {
        ID = e.Id.ToString(),
        SaleNo = e.SaleNo,
        SettlementNumber = e.SettlementNumber,
        Response = e.Response,
        PsnInfo_Response = e.PsnInfo_Response,
        setl_time = e.setl_time,
        setl_id = e.setl_id,
        mdtrt_id = e.mdtrt_id,
        psn_no = e.psn_no,
        medfee_sumamt = e.medfee_sumamt,
        fund_pay_sumamt = e.fund_pay_sumamt,
        acct_pay = e.acct_pay,
        medins_setl_id = e.medins_setl_id,
        refd_setl_flag = e.refd_setl_flag ?? 0,
        is_acct_mulaid = e.is_acct_mulaid ?? false,
        YbProofState = e.YbProofState ?? 0,
        insutype = e.insutype,
        clr_type = e.clr_type,
        stmt_rslt = e.stmt_rslt,
        remark = e.remark,
        memo = e.memo,
        clr_optins = e.clr_optins,
        insuplc_admdvs = e.insuplc_admdvs,
        dise_codg = e.dise_codg,
        dise_name = e.dise_name,
        med_type = e.med_type,
        psn_type = e.psn_type,
        psn_name = e.psn_name,
        cert_no = e.cert_no,
        pool_prop_selfpay = e.pool_prop_selfpay,
        cvlserv_pay = e.cvlserv_pay,
        hifes_pay = e.hifes_pay,
        hifmi_pay = e.hifmi_pay,
        hifob_pay = e.hifob_pay,
        maf_pay = e.maf_pay,
        oth_pay = e.oth_pay,
        psn_part_amt = e.psn_part_amt,
        psn_cash_pay = e.psn_cash_pay,
        balc = e.balc,
        acct_mulaid_pay = e.acct_mulaid_pay,
        hifdm_pay = e.hifdm_pay,
        clr_way = e.clr_way,
        prebalc = e.prebalc,
        mdtrt_cert_type = e.mdtrt_cert_type,
        SecreKey = e.secrekey,
        hifp_pay = e.hifp_pay,
        cash_payamt = e.cash_payamt,
        TenantId = CurrentUser.TenantId
    };

    /// <summary>
    /// Id is kept only when model.ID is a non-empty Guid; SecreKey maps to secrekey, and TenantId
    /// is always taken from the current user, replacing whatever the model carried.
    /// </summary>
    private YbBillLogEntity MapToEntity(YbBillLog m) => new YbBillLogEntity
    {
        Id = Guid.TryParse(m.ID, out var gid) && gid != Guid.Empty ? gid : Guid.NewGuid(),
        SaleNo = m.SaleNo,
        SettlementNumber = m.SettlementNumber,
        Response = m.Response,
        PsnInfo_Response = m.PsnInfo_Response,
        setl_time = m.setl_time,
        setl_id = m.setl_id,
        mdtrt_id = m.mdtrt_id,
        psn_no = m.psn_no,
        medfee_sumamt = m.medfee_sumamt,
        fund_pay_sumamt = m.fund_pay_sumamt,
        acct_pay = m.acct_pay,
        medins_setl_id = m.medins_setl_id,
        YbProofState = m.YbProofState,
        is_acct_mulaid = m.is_acct_mulaid,
        stmt_rslt = m.stmt_rslt,
        remark = m.remark,
        memo = m.memo,
        insutype = m.insutype,
        clr_type = m.clr_type,
        clr_optins = m.clr_optins,
        cash_payamt = m.cash_payamt,
        insuplc_admdvs = m.insuplc_admdvs,
        dise_codg = m.dise_codg,
        dise_name = m.dise_name,
        med_type = m.med_type,
        psn_type = m.psn_type,
        psn_name = m.psn_name,
        cert_no = m.cert_no,
        refd_setl_flag = m.refd_setl_flag,
        pool_prop_selfpay = m.pool_prop_selfpay,
        hifp_pay = m.hifp_pay,
        cvlserv_pay = m.cvlserv_pay,
        hifes_pay = m.hifes_pay,
        hifmi_pay = m.hifmi_pay,
        hifob_pay = m.hifob_pay,
        maf_pay = m.maf_pay,
        oth_pay = m.oth_pay,
        psn_part_amt = m.psn_part_amt,
        psn_cash_pay = m.psn_cash_pay,
        balc = m.balc,
        acct_mulaid_pay = m.acct_mulaid_pay,
        hifdm_pay = m.hifdm_pay,
        clr_way = m.clr_way,
        prebalc = m.prebalc,
        mdtrt_cert_type = m.mdtrt_cert_type,
        secrekey = m.SecreKey,
        TenantId = CurrentUser.TenantId
    };

    #endregion
}
