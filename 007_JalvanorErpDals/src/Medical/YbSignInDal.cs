using System.Linq;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.Medical;

/// <summary>
/// 医保签到数据表dal
/// </summary>
public class YbSignInDal
{
    /// <summary>
    /// 根据用户编码查询用户信息
    /// </summary>
    /// <param name="userCode"></param>
    /// <returns></returns>
    public UserAccountEntity GetUserByCode(string userCode)
    {
        // Takes the first match for the user code; a null result means no such user.
        return OrmDb.Instance.Fsql.Select<UserAccountEntity>().Where(it => it.UserCode == userCode).ToOne();
    }

    /// <summary>
    /// 更新指定用户的签到信息
    /// </summary>
    /// <param name="userCode">用户编码</param>
    /// <param name="signNo">签到抬头信息</param>
    /// <param name="signUsefulTime">签到过期时间</param>
    /// <returns></returns>
    public bool UpdateSignInfo(string userCode, string signNo, string signUsefulTime)
    {
        // No check on userCode; false means no row matched. The expiry is stored as the string
        // given, with no parsing.
        return OrmDb.Instance.Fsql.Update<UserAccountEntity>()
            .Set(it => it.SignNo, signNo)
            .Set(it => it.SignNoUsefulTime, signUsefulTime)
            .Where(it => it.UserCode == userCode)
            .ExecuteAffrows() > 0;
    }

}
