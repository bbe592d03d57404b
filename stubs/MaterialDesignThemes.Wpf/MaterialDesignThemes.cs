// Stand-in for the MaterialDesignThemes package (MaterialDesignThemes.Wpf), which NuGet does not serve here.
// It holds only the members DORVOLOR calls; the look of the real themes is not rebuilt.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public enum BaseTheme { Inherit, Light, Dark }

    // A panel with its own background (the Roast Log's properties panel).
    public class ColorZone : ContentControl { }

    public enum PackIconKind { Fire }

    // An icon by name (blank: the real icon art is not rebuilt).
    public class PackIcon : Control
    {
        public PackIconKind Kind { get; set; }
    }
}
