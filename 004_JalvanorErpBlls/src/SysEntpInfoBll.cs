/*
 * Forwards enterprise registration info to SysEntpInfoDal. It creates a record from a BaseParam
 * wrapper, updates one, reads the stored record and upserts from admin-side data.
 */
using System;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Blls
{
    public class SysEntpInfoBll
    {
        private readonly SysEntpInfoDal Dal;
        /// <summary>
        /// Null dal throws ArgumentNullException at construction.
        /// </summary>
        public SysEntpInfoBll(SysEntpInfoDal dal)
        { Dal = dal ?? throw new ArgumentNullException(nameof(dal)); }

        public RegEntpInfoDto Create(BaseParam<RegEntpInfoDto> input)
            => Dal.Create(input);

        public RegEntpInfoDto Update(RegEntpInfoDto input)
            => Dal.Update(input);

        /// <summary>
        /// Takes no key or filter, so which record comes back is decided entirely by the Dal.
        /// </summary>
        public RegEntpInfoDto GetRegEntpInfo()
            => Dal.GetRegEntpInfo();

        /// <summary>
        /// 按管理端数据覆盖或插入企业信息
        /// </summary>
        public RegEntpInfoDto UpsertFromAdmin(RegEntpInfoDto input)
            => Dal.UpsertFromAdmin(input);
    }
}
