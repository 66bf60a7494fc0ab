/*
 * Adds two handlers to the archive page: one copies a settlement row into the local card-swipe
 * log, and the other runs the paged 5204 cost-detail query and fills the cost table. Both handlers
 * report results through Message and redraw through InvokeAsync(StateHasChanged). CostLoading,
 * CostTableData and CostPagerInfo hold the query state between calls.
 */
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.Medical.HeiLongJiang;
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

public partial class YbPosTradeArchivePage : ComponentBase
{
    private async Task OnAppendToLocalClick(setlinfo_15203 row)
    {
        // The null-conditional check also rejects a null row, so the later uses of row are safe.
        if (string.IsNullOrWhiteSpace(row?.setl_id))
        {
            await Message.Warning("结算ID 为空，无法补充");
            return;
        }

        try
        {
            var dto = HljSettlement15203Mapper.ToBillLogDto(row);
            // Insert runs on the thread pool. A false result leaves the row unmarked.
            var ok = await Task.Run(() => BillLogDal.Insert(dto));
            if (ok)
            {
                // The row is flagged only after the database write succeeds, so the flag matches
                // what was stored.
                row.IsLocal = true;
                await Message.Success("已补充到本地刷卡日志");
                await InvokeAsync(StateHasChanged);
            }
            else
            {
                await Message.Error("补充失败：数据库未写入");
            }
        }
        catch (Exception ex)
        {
            await Message.Error($"补充失败: {ex.Message}");
        }
    }

    private async Task LoadCostDetail()
    {
        if (string.IsNullOrWhiteSpace(vPersonalCode))
        {
            await Message.Warning("人员编号不能为空");
            return;
        }
        if (string.IsNullOrWhiteSpace(vHospitalNumber))
        {
            await Message.Warning("就诊ID不能为空");
            return;
        }

        CostLoading = true;
        // The page renders before the blocking query so the loading state is visible. The finally
        // block clears it on every exit path.
        await InvokeAsync(StateHasChanged);

        try
        {
            var para = new SiInterfaceParameter();
            para.Input.infno = "5204";
            para.Input.sign_no = CurrentUser.SignNo;

            para.Query.page_num = CostPagerInfo.PageIndex;
            para.Query.page_size = CostPagerInfo.PageSize;

            para.Person.PersonalCode = vPersonalCode?.Trim() ?? string.Empty;
            para.Settlement.HospitalNumber = vHospitalNumber?.Trim() ?? string.Empty;
            para.Settlement.SettlementNumber = vSettlementNumber?.Trim() ?? string.Empty;

            // CostDetailQuery fills para.Output through the ref parameter.
            await Task.Run(() => Si.CostDetailQuery(ref para));

            if (!string.IsNullOrEmpty(para.Output.Error))
            {
                await Message.Error($"查询失败: {para.Output.Error}");
                // On this return, CostTableData and TotalCount keep their earlier values.
                return;
            }

            if (para.Output.listObject != null)
            {
                // The untyped listObject is converted to DtoResult_5204 items by a JSON
                // round-trip. A null result falls back to an empty list.
                var json = JsonConvert.SerializeObject(para.Output.listObject);
                CostTableData = JsonConvert.DeserializeObject<List<DtoResult_5204>>(json) ?? new List<DtoResult_5204>();
            }
            else
            {
                CostTableData = new List<DtoResult_5204>();
            }

            CostPagerInfo.TotalCount = (long)para.Output.recordCounts;
        }
        catch (Exception ex)
        {
            await Message.Error($"查询失败: {ex.Message}");
        }
        finally
        {
            CostLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    #region 消费
    #endregion
}
