/*
 * Drives a modal for creating or editing a data source: OpenForNewAsync resets to a blank MySql
 * form, while OpenForEditAsync loads an existing record through DsManager and copies it into Form.
 * The form, the last test result and the busy flags are shared state read by the markup. CanSave
 * and CanTest gate the buttons by checking the name, a supported DbType and that type's required
 * fields. Changing the database type swaps in prefilled Fields for that type, and testing sends
 * the unsaved fields to the service. Saving hands Form to DsManager, closes the modal and then
 * raises OnSaved followed by OnSavedWithId.
 */
namespace Jalvanor.Erp.Windows.Service.Shared.DataPort;

using AntDesign;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.DataPort;
using Microsoft.AspNetCore.Components;

/// <summary>数据导入计划模块 · 新建 / 编辑数据源的弹窗</summary>
public partial class DataSourceEditModal: ComponentBase
{
    // ====================== 依赖 ======================

    [Inject]
    private AppMessageService Message { get; set; } = default!;

    [Inject]
    private DataSourceManagerService DsManager { get; set; } = default!;

    // ====================== 状态 ======================

    private bool Visible;
    /// <summary>
    /// Loading, Saving and Testing are busy flags, each set before an awaited service call and
    /// cleared in a finally block, so they reset even when the call throws.
    /// </summary>
    private bool Loading;
    private bool Saving;
    private bool Testing;
    /// <summary>
    /// Picks the wording of the success message in OnSaveClick and is set by whichever open method
    /// ran last.
    /// </summary>
    private bool IsEdit;

    /// <summary>表单（编辑时是已有记录 + 改动；新建时是默认空表单）</summary>
    private SaveDataSourceParam Form = NewBlankForm();

    /// <summary>测试连接的最近结果（null = 还没测过；显示用）</summary>
    private TestDataSourceResult? TestResult;

    // ====================== UI 入口参数 ======================

    /// <summary>保存成功后回调（父页面刷新列表）。</summary>
    [Parameter]
    public EventCallback OnSaved { get; set; }

    /// <summary>保存成功后回调（带新建的 Id）—— 调用方需要拿到 Id 直接选中新建的源</summary>
    [Parameter]
    public EventCallback<Guid> OnSavedWithId { get; set; }

    // ====================== 派生 ======================

    /// <summary>当前选中的数据库类型元数据（影响渲染哪组字段）</summary>
    private DataSourceDbTypeMeta? CurrentDbTypeMeta =>
        DataSourceDbType.AllTypes.FirstOrDefault(t => t.Key == Form.DbType);

    /// <summary>保存按钮是否可点</summary>
    private bool CanSave =>
        !string.IsNullOrWhiteSpace(Form.DataSourceName)
        && DataSourceDbType.IsSupported(Form.DbType)
        && AreFieldsFilled();

    /// <summary>测试按钮是否可点</summary>
    private bool CanTest =>
        DataSourceDbType.IsSupported(Form.DbType) && AreFieldsFilled();

    /// <summary>检查必填字段是否都填了（按 DbType 分）</summary>
    private bool AreFieldsFilled()
    {
        var f = Form.Fields;
        // Only the four known types have rules, and any other DbType yields false, which turns off
        // both CanSave and CanTest. For example, SqlServer with Host "srv" but a blank Database
        // returns false, while Sqlite needs only FilePath.
        return Form.DbType switch
            {
                DataSourceDbType.MySql => !string.IsNullOrWhiteSpace(f.Host) && !string.IsNullOrWhiteSpace(f.Database),
                DataSourceDbType.SqlServer => !string.IsNullOrWhiteSpace(f.Host) && !string.IsNullOrWhiteSpace(f.Database),
                DataSourceDbType.Sqlite => !string.IsNullOrWhiteSpace(f.FilePath),
                DataSourceDbType.MsAccess => !string.IsNullOrWhiteSpace(f.FilePath),
                _ => false,
            };
    }

    // ====================== 打开弹窗 ======================

    /// <summary>打开弹窗：新建</summary>
    public Task OpenForNewAsync()
    {
        IsEdit = false;
        Form = NewBlankForm();
        TestResult = null;
        Visible = true;
        // The parent calls this method from outside this component's event handlers, so the render
        // is requested explicitly.
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>打开弹窗：编辑（id 必传）</summary>
    public async Task OpenForEditAsync(Guid id)
    {
        IsEdit = true;
        Visible = true;
        Loading = true;
        TestResult = null;
        // Renders the open modal in its loading state before the await, so it shows while the
        // record is fetched.
        StateHasChanged();
        try
        {
            var detail = await DsManager.GetForEditAsync(id);
            // A missing record closes the modal, and the finally block still clears Loading and
            // re-renders.
            if (detail == null)
            {
                await Message.Error("数据源不存在或已被删除");
                Visible = false;
                return;
            }

            // A null Fields is replaced with an empty object because AreFieldsFilled reads
            // Form.Fields members directly.
            Form = new SaveDataSourceParam
                    {
                        Id = detail.Id,
                        DataSourceName = detail.DataSourceName,
                        DbType = detail.DbType,
                        Fields = detail.Fields ?? new DataSourceConnectionFields(),
                        DefaultSql = detail.DefaultSql,
                        Remark = detail.Remark,
                    };
        }
        catch (Exception ex)
        {
            // Any exception during loading is reported and the modal is closed.
            await Message.Error("加载失败：" + ex.Message);
            Visible = false;
        }
        finally
        {
            Loading = false;
            StateHasChanged();
        }
    }

    // ====================== 事件処理 ======================

    /// <summary>切换数据库类型 → 重置 Fields + 清上次的测试结果（字段不同，旧 results 误导）</summary>
    private void OnDbTypeChange(string newType)
    {
        // Reselecting the current type returns early, so values already typed are kept.
        if (Form.DbType == newType)
        {
            return;
        }

        Form.DbType = newType;
        // Replaces every field with the new type's defaults, including Host and Database when
        // switching between MySql and SqlServer.
        Form.Fields = NewFieldsForType(newType);
        TestResult = null;
    }

    /// <summary>测试连接（不保存；成功提示放结果面板里）</summary>
    private async Task OnTestClick()
    {
        if (!CanTest)
        {
            return;
        }

        Testing = true;
        // The previous result is cleared before the call, so an old outcome is not shown while the
        // test runs.
        TestResult = null;
        StateHasChanged();
        try
        {
            // Id is null and the current form Fields are sent, so the test checks what is typed
            // rather than a saved record.
            var result = await DsManager.TestConnectionAsync(new TestDataSourceParam
                                                                     {
                                                                         Id = null,
                                                                         DbType = Form.DbType,
                                                                         Fields = Form.Fields,
                                                                     });
            TestResult = result;
        }
        catch (Exception ex)
        {
            // An exception becomes a failed result carrying its message, so it is shown the same
            // way as a failed test.
            TestResult = new TestDataSourceResult { Ok = false, Message = ex.Message };
        }
        finally
        {
            Testing = false;
            StateHasChanged();
        }
    }

    /// <summary>保存</summary>
    private async Task OnSaveClick()
    {
        if (!CanSave)
        {
            return;
        }

        Saving = true;
        try
        {
            // Form is sent unchanged, and newId is whatever SaveAsync returns; it is passed on to
            // OnSavedWithId.
            var newId = await DsManager.SaveAsync(Form);
            await Message.Success(IsEdit ? "已更新「" + Form.DataSourceName + "」" : "已创建「" + Form.DataSourceName + "」");
            // The modal closes only after SaveAsync succeeds. If it throws, the modal stays open
            // with the entered values.
            Visible = false;
            // OnSaved runs before OnSavedWithId, and each is awaited only when a handler is bound.
            if (this.OnSaved.HasDelegate)
            {
                await this.OnSaved.InvokeAsync();
            }

            if (this.OnSavedWithId.HasDelegate)
            {
                await this.OnSavedWithId.InvokeAsync(newId);
            }
        }
        catch (Exception ex)
        {
            await Message.Error("保存失败：" + ex.Message);
        }
        finally
        {
            Saving = false;
        }
    }

    /// <summary>取消</summary>
    private void OnCancelClick()
    {
        // Cancelling only hides the modal. Form keeps its values until the next open method
        // replaces them.
        Visible = false;
        TestResult = null;
    }

    // ====================== Helper ======================

    /// <summary>新建空表单（DbType 默认 MySql，Fields 按 MySql 默认值预填）</summary>
    private static SaveDataSourceParam NewBlankForm()
    {
        // A new form has Guid.Empty as its Id and no name, so CanSave stays false until a name, a
        // Host and a Database are entered.
        return new SaveDataSourceParam()
                {
                    Id = Guid.Empty,
                    DbType = DataSourceDbType.MySql,
                    Fields = NewFieldsForType(DataSourceDbType.MySql),
                };
    }

    /// <summary>按 DbType 返回预填 Fields（端口默认值 / 字符集 / SSL 模式等）</summary>
    private static DataSourceConnectionFields NewFieldsForType(string dbType)
    {
        // 3306 and 1433 are the standard MySQL and SQL Server ports. Sqlite and any unrecognized
        // type get an empty field set.
        return dbType switch
            {
                DataSourceDbType.MySql => new DataSourceConnectionFields
                                                  {
                                                      Port = 3306,
                                                      Charset = "utf8mb4",
                                                      SslMode = "none",
                                                  },
                DataSourceDbType.SqlServer => new DataSourceConnectionFields
                                                      {
                                                          Port = 1433,
                                                          TrustServerCertificate = true,
                                                          ConnectTimeout = 30,
                                                      },
                DataSourceDbType.Sqlite => new DataSourceConnectionFields(),
                DataSourceDbType.MsAccess => new DataSourceConnectionFields
                                                     {
                                                         AccessProvider = "Microsoft.ACE.OLEDB.16.0",
                                                     },
                _ => new DataSourceConnectionFields(),
            };
    }
}
