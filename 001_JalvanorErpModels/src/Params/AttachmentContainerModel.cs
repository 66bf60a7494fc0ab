/*
 * Identifies the business document that attachments belong to, as a tenant-aware entity; the
 * second constructor copies the identifying fields from any IAttachmentContainer.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Models.Params
{
    public class AttachmentContainerModel : BaseEntity, IAttachmentContainer, ITenant
    {
        public AttachmentContainerModel()
        {
        }

        /// <summary>
        /// Copies only BusiOrderNo and BusiId, so BusiName and the inherited BaseEntity fields keep
        /// their defaults; a null model throws NullReferenceException.
        /// </summary>
        public AttachmentContainerModel(IAttachmentContainer model)
        {
            this.BusiOrderNo = model.BusiOrderNo;
            this.BusiId = model.BusiId;
        }

        /// <summary>
        /// 业务单类型（如WM_BUYIN、WM_RFQ...）
        /// </summary>
        public string BusiOrderNo { get; set; }

        /// <summary>
        /// 业务单ID
        /// </summary>
        public string BusiId { get; set; }

        /// <summary>
        /// 业务单名称
        /// </summary>
        public string BusiName { get; set; }
    }
}
