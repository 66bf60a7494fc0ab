/*
 * Drives a second display window from web-bridge commands: report state, launch, hide, toggle,
 * swap with the main window, or close. The handler never creates or closes that window itself. The
 * shell injects GetSecondScreenWindow to fetch the current instance and
 * LaunchSecondScreen/CloseSecondScreen to create or close it. Launch and Toggle fetch the instance
 * again after launching. Every result carries the monitor count from Forms.Screen.AllScreens, and
 * any exception becomes a failed result with the exception message.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Jalvanor.Erp.CommonUtils.Logging;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.App.Shell;
using Forms = System.Windows.Forms;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// POS.SecondScreenControl — 副屏控制
    ///
    /// 副屏窗口实例经 GetSecondScreenWindow 委托获取；启动/关闭经注入的
    /// LaunchSecondScreen/CloseSecondScreen 回调完成。
    /// </summary>
    public class SecondScreenControlHandler : WebBridgeActionHandler<SecondScreenControlInput, SecondScreenControlResult>
    {
        /// <summary>
        /// Shared message for Launch, Toggle and Swap when fewer than two monitors are attached.
        /// </summary>
        private const string NoSecondMonitorMessage = "未检测到第二显示器，请连接副屏后重试";

        public override string ActionName => BridgeActions.SecondScreenControl;

        /// <summary>
        /// 获取副屏窗口实例。
        /// </summary>
        public Func<SecondScreenWindow> GetSecondScreenWindow { get; set; }

        /// <summary>
        /// 启动/显示副屏（由外部注入）。
        /// </summary>
        public Action LaunchSecondScreen { get; set; }

        /// <summary>
        /// 关闭副屏（由外部注入）。
        /// </summary>
        public Action CloseSecondScreen { get; set; }

        protected override SecondScreenControlResult Handle(SecondScreenControlInput input, IShellHost owner)
        {
            var logger = AppLoggerFactory.Logger;
            logger.Info("SecondScreen", $"副屏控制请求: {input.Command}");

            try
            {
                var screens = Forms.Screen.AllScreens;
                int screenCount = screens.Length;
                // If the delegate is unset, screen is null. An instance whose IsClosed is true is
                // treated the same as null by the checks below.
                var screen = GetSecondScreenWindow?.Invoke();

                switch (input.Command)
                {
                    // Get only reports state. IsVisible is true only when an instance exists, is
                    // not closed, and is itself visible.
                    case SecondScreenCommand.Get:
                    {
                        return new SecondScreenControlResult
                        {
                            Success = true,
                            ScreenCount = screenCount,
                            IsVisible = screen != null && !screen.IsClosed && screen.IsVisible
                        };
                    }
                    case SecondScreenCommand.Launch:
                    {
                        // Launch needs at least two monitors. With one monitor it fails even if a
                        // window instance already exists.
                        if (screenCount < 2)
                        {
                            return new SecondScreenControlResult
                            {
                                Success = false,
                                ScreenCount = screenCount,
                                IsVisible = false,
                                ErrorMessage = NoSecondMonitorMessage
                            };
                        }

                        // A closed WPF window cannot be shown again, so a closed instance is
                        // handled like a missing one and the launch callback is asked to create a
                        // new one.
                        if (screen == null || screen.IsClosed)
                        {
                            // 副屏尚未启动：经注入回调创建并启动副屏
                            if (LaunchSecondScreen == null)
                            {
                                return new SecondScreenControlResult
                                {
                                    Success = false,
                                    ScreenCount = screenCount,
                                    ErrorMessage = "副屏启动回调未注入（壳侧未配置）"
                                };
                            }
                            LaunchSecondScreen();
                            // 启动后重新获取
                            screen = GetSecondScreenWindow?.Invoke();
                            // After launching, the window is read again through the delegate. If
                            // the callback did not produce a live instance, the command fails here
                            // instead of calling Show on null.
                            if (screen == null || screen.IsClosed)
                            {
                                return new SecondScreenControlResult
                                {
                                    Success = false,
                                    ScreenCount = screenCount,
                                    ErrorMessage = "副屏窗口启动失败"
                                };
                            }
                        }

                        // Show is called only when the window is hidden, then Activate brings it
                        // forward. The result reports IsVisible = true without reading the window
                        // again.
                        if (!screen.IsVisible)
                            screen.Show();
                        screen.Activate();
                        return new SecondScreenControlResult
                        {
                            Success = true,
                            ScreenCount = screenCount,
                            IsVisible = true
                        };
                    }
                    // Hide succeeds even with one monitor or no window at all. Only a live,
                    // visible window actually gets Hide called.
                    case SecondScreenCommand.Hide:
                    {
                        // 副屏不存在 / 已关闭 / 已隐藏 → 统一视作「已不可见」直接回成功
                        if (screen != null && !screen.IsClosed && screen.IsVisible)
                            screen.Hide();
                        return new SecondScreenControlResult
                        {
                            Success = true,
                            ScreenCount = screenCount,
                            IsVisible = false
                        };
                    }
                    case SecondScreenCommand.Toggle:
                    {
                        // Toggle applies the same two-monitor check as Launch before anything
                        // else.
                        if (screenCount < 2)
                        {
                            return new SecondScreenControlResult
                            {
                                Success = false,
                                ScreenCount = screenCount,
                                IsVisible = false,
                                ErrorMessage = NoSecondMonitorMessage
                            };
                        }
                        // Unlike Launch, a missing launch callback is not an error here: ?.Invoke
                        // just skips it. Success then depends only on whether the re-read window
                        // exists and is open. For example, with no callback and no window, Success
                        // is false and ErrorMessage stays empty.
                        if (screen == null || screen.IsClosed)
                        {
                            // 副屏未启动 → 直接创建并显示
                            LaunchSecondScreen?.Invoke();
                            screen = GetSecondScreenWindow?.Invoke();
                            return new SecondScreenControlResult
                            {
                                Success = screen != null && !screen.IsClosed,
                                ScreenCount = screenCount,
                                IsVisible = screen != null && !screen.IsClosed && screen.IsVisible
                            };
                        }
                        // A live window flips between shown and hidden. IsVisible in the result is
                        // read after the flip, so it reports the new state.
                        if (screen.IsVisible)
                            screen.Hide();
                        else
                            screen.Show();
                        return new SecondScreenControlResult
                        {
                            Success = true,
                            ScreenCount = screenCount,
                            IsVisible = screen.IsVisible
                        };
                    }
                    // Swap never launches a window. It needs two monitors, a live main window and
                    // an already started second window, checked in that order.
                    case SecondScreenCommand.Swap:
                    {
                        if (screenCount < 2)
                        {
                            return new SecondScreenControlResult
                            {
                                Success = false,
                                ScreenCount = screenCount,
                                ErrorMessage = NoSecondMonitorMessage
                            };
                        }

                        if (owner == null || !owner.IsAlive)
                        {
                            return new SecondScreenControlResult
                            {
                                Success = false,
                                ScreenCount = screenCount,
                                ErrorMessage = "主窗口不可用"
                            };
                        }

                        if (screen == null || screen.IsClosed)
                        {
                            // 副屏尚未创建 → 不交换，返回错误提示先启动副屏
                            return new SecondScreenControlResult
                            {
                                Success = false,
                                ScreenCount = screenCount,
                                IsVisible = false,
                                ErrorMessage = "副屏未启动，请先点击「检测副屏」"
                            };
                        }

                        // SwapWindowGeometry does nothing when a handle or a rectangle is
                        // unavailable, so Success = true here does not prove the windows moved.
                        SwapWindowGeometry(owner, screen);
                        return new SecondScreenControlResult { Success = true, ScreenCount = screenCount, IsVisible = screen.IsVisible };
                    }
                    // Close skips the monitor and window checks. It reports success even when no
                    // close callback is injected.
                    case SecondScreenCommand.Close:
                    {
                        // 走注入回调关闭副屏，下一次 Get 返回 IsVisible=false
                        CloseSecondScreen?.Invoke();
                        return new SecondScreenControlResult
                        {
                            Success = true,
                            ScreenCount = screenCount,
                            IsVisible = false
                        };
                    }
                    // Catches any command value not handled above and returns it in the error
                    // text.
                    default:
                        return new SecondScreenControlResult
                        {
                            Success = false,
                            ScreenCount = screenCount,
                            ErrorMessage = $"未知命令: {input.Command}"
                        };
                }
            }
            catch (Exception ex)
            {
                logger.Error("SecondScreen", $"副屏控制异常: {ex.Message}", ex);
                // ScreenCount is read again because the exception may have come before the local
                // was assigned.
                return new SecondScreenControlResult
                {
                    Success = false,
                    ScreenCount = Forms.Screen.AllScreens.Length,
                    ErrorMessage = ex.Message
                };
            }
        }

        // 交换两窗口的屏幕位置和尺寸
        private static void SwapWindowGeometry(IShellHost owner, SecondScreenWindow secondScreen)
        {
            var mainHandle = owner.Handle;
            // WindowInteropHelper returns the second window's native handle. That handle is
            // IntPtr.Zero until the window's native window has been created, and the swap is then
            // skipped.
            var secondHandle = new WindowInteropHelper(secondScreen).Handle;
            if (mainHandle != IntPtr.Zero && secondHandle != IntPtr.Zero)
            {
                // Both rectangles are read before either window moves, so the second MoveWindow
                // uses the main window's original bounds. Example: main at (0,0) 1920x1080 and
                // second at (1920,0) 1024x768 end up as main at (1920,0) 1024x768 and second at
                // (0,0) 1920x1080.
                if (GetWindowRect(mainHandle, out var mainRect) &&
                    GetWindowRect(secondHandle, out var secondRect))
                {
                    // RECT holds edges, not sizes, so width is Right - Left and height is Bottom -
                    // Top. The true argument makes each window repaint. MoveWindow return values
                    // are not checked.
                    MoveWindow(mainHandle, secondRect.Left, secondRect.Top,
                        secondRect.Right - secondRect.Left, secondRect.Bottom - secondRect.Top, true);
                    MoveWindow(secondHandle, mainRect.Left, mainRect.Top,
                        mainRect.Right - mainRect.Left, mainRect.Bottom - mainRect.Top, true);
                }
            }
        }

        #region Win32 窗口位置交换

        /// <summary>
        /// GetWindowRect fills the window bounds in screen coordinates. A false return from either
        /// call skips both moves.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

        /// <summary>
        /// Sequential layout with four ints in Left, Top, Right, Bottom order matches the Win32
        /// RECT that GetWindowRect fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        #endregion
    }
}
