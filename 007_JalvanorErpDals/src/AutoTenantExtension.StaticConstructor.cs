/*
 * Runs once, before the class is first used, filling EmptyTenantId from Guid.Empty.
 */
using System;

namespace Jalvanor.Erp.Dals
{
    public static partial class AutoTenantExtension
    {
        static AutoTenantExtension()
        {
            EmptyTenantId = Guid.Empty.ToString();
        }
    }
}
