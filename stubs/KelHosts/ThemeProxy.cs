// Stand-in for the proxy of the maker's window theming engine, which isn't here: with no theming
// there is nothing to disable.
namespace Ixtelin.Kel.Services.WindowsSystem
{
    public static class ThemeProxy
    {
        public static void Disable()
        {
        }
    }
}
