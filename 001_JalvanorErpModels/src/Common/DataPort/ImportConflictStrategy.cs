namespace Jalvanor.Erp.Models.Common.DataPort
{
    /// <summary>
    /// 业务键冲突时的处理策略。
    /// </summary>
    public enum ImportConflictStrategy
    {
        /// <summary>跳过冲突行</summary>
        Skip = 0,
        /// <summary>覆盖已有数据</summary>
        Overwrite = 1,
        /// <summary>出现冲突则整批中止</summary>
        AbortAll = 2,
        /// <summary>出现冲突则整批中止（同 AbortAll）</summary>
        Abort = AbortAll,
        /// <summary>跳过已存在、新记录正常新增（同 Skip）</summary>
        UpsertSkip = Skip,
        /// <summary>整批中止（同 AbortAll）</summary>
        AbortBatch = AbortAll
    }
}
