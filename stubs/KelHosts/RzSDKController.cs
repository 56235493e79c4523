// Stand-in for the controller of the device lighting SDK, which needs the devices and their
// driver: there is nothing to shut down.
using System.Threading.Tasks;

namespace Ixtelin.Kel.Services.Core
{
    public static class RzSDKController
    {
        public static Task ShutdownIxtelinSDKAsync()
        {
            return Task.CompletedTask;
        }
    }
}
