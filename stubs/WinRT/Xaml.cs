// Stand-in for Windows.UI.Xaml.Visibility (WinRT XAML is absent under Mono).
namespace Windows.UI.Xaml
{
    public enum Visibility
    {
        Visible = 0,
        Collapsed = 1
    }
}
