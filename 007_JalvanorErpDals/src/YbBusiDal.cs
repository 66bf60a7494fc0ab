/*
 * Writes a user account's SignNo and SignNoUsefulTime after checking that the id parses as a GUID.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;

namespace Jalvanor.Erp.Dals;

/// <summary>
/// 业务数据访问层
/// </summary>
public class YbBusiDal : BaseDal
{
    /// <summary>
    /// 更新用户签名信息
    /// </summary>
    public bool UpdateUserSignInfo(string id, string signno, string signtime)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return false;
        }
        
        Guid uid = Guid.Empty;
        // Blank or non-GUID ids return false before any database call.
        if (!Guid.TryParse(id, out uid))
        {
            return false;
        }
        
        Orm.Update<UserAccountEntity>()
            .Set(it => it.SignNo, signno)
            .Set(it => it.SignNoUsefulTime, signtime)
            .Where(it => it.Id == uid)
            .ExecuteAffrows();
        
        // True means the update ran, not that a row changed. An unknown id still returns true
        // because the affected-row count is discarded.
        return true;
    }
}
