namespace Jalvanor.Erp.Models.WebBridge
{
    /// <summary>
    /// Base of the Web → Desktop bridge request inputs.
    /// </summary>
    public class BridgeRequestBase
    {
    }
}
