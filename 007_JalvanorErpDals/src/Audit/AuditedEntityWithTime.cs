using System;

namespace Jalvanor.Erp.Dals.Audit
{
    /// <summary>
    /// Names of the creation audit columns that <see cref="OrmDb"/> fills on insert.
    /// </summary>
    public abstract class CreationAuditedEntityWithTime<TUserKey>
    {
        public virtual DateTime CreationTime { get; set; }
        public virtual TUserKey CreatorId { get; set; }
        public virtual string CreatorName { get; set; }
    }

    /// <summary>
    /// Adds the last-modification columns that <see cref="OrmDb"/> fills on insert and update.
    /// </summary>
    public abstract class AuditedEntityWithTime<TUserKey, TModifierKey> : CreationAuditedEntityWithTime<TUserKey>
    {
        public virtual TModifierKey LastModifierId { get; set; }
        public virtual DateTime? LastModificationTime { get; set; }
    }
}
