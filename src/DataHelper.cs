/*
 * Caches the territory and vendor lookup maps for the alarm mapper: each is fetched from the
 * common DAO on first access and then returned as is, never reloaded.
 */
using System.Collections.Generic;
using Entities;
using Spring.Context;
using Spring.Context.Support;

namespace AlarmMgmtService
{
    public static class DataHelper
    {
        static Dictionary<string, Territory_T> _TerritoryMap = null;
        static Dictionary<string, string> _VendorMap = null;
        /// <summary>
        /// Resolved from the Spring context when the class is first initialized, so that context
        /// must be ready before either map is read.
        /// </summary>
        private static ICommonDBDataDAO _CommonDBDAO = (ICommonDBDataDAO)ContextRegistry.GetContext().GetObject("AlarmMgmtCommonDAOBean");



        public static Dictionary<string, Territory_T> TerritoryMap
        {
            get
            {
                if (_TerritoryMap != null)
                {
                    return _TerritoryMap;
                }
                else
                {
                    _TerritoryMap = _CommonDBDAO.GetTerritoryMap();
                    return _TerritoryMap;
                }
            }
        }

        public static Dictionary<string, string> VendorMap
        {
            get
            {
                if (_VendorMap != null)
                {
                    return _VendorMap;
                }
                else
                {
                    _VendorMap = _CommonDBDAO.GetVendorMap();
                    return _VendorMap;
                }
            }
        }
    }
}
