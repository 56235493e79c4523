using System.Threading.Tasks;
using Ixtelin.Emily.Common;
using Ixtelin.Storage;

namespace Ixtelin.Kel.Services.Core
{
    /// <summary>
    /// The signed-in account, through the storage library's MainStorage.
    /// </summary>
    public class AccountService
    {
        public Task SwitchToOfflineMode()
        {
            return Task.Run(() => Singleton<MainStorage>.Instance.SwitchToOfflineMode());
        }

        public Task LogoutAsync()
        {
            return Task.Run(() => Singleton<MainStorage>.Instance.Logout());
        }
    }
}
