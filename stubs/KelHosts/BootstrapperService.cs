// Stand-in for the installer and runner of the program's Windows helper service, which isn't
// shipped here: there is nothing to install or run.
namespace Ixtelin.Kel.Services.WindowsSystem
{
    public static class BootstrapperService
    {
        public static void Install()
        {
        }

        public static void RunNone()
        {
        }
    }
}
