using System.Collections.Generic;
using Utility.EventMgmt;
using Entities;


namespace AlarmMgmtService
{
    /// <summary>
    /// Entry point for alarm consumers: register handlers, and use operator actions.
    /// </summary>
    public interface IAlarmManager
    {       
        /// <summary>
        /// 查询指定网元的告警信息
        /// </summary>
        /// <param name="ne"></param>
        /// <returns></returns>
        IList<AlarmData_T> GetAllActiveAlarms(string ne);
        /// <summary>
        /// Filtered variant of the query above. It also throws in this implementation.
        /// </summary>
        IList<AlarmData_T> GetAllActiveAlarms(string ne, AlarmServerity_T serverity);

        /// <summary>
        /// 注册告警请求对象
        /// </summary>
        /// <param name="handler">告警处理对象</param>
        /// <param name="name">告警对象名称</param>
        /// <param name="threadPoolSize">线程池大小</param>
        /// <param name="startImmediatlely">立即启动线程标识</param>
        /// <returns>当前告警请求对象</returns>
        EventProcessingUnit<AlarmData_T> RegisterAlarmEventHandler(EventConsumerHandler<AlarmData_T> handler, string name, int threadPoolSize, bool startImmediatlely);
        /// <summary>
        /// Registers with a pool size of 1 and starts at once.
        /// </summary>
        EventProcessingUnit<AlarmData_T> RegisterAlarmEventHandler(EventConsumerHandler<AlarmData_T> handler, string name);
        /// <summary>
        /// 取消注册告警请求对象
        /// </summary>
        /// <param name="h">告警处理对象</param>
        /// <returns>是否成功</returns>
        bool UnregisterAlarmEventHandler(EventConsumerHandler<AlarmData_T> h);

        #region 提供给IUMIS界面使用的方法
        /// <summary>
        /// 告警确认
        /// </summary>
        /// <param name="AlarmNumber">告警流水号</param>
        /// <returns></returns>
        bool AlarmAck(string AlarmNumber);

        /// <summary>
        /// 告警清除
        /// </summary>
        /// <param name="AlarmNumber">告警流水号</param>
        /// <returns></returns>
        bool AlarmClear(string AlarmNumber);

        /// <summary>
        /// 获取和DPP通讯实体
        /// </summary>
        /// <returns></returns>
        string GetDppEntity();

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="sContent">短信内容</param>
        /// <param name="TelePhone">移动电话</param>
        /// <returns></returns>
        bool SendSMS(string sContent, string TelePhone);
        #endregion
    }


}
