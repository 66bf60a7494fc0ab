/*
 * Wraps MessageBox with a default caption and an optional owner window, using the owner overload
 * only when one is given; Error also logs the exception before optionally showing it.
 */
using System;
using System.Windows.Forms;

namespace Jalvanor.Erp.WindowsCommon
{
    public static class MessageExt
    {
        public static void Show(string text, string caption = "系统提示", MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Asterisk, IWin32Window Owner = null)
        {
            if (Owner != null)
            {
                MessageBox.Show(Owner, text, caption, buttons, icon);
            }
            else
            {
                MessageBox.Show(text, caption, buttons, icon);
            }
        }

        public static DialogResult AskYesNo(string text, string caption = "系统提示", IWin32Window Owner = null)
        {
            if (Owner == null)
            {
                return MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            }
            return MessageBox.Show(Owner, text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        public static void Error(Exception ex, string errorinfo = "", string caption = "系统提示", bool showbox = true, IWin32Window Owner = null)
        {
            // 使用异常消息，避免弹出 StackTrace / 程序集路径（对用户不友好且泄露内部信息）
            var exMsg = ex.Message + (string.IsNullOrWhiteSpace(ex.InnerException?.Message) ? "" : "\r\n\r\n详细信息：\r\n\r\n" + ex.InnerException.Message);
            // An exception with a blank message and no inner message falls back to the full
            // ex.ToString() text for the dialog.
            if (string.IsNullOrWhiteSpace(exMsg))
            {
                exMsg = ex.ToString();
            }

            // 完整异常写入日志（含堆栈），便于定位；不对用户展示
            Jalvanor.Erp.Utils.ErrorHandler.LogError(errorinfo, ex.ToString(), null, false);

            if (showbox)
            {
                // The dialog shows the errorinfo line, when given, followed by the exception
                // message and any inner message.
                var text = (string.IsNullOrWhiteSpace(errorinfo) ? "" : errorinfo + "\r\n") + exMsg;
                if (Owner != null)
                {
                    MessageBox.Show(Owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }
    }
}
