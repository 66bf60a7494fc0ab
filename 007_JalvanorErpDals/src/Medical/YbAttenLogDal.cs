/*
 * Writes medical-insurance attendance log records and reads pharmacist data from user accounts,
 * all through the shared OrmDb.Instance.Fsql instance. Insert copies the incoming log model field
 * by field into a YbAttenLogEntity before saving it. The two pharmacist queries project accounts
 * into PharmacistRow objects, replacing null columns with empty strings, so callers always receive
 * non-null text.
 */
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals.Medical
{
    /// <summary>
    /// 医保考勤日志
    /// </summary>
    public class YbAttenLogDal
    {
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool Insert(YbAttenlog model)
        {
            // A null model is rejected up front so no empty entity is built and saved.
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            YbAttenLogEntity model2 = new YbAttenLogEntity()
            {
                Id = model.Id,
                cert_no = model.cert_no,
                name = model.name,
                code = model.code,
                msg = model.msg,
                operId = model.operId,
                operName = model.operName,
                operTime = model.operTime
            };

            // Reports success only when the insert affects at least one row.
            return OrmDb.Instance.Fsql.Insert<YbAttenLogEntity>(model2).ExecuteAffrows() > 0;
        }

        /// <summary>
        /// 获取药师列表（账户系统）
        /// 支持按姓名（昵称）模糊查询，不传则返回全量
        /// </summary>
        /// <param name="nameKeyword">姓名（昵称）关键字，可为空</param>
        public List<PharmacistRow> ListPharmacists(string nameKeyword)
        {
            // Only active accounts with a pharmacist code count; both "" and null are excluded, so
            // accounts whose code was never set are left out.
            var select = OrmDb.Instance.Fsql.Select<UserAccountEntity>()
                .Where(u => u.State == true
                            && u.YBPharmacistCode != ""
                            && u.YBPharmacistCode != null);
            // A null, empty or whitespace-only keyword applies no name filter, so every active
            // pharmacist is returned.
            if (!string.IsNullOrWhiteSpace(nameKeyword))
            {
                // Trimming lets a keyword such as " Li " match any name that contains "Li".
                var kw = nameKeyword.Trim();
                select = select.Where(u => u.UserName.Contains(kw));
            }
            var rows = select.ToList(u => new PharmacistRow
            {
                LoginName = u.LoginName ?? "",
                UserName = u.UserName ?? "",
                Phone = u.Phone ?? "",
                IDCardNo = u.IDCardNo ?? "",
                YBPharmacistCode = u.YBPharmacistCode ?? "",
                PharmacistRegistNo = u.PharmacistRegistNo ?? "",
                Post = ""
            });
            return rows;
        }

        /// <summary>
        /// 药师信息（来自账户系统）
        /// 按账户系统 UserId 查询
        /// </summary>
        public PharmacistRow GetPharmacistInfoByUserId(string userId)
        {
            // An id that is not a GUID, such as "abc", returns null instead of throwing. Unlike
            // ListPharmacists, no State or pharmacist-code filter applies, so any account with
            // this id is returned.
            if (string.IsNullOrWhiteSpace(userId) || !Guid.TryParse(userId, out var uid))
            {
                return null;
            }
            // FirstOrDefault yields null when no account has the id.
            return OrmDb.Instance.Fsql.Select<UserAccountEntity>()
                .Where(u => u.Id == uid)
                .ToList(u => new PharmacistRow
                {
                    LoginName = u.LoginName ?? "",
                    UserName = u.UserName ?? "",
                    Phone = u.Phone ?? "",
                    IDCardNo = u.IDCardNo ?? "",
                    YBPharmacistCode = u.YBPharmacistCode ?? "",
                    PharmacistRegistNo = u.PharmacistRegistNo ?? "",
                    Post = ""
                })
                .FirstOrDefault();
        }

        /// <summary>
        /// 药师信息映射对象，属性均为字符串
        /// </summary>
        public class PharmacistRow
        {
            /// <summary>
            /// Empty-string defaults keep the properties of a new instance non-null, matching the
            /// projections above.
            /// </summary>
            public string LoginName { get; set; } = "";
            public string UserName { get; set; } = "";
            public string Phone { get; set; } = "";
            public string IDCardNo { get; set; } = "";
            public string YBPharmacistCode { get; set; } = "";
            public string PharmacistRegistNo { get; set; } = "";
            public string Post { get; set; } = "";
        }
    }
}
