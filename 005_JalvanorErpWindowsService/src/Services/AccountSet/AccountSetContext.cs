/*
 * Holds process-wide account-set state in static properties. It also defines the types for one row
 * of the account-set registry, with enum values fixed to the integers stored there.
 */
using System;

namespace Jalvanor.Erp.Windows.Service.Services.AccountSet;

/// <summary>当前进程运行的账套（启动时由登记表读出）。</summary>
public static class AccountSetContext
{
    /// <summary>是否为培训测试账套（培训账套不上报医保/追溯码，界面有标记）。</summary>
    public static bool IsTrainingSet { get; set; }

    /// <summary>账套显示名。</summary>
    public static string RunningDisplayName { get; set; } = string.Empty;
}

/// <summary>账套类型（登记表 SetType：0=正式 1=培训测试）。</summary>
public enum AccountSetType
{
    /// <summary>
    /// These explicit values match the integers stored in the registry's SetType column, so
    /// renumbering them would misread existing rows.
    /// </summary>
    Formal = 0,
    Training = 1,
}

/// <summary>供配状态（登记表 Status：0=Ready 1=Provisioning 2=Failed）。</summary>
public enum AccountSetStatus
{
    /// <summary>
    /// These explicit values match the integers stored in the registry's Status column. Changing
    /// them would misread existing rows.
    /// </summary>
    Ready = 0,
    Provisioning = 1,
    Failed = 2,
}

/// <summary>账套登记表的一行。</summary>
public class AccountSetRow
{
    public string DbName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public AccountSetType SetType { get; set; }
    public string TenantId { get; set; } = string.Empty;
    public AccountSetStatus Status { get; set; }
    public string ErrorMessage { get; set; } = string.Empty;
    public DateTime CreationTime { get; set; }
}
