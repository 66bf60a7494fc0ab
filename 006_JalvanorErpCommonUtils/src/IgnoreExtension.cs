/*
 * Extension methods for Mapster's TypeAdapterSetter that keep identity, tenant, audit, sync and
 * soft-delete members out of a mapping configuration. Each method adds Ignore rules to the setter
 * it receives and returns that same setter, so calls chain inside one TypeAdapterConfig setup. The
 * generic constraints admit only source and destination types that both implement the interfaces
 * declaring the named members. Two bundle methods cover whole sets at once, and the single-purpose
 * methods let a configuration pick smaller subsets.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using Mapster;

namespace Jalvanor.Erp.CommonUtils
{
    public static class IgnoreExtension
    {
        public static TypeAdapterSetter<TSource, TDestination> IgnoreCommonColumnsAndTenantId<TSource, TDestination>(this TypeAdapterSetter<TSource, TDestination> adapt)
            where TSource : IBaseEntity, ISoftDelete, ITenant
            where TDestination : IBaseEntity, ISoftDelete, ITenant
        {
            // Ignored destination members are not assigned by the mapping, so when adapting onto
            // an existing object they keep their current values. This set equals IgnoreCommonInfo
            // plus TenantId.
            return adapt.Ignore(dest => dest.Id)
                .Ignore(dest => dest.TenantId)
                .Ignore(dest => dest.CreatorId)
                .Ignore(dest => dest.CreatorName)
                .Ignore(dest => dest.CreationTime)
                .Ignore(dest => dest.LastModifierId)
                .Ignore(dest => dest.LastModificationTime)
                .Ignore(dest => dest.DataSyncStatus)
                .Ignore(dest => dest.IsDeleted);
        }


        /// <summary>
        /// Ignores the same members as IgnoreCommonColumnsAndTenantId except TenantId, so it needs
        /// no ITenant constraint and TenantId is still copied from the source.
        /// </summary>
        public static TypeAdapterSetter<TSource, TDestination> IgnoreCommonInfo<TSource, TDestination>(this TypeAdapterSetter<TSource, TDestination> adapter)
            where TSource : IBaseEntity, ISoftDelete
            where TDestination : IBaseEntity, ISoftDelete
        {
            return adapter.Ignore(it => it.Id)
                .Ignore(it => it.CreatorId)
                .Ignore(it => it.CreatorName)
                .Ignore(it => it.LastModifierId)
                .Ignore(it => it.LastModificationTime)
                .Ignore(it => it.DataSyncStatus)
                .Ignore(it => it.IsDeleted)
                .Ignore(it => it.CreationTime);
        }

        public static TypeAdapterSetter<TSource, TDestination> IgnoreId<TSource, TDestination>(this TypeAdapterSetter<TSource, TDestination> adapter)
            where TSource : IIdentity
            where TDestination : IIdentity
        {
            return adapter.Ignore(it => it.Id);
        }


        public static TypeAdapterSetter<TSource, TDestination> IgnoreTenantId<TSource, TDestination>(this TypeAdapterSetter<TSource, TDestination> adapter)
            where TSource : ITenant
            where TDestination : ITenant
        {
            return adapter.Ignore(it => it.TenantId);
        }


        /// <summary>
        /// CreatorId and CreatorName are ignored as a pair, while CreationTime is not included here
        /// and is still mapped.
        /// </summary>
        public static TypeAdapterSetter<TSource, TDestination> IgnoreCreator<TSource, TDestination>(this TypeAdapterSetter<TSource, TDestination> adapter)
            where TSource : IBaseEntity
            where TDestination : IBaseEntity
        {
            return adapter.Ignore(it => it.CreatorId)
                .Ignore(it => it.CreatorName);
        }


        /// <summary>
        /// Ignores the modifier id and the modification time together.
        /// </summary>
        public static TypeAdapterSetter<TSource, TDestination> IgnoreLastModifier<TSource, TDestination>(this TypeAdapterSetter<TSource, TDestination> adapter)
            where TSource : IBaseEntity
            where TDestination : IBaseEntity
        {
            return adapter.Ignore(it => it.LastModifierId)
                .Ignore(it => it.LastModificationTime);
        }


        public static TypeAdapterSetter<TSource, TDestination> IgnoreDataSyncStatus<TSource, TDestination>(this TypeAdapterSetter<TSource, TDestination> adapt)
            where TSource : IBaseEntity
            where TDestination : IBaseEntity
        {
            return adapt.Ignore(dest => dest.DataSyncStatus);
        }


        public static TypeAdapterSetter<TSource, TDestination> IgnoreIsDeleted<TSource, TDestination>(this TypeAdapterSetter<TSource, TDestination> adapter)
            where TSource : ISoftDelete
            where TDestination : ISoftDelete
        {
            return adapter.Ignore(it => it.IsDeleted);
        }
    }
}
