/*
 * Provides a pop-up numeric keypad that builds a quantity or price as a string and reports it
 * through OnConfirm or OnCancel. OnParametersSet seeds the input from InitialValue when the keypad
 * is shown and clears it when hidden. The key handlers edit vInput, and IsDirty lets the first
 * digit replace the seeded value. Confirming validates the text, resets state, then invokes the
 * callback. ShouldRender redraws only when Visible or vInput changed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// POS数字键盘组件
/// 场景：点击数量/价格 → 弹出数字键盘 → 确认输入
/// </summary>
public partial class PosNumpad : ComponentBase
{
	[Parameter]
	public bool Visible { get; set; }

	[Parameter]
	public NumpadMode Mode { get; set; } = NumpadMode.Quantity;

	[Parameter]
	public string Label { get; set; } = string.Empty;

	[Parameter]
	public string InitialValue { get; set; } = string.Empty;

	[Parameter]
	public int[] QuickValues { get; set; } = new[] { 1, 2, 5, 10, 20 };

	[Parameter]
	public EventCallback<string> OnConfirm { get; set; }

	[Parameter]
	public EventCallback OnCancel { get; set; }

	/// <summary>输入值（字符串形式，支持小数）</summary>
	private string vInput = string.Empty;
	private string vDisplayValue => string.IsNullOrEmpty(vInput) ? "0" : vInput;
	private bool IsDirty;
	private string SnapInput = string.Empty;
	private bool SnapVisible;

	protected override void OnParametersSet()
	{
		// Seeds only while the input is empty, so parameter updates during typing keep the typed
		// text.
		if (Visible && !string.IsNullOrEmpty(InitialValue) && string.IsNullOrEmpty(vInput))
		{
			vInput = InitialValue;
			IsDirty = false;
		}
		else if (!Visible)
		{
			vInput = string.Empty;
			IsDirty = false;
		}
	}

	/// <summary>添加数字到输入</summary>
	private void AppendDigit(char digit)
	{
		// The first digit after seeding replaces it: InitialValue "3" then key 5 gives "5", not
		// "35".
		if (!IsDirty)
		{
			vInput = string.Empty;
			IsDirty = true;
		}

		if (Mode == NumpadMode.Quantity)
		{
			// 数量模式：最多4位数字
			if (vInput.Length >= 4) return;
			if (vInput == "0") vInput = string.Empty;
			vInput += digit;
		}
		else
		{
			// 价格模式：最多6位数字+2位小数
			if (vInput.Contains('.'))
			{
				var sFracParts = vInput.Split('.');
				if (sFracParts.Length > 1 && sFracParts[1].Length >= 2)
					return;
			}
			// With no dot the integer part stops at six digits; once a dot exists only the
			// two-digit fraction limit applies.
			if (!vInput.Contains('.') && vInput.Replace(".", "").Length >= 6)
				return;
			if (vInput == "0" && digit != '0') vInput = string.Empty;
			vInput += digit;
		}
	}

	/// <summary>点击小数点</summary>
	private void OnDotClick()
	{
		if (Mode != NumpadMode.Price) return;
		IsDirty = true;
		if (vInput.Contains('.')) return;
		// A dot on empty input yields "0.".
		if (string.IsNullOrEmpty(vInput)) vInput = "0";
		vInput += ".";
	}

	/// <summary>退格键</summary>
	private void OnBackspaceClick()
	{
		IsDirty = true;
		if (vInput.Length > 0)
			vInput = vInput[..^1];
	}

	/// <summary>清除所有输入</summary>
	private void OnClearClick()
	{
		vInput = string.Empty;
		IsDirty = true;
	}

	/// <summary>确认输入</summary>
	private async Task OnConfirmClick()
	{
		var sValue = vInput;

		// Unparsable or out-of-range text falls back to a default: an empty quantity becomes "1"
		// and an empty price becomes "0.00".
		if (Mode == NumpadMode.Quantity)
		{
			// 数量：整数，至少为1
			if (!int.TryParse(sValue, out var sQty) || sQty <= 0)
				sValue = "1";
		}
		else
		{
			// 价格：小数，至少为0
			if (!decimal.TryParse(sValue, out var sPrice) || sPrice < 0)
				sValue = "0.00";
		}

		vInput = string.Empty;
		IsDirty = false;
		await OnConfirm.InvokeAsync(sValue);
	}

	/// <summary>取消输入</summary>
	private async Task OnCancelClick()
	{
		vInput = string.Empty;
		IsDirty = false;
		await OnCancel.InvokeAsync();
	}

	private async Task SetQuickValue(int value)
	{
		// Quick values go through the same validation as typed input.
		vInput = value.ToString();
		IsDirty = true;
		await OnConfirmClick();
	}

	protected override bool ShouldRender()
	{
		// Changes to Mode or Label alone do not trigger a redraw.
		var rChanged = SnapVisible != Visible || SnapInput != vInput;
		if (rChanged)
		{
			SnapVisible = Visible;
			SnapInput = vInput;
		}
		return rChanged;
	}

	public enum NumpadMode
	{
		Quantity = 0,
		Price = 1,
	}
}
