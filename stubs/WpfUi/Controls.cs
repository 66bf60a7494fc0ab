// Stand-in for WPF-UI (Wpf.Ui, not served by the registry): ui:Button as a plain WPF button and ui:SymbolIcon as a
// text glyph, under the library's XAML namespace. No Fluent theme.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]
[assembly: XmlnsPrefix("http://schemas.lepo.co/wpfui/2022/xaml", "ui")]

namespace Wpf.Ui.Controls
{
    public class Button : System.Windows.Controls.Button { }

    public enum SymbolRegular { Globe24, TextT24 }

    public class SymbolIcon : TextBlock
    {
        public static readonly DependencyProperty SymbolProperty =
            DependencyProperty.Register(nameof(Symbol), typeof(SymbolRegular), typeof(SymbolIcon),
                new PropertyMetadata(SymbolRegular.Globe24, (d, e) => ((SymbolIcon)d).Text = Glyph((SymbolRegular)e.NewValue)));

        public SymbolIcon() => Text = Glyph(Symbol);

        public SymbolRegular Symbol
        {
            get => (SymbolRegular)GetValue(SymbolProperty);
            set => SetValue(SymbolProperty, value);
        }

        private static string Glyph(SymbolRegular symbol) => symbol == SymbolRegular.TextT24 ? "T" : "\U0001F310";
    }
}
