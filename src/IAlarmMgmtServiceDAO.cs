/*
 * Contract for the poller's data source: alarms within a laststarttime range, and the newest
 * laststarttime as its starting point.
 */
using System;
using System.Collections.Generic;
using Entities;

namespace AlarmMgmtService
{
    public interface IAlarmMgmtServiceDAO
    {
        /// <summary>
        /// 获取指定时间段内的告警信息
        /// </summary>
        /// <param name="dtStart"></param>
        /// <param name="dtEnd"></param>
        /// <returns></returns>
        IList<AlarmData_T> GetRecentAlarmData(DateTime dtStart, DateTime dtEnd);

        DateTime GetAlarmLastDateTime();
    }
}
