/*
 * Edits an IPv4 address either as four segment boxes or, after a toggle, as free text, and keeps
 * both views in step with the two-way Text dependency property. Outside changes to Text go through
 * ApplyText, which fills the segments only when the value splits into four byte numbers and always
 * copies it into the plain box. User edits go through Compose, which rebuilds Text from whichever
 * view is active. Updating is raised around each programmatic write so that the resulting
 * TextChanged and property-changed callbacks do not echo back into each other.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalvanor.Erp.Windows.App.Shell.Settings;

/// <summary>
/// 四段 IP 输入：每段一个文本框（空段按 0 补齐，输入 '.' 跳到下一段），
/// 按钮切换为纯文本模式。Text 属性为拼好的 "x.x.x.x" 字符串或纯文本原文。
/// </summary>
public partial class IpAddressBox : UserControl {
    /// <summary>
    /// Binds two-way by default, so a plain binding writes user edits back to its source.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(IpAddressBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnTextPropChanged));

    private bool Updating;

    /// <summary>
    /// True while the free-text box is shown; it decides which view Compose reads and which
    /// TextChanged handler acts.
    /// </summary>
    private bool TextMode;

    public IpAddressBox() {
        InitializeComponent();
        this.O1.TextChanged += this.OnOctetChanged;
        this.O2.TextChanged += this.OnOctetChanged;
        this.O3.TextChanged += this.OnOctetChanged;
        this.O4.TextChanged += this.OnOctetChanged;
        this.TxtPlain.TextChanged += this.OnPlainChanged;
        // A period typed in a segment moves focus to the next segment instead of being entered; in
        // the last segment it is simply swallowed.
        HookDotJump(this.O1, this.O2);
        HookDotJump(this.O2, this.O3);
        HookDotJump(this.O3, this.O4);
        HookDotJump(this.O4, null);
    }

    public string Text {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    private static void OnTextPropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        var box = (IpAddressBox)d;
        if (box.Updating) return;
        box.ApplyText((string)e.NewValue);
    }

    private void ApplyText(string text) {
        this.Updating = true;
        try {
            var parts = (text ?? string.Empty).Split('.');
            if (parts.Length == 4 && AllNumeric(parts)) {
                this.O1.Text = parts[0];
                this.O2.Text = parts[1];
                this.O3.Text = parts[2];
                this.O4.Text = parts[3];
            }
            this.TxtPlain.Text = text ?? string.Empty;
        } finally {
            this.Updating = false;
        }
    }

    private static void HookDotJump(TextBox box, TextBox next) {
        box.PreviewKeyDown += (s, e) => {
            // Key events catch the keyboard and keypad dot keys; text input also catches the
            // full-width "。" that an IME can produce.
            if (e.Key == Key.OemPeriod || e.Key == Key.Decimal) {
                e.Handled = true;
                FocusNextOctet(next);
            }
        };
        box.PreviewTextInput += (s, e) => {
            if (e.Text != null && (e.Text.Contains(".") || e.Text.Contains("。"))) {
                e.Handled = true;
                FocusNextOctet(next);
            }
        };
    }

    private static void FocusNextOctet(TextBox next) {
        if (next == null) return;
        next.Focus();
        next.SelectAll();
    }

    private void OnOctetChanged(object sender, TextChangedEventArgs e) {
        if (this.Updating || this.TextMode) return;
        this.Compose();
    }

    private void OnPlainChanged(object sender, TextChangedEventArgs e) {
        if (this.Updating || !this.TextMode) return;
        this.Compose();
    }

    private void Compose() {
        this.Updating = true;
        try {
            string t;
            if (!this.TextMode) t = Seg(this.O1) + "." + Seg(this.O2) + "." + Seg(this.O3) + "." + Seg(this.O4);
            else t = this.TxtPlain.Text ?? string.Empty;
            this.Text = t;
        } finally {
            this.Updating = false;
        }
    }

    /// <summary>
    /// Entering text mode copies Text into the plain box under the guard, so the copy is not
    /// composed again. Leaving text mode re-applies Text, so non-IP text leaves the segments as
    /// they were.
    /// </summary>
    private void OnToggle(object sender, RoutedEventArgs e) {
        this.TextMode = !this.TextMode;
        this.SegPanel.Visibility = this.TextMode ? Visibility.Collapsed : Visibility.Visible;
        this.TxtPlain.Visibility = this.TextMode ? Visibility.Visible : Visibility.Collapsed;
        this.IconIp.Visibility = this.TextMode ? Visibility.Collapsed : Visibility.Visible;
        this.IconText.Visibility = this.TextMode ? Visibility.Visible : Visibility.Collapsed;
        if (this.TextMode) {
            this.Updating = true;
            try {
                this.TxtPlain.Text = this.Text ?? string.Empty;
            } finally {
                this.Updating = false;
            }
        } else {
            this.ApplyText(this.Text);
        }
    }

    /// <summary>
    /// A blank segment counts as "0"; any other text is only trimmed.
    /// </summary>
    private static string Seg(TextBox t) => string.IsNullOrWhiteSpace(t.Text) ? "0" : t.Text.Trim();

    private static bool AllNumeric(string[] parts) {
        // byte.TryParse limits each part to 0–255, and an empty part fails.
        foreach (var p in parts) if (!byte.TryParse(p, out _)) return false;
        return true;
    }
}
