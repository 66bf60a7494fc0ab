/*
 * Keeps one configuration record per area code. It reads that record by AreaCode and upserts it by
 * the same key: a null input is ignored, a missing area is inserted as given, and an existing one
 * is updated in place.
 */
using System.Threading.Tasks;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    public class YbReportConfigDal : BaseDal<YbReportConfigEntity>
    {
        public YbReportConfigDal(Repository.IRepositoryBase<YbReportConfigEntity> repo) : base(repo) { }

        public Task<YbReportConfigEntity> GetByAreaAsync(string areaCode)
            => Repo.FirstAsync(x => x.AreaCode == areaCode);

        public async Task SaveAsync(YbReportConfigEntity input)
        {
            if (input == null) return;
            var existing = await Repo.FirstAsync(x => x.AreaCode == input.AreaCode);
            if (existing == null)
            {
                await Repo.InsertAsync(input);
                return;
            }
            // Only these five fields are copied onto the stored entity; AreaCode is the match key,
            // and any other stored field keeps its value.
            existing.AreaName = input.AreaName;
            existing.Enabled = input.Enabled;
            existing.Url = input.Url;
            existing.AppSecret = input.AppSecret;
            existing.AppServiceSign = input.AppServiceSign;
            await Repo.UpdateAsync(existing);
        }
    }
}
