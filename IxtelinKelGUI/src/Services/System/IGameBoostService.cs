using System;
using System.Threading.Tasks;
using Ixtelin.Kel.Model.Games;

namespace Ixtelin.Kel.Services.System
{
    /// <summary>
    /// Boosts the system for games and restores it afterwards.
    /// </summary>
    public interface IGameBoostService
    {
        event EventHandler<BoostProgressChangedEventArgs> BoostProgressChanged;

        bool CheckIsBoosted();

        Task RestoreAsync();
    }
}
