namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// Business record that attachments are filed under.
    /// </summary>
    public interface IAttachmentContainer
    {
        string BusiOrderNo { get; }
        string BusiId { get; }
    }
}
