/*
 * Supplies the built-in print template records, one static property per printed document, each
 * returning a PrintTemplateSettingEntity with a fixed Id, a module constant from ConstDefinition,
 * a display name and a template file name. Every property stamps its entity with the static
 * TenantId, which GetTenantId fills once when the class is first used. Each ModuleName used here
 * has exactly one entry with IsDefault set to true. The combined-print entries are the defaults,
 * while the _Single, _ZhongYao, _XiaoPiao and _ManBing variants are not. All entries set AllowEdit
 * and AllowDelete to false.
 */
using System;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Models.Common.Definitions
{
    /// <summary>
    /// Every property is expression-bodied, so each read builds a new entity. A caller can change
    /// the returned object without affecting later reads, and two reads of the same property give
    /// separate instances. The Id values are fixed literals that differ across properties, so
    /// repeated reads of one property always carry the same key. The class has no instance members,
    /// so creating an instance gives nothing beyond the statics.
    /// </summary>
    public class DbConstDefinitionDefault
    {
        /// <summary>
        /// This field is public, static and not readonly. Its initializer calls GetTenantId once,
        /// before the first access to any static member of the class, but any code may reassign it
        /// later. The template properties read this field at the moment they are accessed. After a
        /// reassignment, every template built afterwards carries the new value, while entities
        /// already returned keep the old one.
        /// </summary>
        public static string TenantId = GetTenantId();


        /// <summary>
        /// Only the TenantId initializer calls this method. It formats Guid.Empty with the default
        /// hyphenated "D" format, so the result is a 36-character string that is the same on every
        /// call and is never null.
        /// </summary>
        private static string GetTenantId()
        {
            // The method returns a string rather than a Guid because TenantId is declared as a
            // string and is assigned directly to each template's TenantId.
            return Guid.Empty.ToString();
        }

        /// <summary>
        /// 采购单打印-总单打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplatePurchase => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000010"),
            ModuleName = ConstDefinition.PrintTemplateModulePurchase,
            TemplateName = "采购订单(合单打印)",
            TemplateFileName = "采购订单_合并.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = true,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 采购单打印-逐单打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplatePurchase_Single => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000011"),
            ModuleName = ConstDefinition.PrintTemplateModulePurchase,
            TemplateName = "采购订单(逐单打印)",
            TemplateFileName = "采购订单_拆分.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = false,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 收货单打印-总单打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateTakeovr => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000020"),
            ModuleName = ConstDefinition.PrintTemplateModuleTakeover,
            TemplateName = "收货单(合单打印)",
            TemplateFileName = "收货单_合并.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = true,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 收货单打印-逐单打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateTakeovr_Single => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000021"),
            ModuleName = ConstDefinition.PrintTemplateModuleTakeover,
            TemplateName = "收货单(逐单打印)",
            TemplateFileName = "收货单_拆分.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = false,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 入库单打印-总单打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateBuyin => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000030"),
            ModuleName = ConstDefinition.PrintTemplateModuleBuyin,
            TemplateName = "入库单(合单打印)",
            TemplateFileName = "入库单_合并.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = true,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 入库单打印-逐单打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateBuyin_Single => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000031"),
            ModuleName = ConstDefinition.PrintTemplateModuleBuyin,
            TemplateName = "入库单(逐单打印)",
            TemplateFileName = "入库单_拆分.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = false,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 商品首营审批打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateGoodsFirstApv => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000032"),
            ModuleName = ConstDefinition.PrintTemplateModuleGoodsFirstApv,
            TemplateName = "商品首营审批",
            TemplateFileName = "药品首营审批表.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = true,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 企业首营审批打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateEntpFirstApv => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000040"),
            ModuleName = ConstDefinition.PrintTemplateModuleEntpFirstApv,
            TemplateName = "企业首营审批",
            TemplateFileName = "企业首营审批表.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = true,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 清洁卫生检查记录打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateCleaningInspection => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000041"),
            ModuleName = ConstDefinition.PrintTemplateModuleCleaningInspection,
            TemplateName = "清洁卫生检查记录",
            TemplateFileName = "清洁卫生检查记录.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = true,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 仪器设备登记台账打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateDeviceRegister => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000042"),
            ModuleName = ConstDefinition.PrintTemplateModuleDeviceRegister,
            TemplateName = "仪器设备登记台账",
            TemplateFileName = "仪器设备登记台账.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = true,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 药品召回记录打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateDrugRecall => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000043"),
            ModuleName = ConstDefinition.PrintTemplateModuleDrugRecall,
            TemplateName = "药品召回记录",
            TemplateFileName = "药品召回记录.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = true,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 退货单打印-总单打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateRtnout => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000050"),
            ModuleName = ConstDefinition.PrintTemplateModuleRtnout,
            TemplateName = "退货单(合单打印)",
            TemplateFileName = "退货单_合并.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = true,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 退货单打印-逐单打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateRtnout_Single => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000051"),
            ModuleName = ConstDefinition.PrintTemplateModuleRtnout,
            TemplateName = "退货单(逐单打印)",
            TemplateFileName = "退货单_拆分.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = false,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 拒收单打印-总单打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateReject => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000060"),
            ModuleName = ConstDefinition.PrintTemplateModuleReject,
            TemplateName = "拒收单(合单打印)",
            TemplateFileName = "拒收单_合并.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = true,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 拒收单打印-逐单打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateReject_Single => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000061"),
            ModuleName = ConstDefinition.PrintTemplateModuleReject,
            TemplateName = "拒收单(逐单打印)",
            TemplateFileName = "拒收单_拆分.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = false,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 销售小票打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateSaleReceipt => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000070"),
            ModuleName = ConstDefinition.PrintTemplateModuleSaleReceipt,
            TemplateName = "销售小票(经典)",
            TemplateFileName = "销售小票.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = true,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 销售小票打印(中药)
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateSaleReceipt_ZhongYao => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000071"),
            ModuleName = ConstDefinition.PrintTemplateModuleSaleReceipt,
            TemplateName = "销售小票(中药)",
            TemplateFileName = "销售小票_中药.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = false,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 退货小票打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateSaleReturnReceipt => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000073"),
            ModuleName = ConstDefinition.PrintTemplateModuleSaleReturnReceipt,
            TemplateName = "退货小票",
            TemplateFileName = "退货小票.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = true,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 医保结算小票打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateYbReceipt => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000080"),
            ModuleName = ConstDefinition.PrintTemplateModuleYbReceipt,
            TemplateName = "医保结算小票(结算单)",
            TemplateFileName = "医保小票.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = true,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 医保结算小票打印(小票式)
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateYbReceipt_XiaoPiao => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000081"),
            ModuleName = ConstDefinition.PrintTemplateModuleYbReceipt,
            TemplateName = "医保结算小票(小票式)",
            TemplateFileName = "医保小票2.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = false,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 医保结算小票打印(小票式慢病)
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateYbReceipt_ManBing => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000082"),
            ModuleName = ConstDefinition.PrintTemplateModuleYbReceipt,
            TemplateName = "医保结算小票(小票式慢病)",
            TemplateFileName = "医保小票2_慢病.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = false,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };

        /// <summary>
        /// 医保退费小票打印
        /// </summary>
        public static PrintTemplateSettingEntity PrintTemplateYbReturnReceipt => new PrintTemplateSettingEntity
        {
            Id = new Guid("00000000-0000-0002-0013-000000000090"),
            ModuleName = ConstDefinition.PrintTemplateModuleYbReturnReceipt,
            TemplateName = "医保退费小票",
            TemplateFileName = "医保退费小票.frx",
            TemplateFilePath = "",
            TemplateFileRemoteUrl = "",
            IsDefault = true,
            AllowEdit = false,
            AllowDelete = false,
            TenantId = TenantId
        };
    }
}
