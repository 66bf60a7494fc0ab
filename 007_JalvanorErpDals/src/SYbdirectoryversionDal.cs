/*
 * Keeps one version row per directory type in qwx_s_ybdirectoryversion. It offers a
 * tenant-filtered paged listing, a lookup of the stored name for a type, and an update that
 * deletes the type's rows and then inserts a fresh one.
 */
using System;
using System.Linq;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals
{
    public class SYbdirectoryversionDal : BaseCommonDal<SYbdirectoryversionEntity, SYbdirectoryversionDto>
    {
        public PageList<SYbdirectoryversionDto> GetSYbdirectoryversionList(BaseGetParam input)
        {
            // UsePage fills this through its out parameter with the unpaged row count.
            long totalCount = 0;
            var items = Orm.Select<SYbdirectoryversionEntity>()
                .UseTenant(input).UsePage(input, out totalCount)
                .ToList<SYbdirectoryversionDto>();

            return new PageList<SYbdirectoryversionDto>(items, input) { TotalCount = totalCount };
        }

        public string GetDirectoryVersion(string directoryType)
        {
            // A blank type returns "" without querying the table.
            if (string.IsNullOrWhiteSpace(directoryType))
                return "";
            var item = Orm.Ado.QuerySingle<SYbdirectoryversionEntity>(
                "select * from qwx_s_ybdirectoryversion where DirectoryType = ?type limit 1",
                new { type = directoryType });
            // Returns DirectoryName rather than DirectoryVersion; a missing row or null name also
            // gives "".
            return item?.DirectoryName ?? "";
        }

        public bool UpdateDirectoryVersion(string versionNum, string versionName, string directoryType, string updateDate)
        {
            // Clears existing rows of the type so that the insert below replaces them; a null type
            // is matched as "".
            Orm.Ado.ExecuteNonQuery(
                "delete from qwx_s_ybdirectoryversion where DirectoryType = ?type",
                new { type = directoryType ?? "" });

            // Inserts with a new Guid string Id and the current tenant, storing null arguments as
            // "". The delete's count is ignored, so the result reflects only this insert.
            int n = Orm.Ado.ExecuteNonQuery(
                "insert into qwx_s_ybdirectoryversion (Id, TenantId, DirectoryType, DirectoryVersion, DirectoryName, DirectoryUpdateDate) values (?id, ?tenantId, ?type, ?ver, ?verName, ?updateDate)",
                new
                {
                    id = Guid.NewGuid().ToString(),
                    tenantId = OrmDb.GetCurrentTenantIdOrEmpty(),
                    type = directoryType ?? "",
                    ver = versionNum ?? "",
                    verName = versionName ?? "",
                    updateDate = updateDate ?? ""
                });

            return n > 0;
        }
    }
}
