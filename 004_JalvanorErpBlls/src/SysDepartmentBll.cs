/*
 * Declares an empty department business class with only a parameterless constructor and no other
 * members or behaviour.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Jalvanor.Erp.Models.Entites;
using Newtonsoft.Json;
namespace Jalvanor.Erp.Blls

{
    public class SysDepartmentBll
    {
        public SysDepartmentBll()
        { }
    }
}
