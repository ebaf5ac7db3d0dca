/*
 * Loads reference data used to label alarms: a map from vendor code to text, a territory map keyed
 * by id, and a province map that carries each province's territories. DataHelper pulls the first
 * two through ICommonDBDataDAO and caches them. The map loaders collect rows through IRowCallback
 * classes, while GetAllProvince fills its map inside a row-mapper delegate and runs a territory
 * query for each province.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using Entities;
using Spring.Data.Generic;
using Utility;
using Spring.Data;
using Spring.Data.Common;
namespace AlarmMgmtService
{
    public class CommonDBDataDAOImpl : AdoDaoSupport, ICommonDBDataDAO
    {
        IDbParameters Parameters;
        public Dictionary<string, string> GetVendorMap()
        {
            // LIKE with two underscores keeps only codes made of that prefix followed by exactly
            // two more characters.
            string sql = "select xtbm,xtxx from xtbm where xtbm like 'ZY08__'";
            RowCallBackMap rcbm = new RowCallBackMap();
            AdoTemplate.QueryWithRowCallback(CommandType.Text, sql, rcbm);
            return rcbm.Map;
        }

        #region 实现类中使用到的类定义
        internal class RowCallBackMap : IRowCallback
        {
            Dictionary<string, string> _Map = new Dictionary<string, string>();

            public Dictionary<string, string> Map
            {
                get { return _Map; }
            }
            #region IRowCallback Members

            /// <summary>
            /// Handles the current row and then advances the reader itself until no rows remain; a
            /// row with a null key or value is skipped, and a repeated key makes Add throw.
            /// </summary>
            public void ProcessRow(IDataReader reader)
            {
                //获取Key和Value
                do
                {
                    if (!reader.IsDBNull(0) && !reader.IsDBNull(1))
                    {
                        _Map.Add(reader.GetValue(0).ToString(), reader.GetValue(1).ToString());
                    }
                }
                while (reader.Read());
            }

            #endregion
        }
        internal class RowCallBackKeyValueTerritoryMap : IRowCallback
        {
            Dictionary<string, Territory_T> _KeyValueMap = new Dictionary<string, Territory_T>();

            public Dictionary<string, Territory_T> KeyValueMap
            {
                get { return _KeyValueMap; }
            }

            #region IRowCallback Members

            /// <summary>
            /// Keys are the TERRITORY_ID as a decimal string, so 42 gives "42"; a repeated id keeps
            /// the first row, and a null id makes the conversion throw.
            /// </summary>
            public void ProcessRow(IDataReader reader)
            {
                int territory_id = Convert.ToInt32(reader.GetValue(1));

                Territory_T ot = new Territory_T();
                ot.PROV_ID = DataReaderHelper.GetInt32IfNotNull(0, reader);
                ot.TERRITORY_ID = DataReaderHelper.GetInt32IfNotNull(1, reader);
                ot.TERRITORY_NAME = DataReaderHelper.GetStrIfNotNull(2, reader);


                if (!_KeyValueMap.ContainsKey(territory_id.ToString()))
                {
                    _KeyValueMap.Add(territory_id.ToString(), ot);
                }
            }

            #endregion
        }

        #endregion
        #region ICommonDBDataDAO Members
        public Dictionary<int, Province_T> GetAllProvince()
        {
            string sql = "select pro_id,pro_name from province order by pro_name";
            Dictionary<int, Province_T> _KeyValueMap = new Dictionary<int, Province_T>();

            AdoTemplate.QueryWithRowMapperDelegate<Province_T>(CommandType.Text, sql, delegate(IDataReader IReader, int rownum)
            {
                // The key is parsed from column 0 as text; a repeated pro_id makes Add throw.
                int pro_id = System.Convert.ToInt32(IReader.GetValue(0).ToString());

                Province_T Pro = new Province_T();
                Pro.Pro_ID = DataReaderHelper.GetInt32IfNotNull(0, IReader);
                Pro.Pro_Name = DataReaderHelper.GetStrIfNotNull(1, IReader);
                // Runs one territory query for each province row, while the province query is
                // still being read.
                Pro.TerritoryList = GetTerritories(Pro.Pro_ID);

                _KeyValueMap.Add(pro_id, Pro);
                return Pro;
            });

            // The list returned by the query itself is discarded; the map filled in the delegate
            // is the result.
            return _KeyValueMap;
        }


        private IList<Territory_T> GetTerritories(int provID)
        {
            string sql = "select territory_id,territory_name from territory where prov_id=:prov_id";
            IDbParametersBuilder builder = base.CreateDbParametersBuilder();
            builder.Create().Name(":prov_id").Type(DbType.Int32).Value(provID);

            return AdoTemplate.QueryWithRowMapperDelegate<Territory_T>(CommandType.Text, sql, delegate(IDataReader IReader, int rownum)
            {
                Territory_T tt = new Territory_T();
                // PROV_ID comes from the argument, since this query does not select it.
                tt.PROV_ID = provID;
                tt.TERRITORY_ID = DataReaderHelper.GetInt32IfNotNull(0, IReader);
                tt.TERRITORY_NAME = DataReaderHelper.GetStrIfNotNull(1, IReader);
                return tt;
            }, builder.GetParameters());
        }

        public Dictionary<string, Territory_T> GetTerritoryMap()
        {
            string sql = "select PROV_ID,TERRITORY_ID,TERRITORY_NAME from territory ";
            RowCallBackKeyValueTerritoryMap rc = new RowCallBackKeyValueTerritoryMap();
            AdoTemplate.QueryWithRowCallback(CommandType.Text, sql, rc);
            return rc.KeyValueMap;
        }
        #endregion
    }
}
