/*
 * Reads alarm rows from the alarminfo table through Spring's AdoTemplate and maps each row into an
 * AlarmData_T. GetRecentAlarmData returns the rows whose laststarttime falls in a given range and
 * turns any failure into null. QueryAlarmInfo maps one row by column position, turning type and
 * level codes into labels through the Analysis helpers and vendor and territory codes into names
 * through DataHelper's lookup maps. GetAlarmLastDateTime gives the newest laststarttime, the point
 * from which polling begins.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using Spring.Data.Common;
using Spring.Data.Generic;
using Entities;
using Utility;


namespace AlarmMgmtService
{
    public class AlarmMgmtServiceDAO : AdoDaoSupport, IAlarmMgmtServiceDAO
    {
        #region IAlarmMgmtServiceDAO成员


        public IList<AlarmData_T> GetRecentAlarmData(DateTime dtStart, DateTime dtEnd)
        {
            try
            {
                // The order of the select list is the contract with QueryAlarmInfo, which reads by
                // position from 0 to 28; inserting a column shifts every later index. BETWEEN
                // includes both ends, and rows come newest first.
                string sql = @"select alarmnumber,neid, middleobjectid,smallobjectid,source,sourcename,objclass,additionalinfo,alarmcounter, alarmtype,alarmlevel,ALARMCAUSE,original_type,original_level,originalcause,probableCause, starttime,laststarttime,inserttime,iscleared,clearperson,cleartime,isacked,ackperson, acktime,assignperson,assigntime,vendorid, territory_id " +
             " from alarminfo " +
             " where laststarttime " +
             " between :startTime and :endTime " +
                 "order by laststarttime desc";
 

                IDbParametersBuilder parameterBuilder = this.CreateDbParametersBuilder();
                parameterBuilder.Create().Name("startTime").Type(DbType.DateTime).Value(dtStart);
                parameterBuilder.Create().Name("endTime").Type(DbType.DateTime).Value(dtEnd);

                return AdoTemplate.QueryWithRowMapperDelegate<AlarmData_T>(CommandType.Text, sql,
                   new RowMapperDelegate<AlarmData_T>(QueryAlarmInfo), parameterBuilder.GetParameters());
            }

            catch (Exception ex)
            {
                // Any failure, including a mapping error in a single row, discards the whole
                // result and returns null, which tells the poller to keep its window and retry.
                log.Debug(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Maps the current reader row; the indexes follow the select list in GetRecentAlarmData.
        /// </summary>
        private AlarmData_T QueryAlarmInfo(IDataReader IReader, int rownum)
        {
            AlarmData_T Alarm = new AlarmData_T();
            // This column is read without a null check, while every other field goes through
            // DataReaderHelper.
            Alarm.AlarmNumber = IReader.GetValue(0).ToString();
            // The select list has no column for AlarmSerial, so it is always empty here.
            Alarm.AlarmSerial = string.Empty;
            Alarm.Ne_Id = DataReaderHelper.GetStrIfNotNull(1, IReader);
            Alarm.MiddleObject = DataReaderHelper.GetStrIfNotNull(2, IReader);
            Alarm.SmallObject = DataReaderHelper.GetStrIfNotNull(3, IReader);
            Alarm.AlarmObject = DataReaderHelper.GetStrIfNotNull(4, IReader);
            Alarm.ObjectFriendlyName = DataReaderHelper.GetStrIfNotNull(5, IReader);
            // A null column stays null.
            Alarm.ObjClass = DataReaderHelper.GetStrIfNotNull(6, IReader)?.ToUpper();
            Alarm.AlarmText = DataReaderHelper.GetStrIfNotNull(7, IReader);
            Alarm.AlarmCounter = DataReaderHelper.GetInt32IfNotNull(8, IReader);
            // The type, level and original-level parsers give their default label for a null column.
            Alarm.AlarmType.Description = AnalysisAlarmType(DataReaderHelper.GetStrIfNotNull(9, IReader));
            Alarm.AlarmLevel = AnalysisAlarmLevel(DataReaderHelper.GetStrIfNotNull(10, IReader));
            Alarm.AlarmCauseName = DataReaderHelper.GetStrIfNotNull(11, IReader);
            Alarm.Original_Type_Description = AnalysisAlarmType(DataReaderHelper.GetStrIfNotNull(12, IReader));
            // Original_Level gets a label string, while AlarmLevel above gets the enum for the
            // same kind of code.
            Alarm.Original_Level = AnalysisAlarmLevelChinaName(DataReaderHelper.GetStrIfNotNull(13, IReader));
            Alarm.Original_Cause = DataReaderHelper.GetStrIfNotNull(14, IReader);
            Alarm.AlarmCauseText = DataReaderHelper.GetStrIfNotNull(15, IReader);
            Alarm.StartTime = DataReaderHelper.GetDateTimeIfNotNull(16, IReader);
            Alarm.LastStartTime = DataReaderHelper.GetDateTimeIfNotNull(17, IReader);
            Alarm.InsertTime = DataReaderHelper.GetDateTimeIfNotNull(18, IReader);
            Alarm.IsCleared = DataReaderHelper.GetBoolIfNotNull(19, IReader);
            Alarm.ClearPerson = DataReaderHelper.GetStrIfNotNull(20, IReader);
            Alarm.ClearTime = DataReaderHelper.GetDateTimeIfNotNull(21, IReader);
            Alarm.IsAcked = DataReaderHelper.GetBoolIfNotNull(22, IReader);
            Alarm.AckPerson = DataReaderHelper.GetStrIfNotNull(23, IReader);
            Alarm.AckTime = DataReaderHelper.GetDateTimeIfNotNull(24, IReader);
            Alarm.AssignPerson = DataReaderHelper.GetStrIfNotNull(25, IReader);
            Alarm.AssignTime = DataReaderHelper.GetDateTimeIfNotNull(26, IReader);
            // Column 27 gives both the raw vendor code and, below, its description: the VendorMap
            // entry when the code is a key, the code itself when it is not, and no assignment when
            // the column is null.
            Alarm.Vendor.VendorCode = DataReaderHelper.GetStrIfNotNull(27, IReader);
            String xtbm = DataReaderHelper.GetStrIfNotNull(27, IReader);
            if (xtbm != null)
            {
                // The first VendorMap access loads the whole map through the common DAO, so the
                // first mapped row also runs that query.
                if (DataHelper.VendorMap.ContainsKey(xtbm))
                {
                    Alarm.Vendor.Description = DataHelper.VendorMap[xtbm];
                }
                else
                {
                    Alarm.Vendor.Description = xtbm;
                }
            }
            // TerritoryMap keys are integer ids turned into strings, e.g. "12"; a matched id gives
            // TERRITORY_NAME, an unmatched one is shown as the id itself, and a null id leaves
            // Territory_Name unset.
            string territory_id = DataReaderHelper.GetStrIfNotNull(28, IReader);
            if (territory_id != null)
            {
                if (DataHelper.TerritoryMap.ContainsKey(territory_id))
                {
                    Alarm.Territory_Name = DataHelper.TerritoryMap[territory_id].TERRITORY_NAME;
                }
                else
                {
                    Alarm.Territory_Name = territory_id;
                }
            }
            return Alarm;
        }

        //转换告警类型

        private string AnalysisAlarmType(string str)
        {
            // Matching ignores case and surrounding spaces, so " equipment " becomes EQUIPMENT and
            // takes that label; any other text falls to the catch-all label.
            switch (str?.ToUpper().Trim())
            {
                case "UNKNOWN":
                    return "未知告警";
                case "SYSTEM":
                    return "系统告警";
                case "QUALITY_OF_SERVICE":
                    return "服务质量告警";
                case "PROCESSING_ERROR":
                    return "处理错误告警";
                case "EQUIPMENT":
                    return "设备告警";
                case "ENVIRONMENTAL":
                    return "环境告警";
                case "COMMUNICATIONS":
                    return "通讯告警";
                case "FAULT":
                    return "故障";
                default:
                    return "其他告警";
            }
        }

        //转换告警级别
        private AlarmServerity_T AnalysisAlarmLevel(string str)
        {
            // Lowercases and trims before matching; an unknown or null code gives INDETERMINATE,
            // the same result as the literal indeterminate, so the two cannot be told apart
            // afterwards.
            switch (str?.ToLower().Trim())
            {
                case "critical":
                    return AlarmServerity_T.CRITICAL;
                case "major":
                    return AlarmServerity_T.MAJOR;
                case "minor":
                    return AlarmServerity_T.MINOR;
                case "warning":
                    return AlarmServerity_T.WARNING;
                case "indeterminate":
                    return AlarmServerity_T.INDETERMINATE;
                default:
                    return AlarmServerity_T.INDETERMINATE;
            }
        }
        /// <summary>
        /// Takes the same codes as AnalysisAlarmLevel but returns labels; an unknown code here gets
        /// its own catch-all label rather than the indeterminate one.
        /// </summary>
        private string AnalysisAlarmLevelChinaName(string str)
        {
            switch (str?.ToLower().Trim())
            {
                case "critical":
                    return "紧急告警";
                case "major":
                    return "主要告警";
                case "minor":
                    return "次要告警";
                case "warning":
                    return "提示告警";
                case "indeterminate":
                    return "不确定告警";
                default:
                    return "其他";
            }
        }

        /// <summary>
        /// Gives the starting point for polling. If the table is empty the scalar is DBNull, and
        /// the current time is given.
        /// </summary>
        public DateTime GetAlarmLastDateTime()
        {
            // The plain null test covers a provider that returns no scalar at all.
            string sql = "select  max(laststarttime) from alarminfo ";
            IDbParametersBuilder parameterBuilder = this.CreateDbParametersBuilder();
            // There is no try block here, unlike in GetRecentAlarmData, so a database error
            // reaches InitMessage and the poller is not started.
            object ob = AdoTemplate.ExecuteScalar(CommandType.Text, sql,parameterBuilder.GetParameters());

            if (ob != null && ob != DBNull.Value)
                return Convert.ToDateTime(ob);
            else
                return DateTime.Now;
        }
        #endregion




    }
}
