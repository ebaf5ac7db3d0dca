using System;
using Entities;
using Spring.Context.Support;

namespace AlarmMgmtService
{
    /// <summary>
    /// Starts the alarm manager wired in Config/Objects.xml, prints each alarm it delivers and
    /// stops on Enter.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            AlarmManagerImpl manager = (AlarmManagerImpl)ContextRegistry.GetContext().GetObject("AlarmManagerBean");
            manager.InitMessage();
            manager.RegisterAlarmEventHandler(delegate(AlarmData_T alarm)
            {
                Console.WriteLine("{0} {1} {2} {3} {4} {5}", alarm.AlarmNumber, alarm.AlarmLevel,
                    alarm.AlarmType.Description, alarm.Vendor.Description, alarm.Territory_Name, alarm.AlarmText);
            }, "Console");
            Console.WriteLine("Alarm service started; press Enter to stop.");
            Console.ReadLine();
            manager.Dispose();
        }
    }
}
