namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 资料导入记录的导入状态（DataImportRecordEntity.Status 存其名称，同 ImportRowStatus）
    /// </summary>
    public enum EnumImportStatus
    {
        Success = 0,
        Overwritten = 1,
        Skipped = 2,
        Failed = 3
    }

    /// <summary>
    /// 资料导入记录的撤销模式（DataImportRecordEntity.RevertMode 存其名称）
    /// </summary>
    public enum EnumRevertMode
    {
        Auto = 0,
        Manual = 1
    }
}
