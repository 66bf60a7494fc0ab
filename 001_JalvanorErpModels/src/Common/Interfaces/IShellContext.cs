namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// System settings handed to the desktop shell.
    /// </summary>
    public interface IShellContext
    {
        CommonGlobalSystemSetting Settings { get; }
    }
}
