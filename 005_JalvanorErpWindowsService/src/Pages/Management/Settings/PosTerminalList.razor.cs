/*
 * Shows every POS terminal record in a table and lets the user change a terminal's number and
 * alias in a modal, or enable and disable it. Initialization and every successful change run
 * BindingDataSource, which reloads the whole list. The edit path is OnEditClick, which copies the
 * row into the edit fields, then OnSaveEditClick or OnCancelEditClick. Save validates and
 * normalizes the input and calls the DAL only for the values that changed. All DAL calls go
 * through Task.Run.
 */
namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using BootstrapBlazor.Components;
	using Jalvanor.Erp.Dals;
	using Jalvanor.Erp.Models.Entites;
	using Jalvanor.Erp.Windows.Service.Services;
	using Jalvanor.Erp.Windows.Service.Shared.Components;
	using Microsoft.AspNetCore.Components;

	/// <summary>服务端款台管理页：列表 / 改号 / 改别名 / 停用（Route: /management/settings/pos-terminal）。</summary>
	public partial class PosTerminalList : ComponentBase
	{
		#region 服务注入

		[Inject]
		private PosTerminalDal TerminalDal { get; set; }

		[Inject]
		private AppMessageService Message { get; set; }

		#endregion

		#region 字段

		private bool Loading;
		/// <summary>
		/// The whole list is replaced on each successful load; if a load fails, the previous rows
		/// stay visible.
		/// </summary>
		private List<PosTerminalEntity> TableData = new List<PosTerminalEntity>();

		// 编辑弹窗
		private bool EditModalVisible;
		private bool Saving;
		private string vEditPosId = string.Empty;
		private string vEditAlias = string.Empty;
		private string EditErrorMsg = string.Empty;
		/// <summary>
		/// Holds the row being edited; null means no edit is in progress, and OnSaveEditClick then
		/// does nothing.
		/// </summary>
		private PosTerminalEntity EditingTerminal;

		#endregion

		#region 生命周期

		protected override async Task OnInitializedAsync()
		{
			await this.BindingDataSource();
		}

		#endregion

		#region 数据加载

		private async Task BindingDataSource()
		{
			this.Loading = true;
			// Re-renders before the await so the loading state shows while GetAll runs.
			this.StateHasChanged();
			try
			{
				this.TableData = await Task.Run(() => this.TerminalDal.GetAll());
			}
			catch (Exception ex)
			{
				await this.Message.Error($"加载失败: {ex.Message}");
			}
			finally
			{
				// The finally block clears the loading state whether the load succeeded or failed.
				this.Loading = false;
				this.StateHasChanged();
			}
		}

		#endregion

		#region 事件处理

		private async Task OnRefreshClick()
		{
			await this.BindingDataSource();
		}

		/// <summary>行「编辑」→ 打开弹窗、回填当前值。</summary>
		private void OnEditClick(PosTerminalEntity item)
		{
			this.EditingTerminal = item;
			// A null number or alias is shown as an empty input.
			this.vEditPosId = item.PosId ?? string.Empty;
			this.vEditAlias = item.Alias ?? string.Empty;
			this.EditErrorMsg = string.Empty;
			this.EditModalVisible = true;
		}

		private void OnCancelEditClick()
		{
			this.EditModalVisible = false;
			this.EditingTerminal = null;
			this.EditErrorMsg = string.Empty;
		}

		/// <summary>弹窗「保存」。</summary>
		private async Task OnSaveEditClick()
		{
			if (this.EditingTerminal is null)
			{
				return;
			}

			var newPosId = (this.vEditPosId ?? string.Empty).Trim();
			var newAlias = (this.vEditAlias ?? string.Empty).Trim();

			// 客户端基础校验（编号必填、不超过 3 位数字）
			if (string.IsNullOrWhiteSpace(newPosId))
			{
				this.EditErrorMsg = "请输入款台编号";
				return;
			}
			// For example, "1234" fails on length and "12a" fails the digit check.
			if (newPosId.Length > 3 || !newPosId.All(char.IsDigit))
			{
				this.EditErrorMsg = "款台编号必须为不超过 3 位的数字";
				return;
			}
			if (int.TryParse(newPosId, out var parsed))
			{
				// Pads with leading zeros, so "7" becomes 7 and then "007", and "042" stays "042".
				newPosId = parsed.ToString("D3"); // 纯数字补足前导 0，避免 "1" 与 "001" 当作两台不同款台
			}

			this.Saving = true;
			this.EditErrorMsg = string.Empty;
			this.StateHasChanged();
			try
			{
				var id = this.EditingTerminal.Id;

				// 1) 改编号（仅当变化时）
				if (!string.Equals(newPosId, this.EditingTerminal.PosId, StringComparison.Ordinal))
				{
					// The new number is compared ordinally with the stored PosId, so a stored "1"
					// re-entered as "1" is saved as "001" and triggers this call.
					await Task.Run(() => this.TerminalDal.ChangePosId(id, newPosId));
				}

				// 2) 改别名（仅当变化时）
				if (!string.Equals(newAlias, this.EditingTerminal.Alias ?? string.Empty, System.StringComparison.Ordinal))
				{
					// A null stored alias counts as empty, so saving a blank alias over it makes
					// no call. If this call throws after ChangePosId succeeded, the number change
					// is not undone.
					await Task.Run(() => this.TerminalDal.UpdateAlias(id, newAlias));
				}

				// The modal closes only after both updates succeed.
				this.EditModalVisible = false;
				this.EditingTerminal = null;
				await this.Message.Success("保存成功");
				await this.BindingDataSource();
			}
			catch (InvalidOperationException ex)
			{
				// InvalidOperationException text is shown unchanged in the modal; other errors get
				// a prefix.
				this.EditErrorMsg = ex.Message; // 业务提示留在弹窗里
			}
			catch (Exception ex)
			{
				this.EditErrorMsg = $"保存失败: {ex.Message}";
			}
			finally
			{
				this.Saving = false;
				this.StateHasChanged();
			}
		}

		/// <summary>行「停用」/「启用」：切换 IsEnabled（停用前弹 PopConfirm）。</summary>
		private async Task OnToggleEnabledClick(PosTerminalEntity item, bool enabled)
		{
			try
			{
				// enabled is the target state, not the current one.
				await Task.Run(() => this.TerminalDal.SetEnabled(item.Id, enabled));
				await this.Message.Success(enabled ? "已启用" : "已停用");
				await this.BindingDataSource();
			}
			catch (Exception ex)
			{
				// On failure the list is not reloaded.
				await this.Message.Error((enabled ? "启用" : "停用") + $"失败: {ex.Message}");
			}
		}

		#endregion

		#region 辅助方法

		/// <summary>机器标识太长，列表里只露尾段，悬浮 tooltip 看全值。</summary>
		private static string MaskGuid(string guid)
		{
			if (string.IsNullOrWhiteSpace(guid))
			{
				// Null or blank identifiers show as a dash.
				return "—";
			}

			var g = guid.Trim();
			// Longer values keep only the last 12 characters after an ellipsis, so a 36-character
			// GUID shows as "…" plus its final 12.
			return g.Length <= 12 ? g : "…" + g[^12..];
		}

		#endregion
	}
}
