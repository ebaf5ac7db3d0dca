/*
 * Holds one alarm row as handed to handlers: AlarmLevel is an enum, while type and vendor are
 * nested objects whose Description carries the label. A date column that was never set reads as
 * DateTime.MinValue, as the window tests expect of ClearTime.
 */
using System;

namespace Entities
{
    /// <summary>
    /// One row of the alarm table, its codes turned into labels.
    /// </summary>
    public class AlarmData_T
    {
        /// <summary>
        /// Created with every row and exposed only through getters, so AlarmType and Vendor are
        /// never null and their properties are filled in place; a bare new AlarmData_T() needs no
        /// setup.
        /// </summary>
        private readonly AlarmType_T _AlarmType = new AlarmType_T();
        private readonly Vendor_T _Vendor = new Vendor_T();

        public string AlarmNumber { get; set; }
        public string AlarmSerial { get; set; }
        public string Ne_Id { get; set; }
        public string MiddleObject { get; set; }
        public string SmallObject { get; set; }
        public string AlarmObject { get; set; }
        public string ObjectFriendlyName { get; set; }
        public string ObjClass { get; set; }
        public string AlarmText { get; set; }
        public int AlarmCounter { get; set; }
        /// <summary>
        /// Unknown or missing level codes come out as INDETERMINATE, as the window tests expect.
        /// </summary>
        public AlarmServerity_T AlarmLevel { get; set; }
        public string AlarmCauseName { get; set; }
        public string Original_Type_Description { get; set; }
        public string Original_Level { get; set; }
        public string Original_Cause { get; set; }
        public string AlarmCauseText { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime LastStartTime { get; set; }
        public DateTime InsertTime { get; set; }
        public bool IsCleared { get; set; }
        public string ClearPerson { get; set; }
        public DateTime ClearTime { get; set; }
        public bool IsAcked { get; set; }
        public string AckPerson { get; set; }
        public DateTime AckTime { get; set; }
        public string AssignPerson { get; set; }
        public DateTime AssignTime { get; set; }
        public string Territory_Name { get; set; }

        public AlarmType_T AlarmType
        {
            get { return _AlarmType; }
        }

        public Vendor_T Vendor
        {
            get { return _Vendor; }
        }
    }
}
