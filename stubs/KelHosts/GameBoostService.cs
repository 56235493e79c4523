// Stand-in for the system-level game boost (services, processes and system tweaks set for
// games), which can't be driven here. It is never boosted; a restore reports its progress.
using System;
using System.Threading.Tasks;
using Ixtelin.Kel.Model.Games;

namespace Ixtelin.Kel.Services.System
{
    public class GameBoostService : IGameBoostService
    {
        private bool _isBoosted;

        public event EventHandler<BoostProgressChangedEventArgs> BoostProgressChanged;

        public bool CheckIsBoosted()
        {
            return _isBoosted;
        }

        public async Task RestoreAsync()
        {
            for (var percent = 0; percent <= 100; percent += 25)
            {
                BoostProgressChanged?.Invoke(this, new BoostProgressChangedEventArgs(percent));
                await Task.Delay(50);
            }
            _isBoosted = false;
        }
    }
}
