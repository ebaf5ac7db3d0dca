/*
 * Reference data loaders; the vendor and territory maps feed DataHelper's caches.
 */
using System.Collections.Generic;
using Entities;

namespace AlarmMgmtService
{
    public interface ICommonDBDataDAO
    {
        Dictionary<int, Province_T> GetAllProvince();
        Dictionary<string, Territory_T> GetTerritoryMap();
        Dictionary<string, string> GetVendorMap();
    }
}
