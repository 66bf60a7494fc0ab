/*
 * Forwards role records to SysRoleDal. Create takes a SysRoleDto wrapped in BaseParam and returns
 * the saved role, and GetSysRoleList pages roles by BaseGetParam.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Params.Common;
using Newtonsoft.Json;
namespace Jalvanor.Erp.Blls

{
    public class SysRoleBll
    {
        private readonly SysRoleDal Dal;
        /// <summary>
        /// Null dal throws ArgumentNullException at construction.
        /// </summary>
        public SysRoleBll(SysRoleDal dal)
        { Dal = dal ?? throw new ArgumentNullException(nameof(dal)); }

        public SysRoleDto Create(BaseParam<SysRoleDto> input)
            => Dal.Create(input);

        public PageList<SysRoleDto> GetSysRoleList(BaseGetParam input)
            => Dal.GetSysRoleList(input);
    }
}
