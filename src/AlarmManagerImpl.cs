/*
 * Polls the alarm table on a background thread and hands each new alarm to every processing unit
 * that callers have registered. The DAO must be set through AlarmMgrDAO before InitMessage, which
 * reads the poll interval from XML, takes the newest stored alarm time as the window start and
 * starts the thread. Each poll queries from that start up to now and, on success, moves the start
 * forward. HandlerMap is shared: the poller reads it while Register and Unregister change it, and
 * Dispose disposes the units before stopping the loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Utility;
using SecurityService;
using Entities;
using System.Reflection;
using Common.Logging;
using Utility.EventMgmt;
using System.Xml;
using System.Threading;
using Spring.Context.Support;
using Spring.Context;
using System.Diagnostics;

namespace AlarmMgmtService
{
    public class AlarmManagerImpl  : IAlarmManager, IDisposable
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Thread ThreadOfGetAlarmData;
        private DateTime StartDateTime;
        private DateTime EndDateTime;
        private int IntervalSec;
        /// <summary>
        /// Set by Dispose; the poll loop waits on it, so it serves both as the interval timer and
        /// as the stop signal.
        /// </summary>
        private readonly ManualResetEvent Stopping = new ManualResetEvent(false);


        private ISecurityManager _SecurityMgr;
        private IAlarmMgmtServiceDAO _AlarmMgrDAO;

        /// <summary>
        /// Keyed by the handler passed to Register; the unit in each entry receives every polled
        /// alarm through ProcessMessage.
        /// </summary>
        private IDictionary<EventConsumerHandler<AlarmData_T>, EventProcessingUnit<AlarmData_T>> HandlerMap = new ConcurrentDictionary<EventConsumerHandler<AlarmData_T>, EventProcessingUnit<AlarmData_T>>();


        public AlarmManagerImpl()
        {
        }

        public void InitMessage()
        {
            // 读取检测告警的周期
            IntervalSec = GetAlarmDataIntervalSec();
            // Read before the thread starts, so the first poll begins at the newest stored alarm;
            // if this or the interval read throws, no thread is started.
            this.StartDateTime = _AlarmMgrDAO.GetAlarmLastDateTime(); //取数据库中最近一条告警记录的时间
            ThreadOfGetAlarmData = new Thread(new ThreadStart(GetAlarmData));
            ThreadOfGetAlarmData.Start();
        }

        /// <summary>
        /// Depth-first search that checks each node before its children and returns the first node
        /// whose name matches, or null. For a list [a, key] where a holds b and b holds another
        /// key, the nested one under a is found first.
        /// </summary>
        private XmlNode GetXmlNode(XmlNodeList xnl, string sKeys)
        {
            XmlNode TargetxNode = null;

            foreach (XmlNode xn in xnl)
            {
                if (xn.Name == sKeys)
                {
                    return xn;
                }
                if (xn.ChildNodes.Count == 0) continue;
                else
                {
                    TargetxNode = GetXmlNode(xn.ChildNodes, sKeys);
                    if (TargetxNode != null) return TargetxNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the interval in seconds from Config/AppFrameworkSettings.xml under the working
        /// directory. A missing node or a non-numeric value makes this throw.
        /// </summary>
        private int GetAlarmDataIntervalSec()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(System.IO.Path.Combine(System.Environment.CurrentDirectory, "Config", "AppFrameworkSettings.xml"));
            XmlNode xn = GetXmlNode(doc.DocumentElement.ChildNodes, "sys_get_alarm_data_interval_sec");

            return int.Parse(xn.Attributes["value"].Value);

        }

        /// <summary>
        /// Runs until Dispose. Nothing is queried while no handler is registered, and
        /// the window does not move in that time.
        /// </summary>
        private void GetAlarmData()
        {
            // WaitOne returns false after the timeout, which triggers a poll, and true once
            // Stopping is set, which ends the loop. With IntervalSec 30 each wait lasts 30000 ms;
            // with 0 the loop polls without waiting.
            while (!Stopping.WaitOne(IntervalSec * 1000))
            {
                if (HandlerMap.Count > 0)
                {
                    // The window runs from its start up to the current time.
                    EndDateTime = DateTime.Now;
                    IList<AlarmData_T> lAlarm = _AlarmMgrDAO.GetRecentAlarmData(StartDateTime, EndDateTime);
                    // The DAO returns null when the query fails; the window is then kept and read
                    // again at the next poll.
                    if (lAlarm == null) continue;
                    // The next window starts where this one ended.
                    StartDateTime = EndDateTime;
                    // The DAO sorts by laststarttime descending, so within a window the newest
                    // alarm is delivered first.
                    foreach (AlarmData_T objAlarmData in lAlarm)
                    {
                        ProcessMessage(objAlarmData);
                    }
                }

            }
        }


        public ISecurityManager SecurityMgr
        {
            set { _SecurityMgr = value; }
        }

        public IAlarmMgmtServiceDAO AlarmMgrDAO
        {
            set { _AlarmMgrDAO = value; }
        }

        #region IAlarmManager Members

        public EventProcessingUnit<AlarmData_T> RegisterAlarmEventHandler(EventConsumerHandler<AlarmData_T> handler, string name)
        {
            return RegisterAlarmEventHandler(handler, name, 1, true);
        }


        public EventProcessingUnit<AlarmData_T> RegisterAlarmEventHandler(EventConsumerHandler<AlarmData_T> h, string name, int threadPoolSize, bool startImmediatlely)
        {
            EventProcessingUnit<AlarmData_T> eventProcessingUnit = null;
            // A handler that is already in the map is left as it is, and null is returned instead
            // of its existing unit.
            if (!HandlerMap.ContainsKey(h))
            {
                eventProcessingUnit = new EventProcessingUnit<AlarmData_T>(h, threadPoolSize, name);
                HandlerMap.Add(h, eventProcessingUnit);

                // Without this call the unit is still in the map, so ProcessMessage passes it
                // alarms as well.
                if (startImmediatlely)
                {
                    eventProcessingUnit.Start();
                }
            }
            return eventProcessingUnit;
        }


        public bool UnregisterAlarmEventHandler(EventConsumerHandler<AlarmData_T> h)
        {
            // Disposes the unit before removing its entry. A handler that is not registered makes
            // this indexer throw KeyNotFoundException, so false is returned only if another thread
            // removes the entry between these two steps.
            HandlerMap[h].Dispose();
            if (HandlerMap.Remove(h))
            {
                Trace.WriteLine("UnregisterAlarmEventHandler OK. ");
                return true;
            }
            return false;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Handler units are disposed before the polling loop is stopped. Any exception is only
        /// written to debug output.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Setting Stopping wakes a waiting poller at once and ends its loop; a poll
                // already running finishes first, and the disposed units remain in HandlerMap.
                foreach (EventProcessingUnit<AlarmData_T> epu in HandlerMap.Values)
                {
                    epu.Dispose();
                }
                Stopping.Set();
            }
            catch (Exception e)
            {   System.Diagnostics.Debug.WriteLine(e.Message);
            }
        }

        #endregion


        #region AlarmServer Implementation
        public void ProcessMessage(AlarmData_T alarmInfor)
        {
            try
            {
                // Delivers to each unit in turn; an exception from one unit is logged at Debug and
                // skips the remaining units for that alarm only.
                foreach (EventProcessingUnit<AlarmData_T> epu in HandlerMap.Values)
                {
                    epu.ProcessEvent(alarmInfor);
                }
    
            }
            catch (Exception ex)
            {
                logger.Debug(ex.Message);
            }
        }
        #endregion

        #region IAlarmManager Members

        public IList<AlarmData_T> GetAllActiveAlarms(string ne)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public IList<AlarmData_T> GetAllActiveAlarms(string ne, AlarmServerity_T serverity)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region 提供给IMMis界面的方法
        public bool AlarmAck(string AlarmNumber)
        {
            try
            {
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool AlarmClear(string AlarmNumber)
        {
            try
            {
                return true;
            }
            catch
            {
                return false;
            }
        }

        public string GetDppEntity()
        {
            return "";
        }

        
        public bool SendSMS(string sContent, string TelePhone)
        {          
            return true;
        }
        #endregion
    }
}
