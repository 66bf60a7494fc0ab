namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// Identity of the POS terminal this client is bound to.
    /// </summary>
    public interface IPosTerminalContext
    {
        string PosId { get; }
        bool IsBound { get; }
        event Action Changed;
        void Set(string posId, string machineGuid);
    }
}
