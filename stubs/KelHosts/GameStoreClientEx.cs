// Stand-in for the game store client, whose server can't be had: the store's regions are a fixed
// few, and the current currency is that of this machine's region.
using System.Collections.Generic;
using System.Globalization;

namespace Ixtelin.Kel.Services.GameStore
{
    public static class GameStoreClientEx
    {
        public static List<RegionInfo> GetAllRegionInfos()
        {
            return new List<RegionInfo> { new RegionInfo("US"), new RegionInfo("GB"), new RegionInfo("DE"), new RegionInfo("JP"), new RegionInfo("TW") };
        }

        public static RegionInfo GetCurrentCurrencyInfo()
        {
            return RegionInfo.CurrentRegion;
        }
    }
}
