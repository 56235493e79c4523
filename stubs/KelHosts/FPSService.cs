// Stand-in for the in-game frame-rate overlay hook, which can't be installed here: it keeps
// whether the hook is set.
namespace Ixtelin.Kel.Services.System
{
    public static class FPSService
    {
        public static bool IsHooked { get; private set; }

        public static void SetHook(bool enable)
        {
            IsHooked = enable;
        }
    }
}
