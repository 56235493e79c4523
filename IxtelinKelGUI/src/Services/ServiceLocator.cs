using Ixtelin.Kel.Services.Core;
using Ixtelin.Kel.Services.System;

namespace Ixtelin.Kel.Services
{
    /// <summary>
    /// Each service is built once, when the class is first touched, and every caller shares it.
    /// </summary>
    public static class ServiceLocator
    {
        public static IGameBoostService GameBoostService { get; } = new GameBoostService();

        public static AccountService AccountService { get; } = new AccountService();
    }
}
