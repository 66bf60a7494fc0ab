/*
 * A cashier-switch dialog for the point of sale. When `Visible` turns on, the dialog clears its
 * inputs, loads the cashier list on a worker thread and focuses the username box. Picking a
 * cashier fills in the login name and moves focus to the password box. Switching checks the
 * credentials through `UserDal.Login`, then has the browser post the same credentials to
 * `/api/auth/login` so that request sets the cookie, and reports the user through `OnSwitched`.
 * `ShouldRender` compares a snapshot of the displayed state so that unchanged events do not
 * re-render.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components
{
    public partial class PosCashierSwitch
    {
        [Parameter]
        public bool Visible { get; set; }

        [Parameter]
        public EventCallback<Models.Dtos.UserAccountDto> OnSwitched { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Inject]
        private IJSRuntime JS { get; set; }

        [Inject]
        private ISystemContext SystemContext { get; set; }

        [Inject]
        private ICurrentUser CurrentUser { get; set; }

        [Inject]
        private ModelCreatorService ModelCreator { get; set; }

        [Inject]
        private SysUserAccountDal UserDal { get; set; }

        /// <summary>
        /// True while a switch is running; `ShouldRender` sees the change, so it can drive a busy
        /// state in the markup.
        /// </summary>
        private bool IsSwitching;
        private string vUsername = string.Empty;
        private string vPassword = string.Empty;
        private string ErrorMessage = string.Empty;
        private ElementReference UsernameRef;
        private ElementReference PasswordRef;
        private List<Models.Dtos.UserAccountDto> CashierList = new List<Models.Dtos.UserAccountDto>();
        private Models.Dtos.UserAccountDto SelectedCashier;
        /// <summary>
        /// Set by `SelectCashier` and cleared in `OnAfterRenderAsync`, so focus moves to the
        /// password box after the next render.
        /// </summary>
        private bool _needFocusPassword;
        /// <summary>
        /// Visibility from the previous parameter set, used to detect the change from hidden to
        /// shown.
        /// </summary>
        private bool _wasVisible;

        private string CurrentCashierName => CurrentUser?.UserName ?? "收银员";
        private string CurrentLoginName => CurrentUser?.LoginName ?? "";

        #region Render Optimization: ShouldRender Snapshot

        private bool _snapVisible;
        private bool _snapIsSwitching;
        private string _snapUsername = string.Empty;
        private string _snapError = string.Empty;
        private string _snapCashierName = string.Empty;
        private int _snapCashierListCount;
        private string _snapSelectedLogin = string.Empty;

        /// <summary>
        /// Renders only when a tracked value differs from the last snapshot, then stores the new
        /// values. `vPassword` is not tracked, so typing a password alone never causes a re-render.
        /// </summary>
        protected override bool ShouldRender()
        {
            var snapshotChanged = _snapVisible != Visible
                || _snapIsSwitching != IsSwitching
                || _snapUsername != vUsername
                || _snapError != ErrorMessage
                || _snapCashierName != CurrentCashierName
                || _snapCashierListCount != CashierList.Count
                || _snapSelectedLogin != (SelectedCashier?.LoginName ?? "");

            if (snapshotChanged)
            {
                _snapVisible = Visible;
                _snapIsSwitching = IsSwitching;
                _snapUsername = vUsername;
                _snapError = ErrorMessage;
                _snapCashierName = CurrentCashierName;
                _snapCashierListCount = CashierList.Count;
                _snapSelectedLogin = SelectedCashier?.LoginName ?? "";
            }

            return snapshotChanged;
        }

        #endregion

        protected override async Task OnParametersSetAsync()
        {
            // Only the change from false to true resets the form. For example, false then true
            // resets it, while true then true leaves the typed input alone.
            var becameVisible = Visible && !_wasVisible;
            _wasVisible = Visible;
            if (becameVisible)
            {
                SelectedCashier = null;
                vUsername = string.Empty;
                vPassword = string.Empty;
                ErrorMessage = string.Empty;
                IsSwitching = false;

                try
                {
                    // A null result or an exception both leave an empty list, so the markup can
                    // always read `Count`.
                    CashierList = await Task.Run(() => UserDal.GetPosCashierList() ?? new List<Models.Dtos.UserAccountDto>());
                }
                catch
                {
                    CashierList = new List<Models.Dtos.UserAccountDto>();
                }

                // Yields first so the dialog can render before focus is tried; a failed focus is
                // ignored.
                await Task.Yield();
                try { await UsernameRef.FocusAsync(); } catch { }
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (_needFocusPassword)
            {
                _needFocusPassword = false;
                try { await PasswordRef.FocusAsync(); } catch { }
            }
        }

        /// <summary>
        /// Selecting a cashier replaces any typed username with that cashier's login name and
        /// clears the password and any error.
        /// </summary>
        private void SelectCashier(Models.Dtos.UserAccountDto cashier)
        {
            SelectedCashier = cashier;
            vUsername = cashier.LoginName;
            vPassword = string.Empty;
            ErrorMessage = string.Empty;
            _needFocusPassword = true;
        }

        private void ClearSelection()
        {
            SelectedCashier = null;
            vUsername = string.Empty;
            vPassword = string.Empty;
            ErrorMessage = string.Empty;
        }

        /// <summary>
        /// Checks run in order: a username or selection is required, then a password, then the
        /// target must differ from the current login. Comparison ignores case, so "ADMIN" matches
        /// "admin".
        /// </summary>
        private async Task OnSwitchClick()
        {
            ErrorMessage = string.Empty;

            if (SelectedCashier == null && string.IsNullOrWhiteSpace(vUsername))
            {
                ErrorMessage = "请输入工号或账号";
                return;
            }

            if (string.IsNullOrWhiteSpace(vPassword))
            {
                ErrorMessage = "请输入密码";
                return;
            }

            // A selected cashier's login name takes precedence over the typed text, which is
            // trimmed.
            var switchLoginName = SelectedCashier?.LoginName ?? vUsername.Trim();

            if (CurrentLoginName.Equals(switchLoginName, StringComparison.OrdinalIgnoreCase))
            {
                ErrorMessage = "已经是当前收银员";
                return;
            }

            IsSwitching = true;
            // Renders the busy state now, before the awaited login calls.
            StateHasChanged();

            try
            {
                var param = ModelCreator.Create<LoginParam>();
                param.LoginName = switchLoginName;
                // The password goes out as an uppercase hex MD5 digest, and the same digest is
                // posted to the browser endpoint below.
                param.Password = Md5Hash(vPassword);

                // `Login` runs on the thread pool; a null result means the credentials were
                // rejected, and the cookie request is skipped.
                var user = await Task.Run(() => UserDal.Login(param));

                if (user == null)
                {
                    ErrorMessage = "账号或密码错误";
                    return;
                }

                // The circuit's response has long started, so the cookie cannot be written here; the browser
                // posts to /api/auth/login, as the sign-in page does, and that request sets it.
                await using var response = await JS.InvokeAsync<IJSObjectReference>("fetch", "/api/auth/login", new
                {
                    method = "POST",
                    credentials = "same-origin",
                    headers = new Dictionary<string, string> { ["Content-Type"] = "application/json" },
                    body = JsonSerializer.Serialize(new { loginName = switchLoginName, password = param.Password })
                });
                // The endpoint's JSON must have a boolean `success` and, on failure, a string
                // `message`. A missing property throws and is shown through the catch below.
                var result = await response.InvokeAsync<JsonElement>("json");
                if (!result.GetProperty("success").GetBoolean())
                {
                    ErrorMessage = result.GetProperty("message").GetString();
                    return;
                }

                // The user from `UserDal.Login` is passed on only after both the server check and
                // the cookie request succeed.
                if (OnSwitched.HasDelegate)
                {
                    await OnSwitched.InvokeAsync(user);
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = "切换失败: " + ex.Message;
            }
            finally
            {
                // Runs on every path, including the early returns inside the try, so the busy
                // state always clears.
                IsSwitching = false;
            }
        }

        private async Task OnKeyDown(KeyboardEventArgs e)
        {
            // Enter submits. Escape first clears a selection, and a second Escape closes the
            // dialog.
            if (e.Key == "Enter")
            {
                await OnSwitchClick();
            }
            else if (e.Key == "Escape")
            {
                if (SelectedCashier != null)
                {
                    ClearSelection();
                }
                else
                {
                    await OnCloseClick();
                }
            }
        }

        private async Task OnCloseClick()
        {
            if (OnClose.HasDelegate)
            {
                await OnClose.InvokeAsync();
            }
        }

        /// <summary>
        /// Eight avatar colors, indexed by `GetSelectedColor`.
        /// </summary>
        private static readonly string[] AvatarColors = { "#3b82f6", "#10b981", "#f59e0b", "#ef4444", "#8b5cf6", "#06b6d4", "#ec4899", "#14b8a6" };

        /// <summary>
        /// Names of two characters or fewer come back as is after trimming. A longer name with any
        /// character between 0x4E00 and 0x9FFF, exclusive, gives its last two characters. Otherwise
        /// two or more words give their uppercased first letters ("John Smith" gives "JS"), and a
        /// single word gives its first two letters uppercased ("alice" gives "AL").
        /// </summary>
        private static string GetInitials(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return "?";
            var trimmed = name.Trim();
            if (trimmed.Length <= 2) return trimmed;
            if (trimmed.Any(c => c > 0x4E00 && c < 0x9FFF))
            {
                return trimmed.Length >= 2 ? trimmed.Substring(trimmed.Length - 2) : trimmed;
            }
            var parts = trimmed.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2) return $"{char.ToUpper(parts[0][0])}{char.ToUpper(parts[1][0])}";
            return trimmed.Substring(0, Math.Min(2, trimmed.Length)).ToUpper();
        }

        /// <summary>
        /// Keeps up to four characters and appends an ellipsis beyond that; "Alexander" becomes
        /// "Alex…".
        /// </summary>
        private static string TruncateName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return "未命名";
            return name.Length <= 4 ? name : name.Substring(0, 4) + "…";
        }

        /// <summary>
        /// Picks a color from the absolute value of the name's hash modulo eight, so the same name
        /// maps to the same color within one process.
        /// </summary>
        private string GetSelectedColor()
        {
            if (SelectedCashier == null) return AvatarColors[0];
            var hash = Math.Abs(SelectedCashier.UserName.GetHashCode());
            return AvatarColors[hash % AvatarColors.Length];
        }

        /// <summary>
        /// Hashes the UTF-8 bytes and formats the 16-byte digest as 32 uppercase hex digits without
        /// separators.
        /// </summary>
        private static string Md5Hash(string input)
        {
            using var md5 = System.Security.Cryptography.MD5.Create();
            var bytes = System.Text.Encoding.UTF8.GetBytes(input);
            var hash = md5.ComputeHash(bytes);
            return BitConverter.ToString(hash).Replace("-", "").ToUpper();
        }
    }
}
