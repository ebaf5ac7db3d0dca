/*
 * Integration tests against a local PostgreSQL database and the objects from Config/Objects.xml: a
 * class fixture fills the lookup tables, most tests use the one manager and DAO cached in the
 * context, two build their own AlarmManagerImpl to test polling and delivery, and one runs the
 * built service as a separate process. Parallel runs are turned off for the assembly because the
 * tests share tables and that one manager, and each test empties alarminfo when it needs to. The
 * fixture's Dispose stops the shared manager after the class has run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Entities;
using Npgsql;
using Spring.Context;
using Spring.Context.Support;
using Utility.EventMgmt;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlarmMgmtService.Tests
{
    /// <summary>
    /// The database that db/start makes. The lookup tables are filled once, before any alarm is
    /// read, since DataHelper keeps the first maps it loads.
    /// </summary>
    public class Database : IDisposable
    {
        /// <summary>
        /// Runs once before the class's tests; the tables are emptied first so rows left from an
        /// earlier run add no keys to the lookup maps.
        /// </summary>
        public Database()
        {
            Exec("delete from alarminfo; delete from xtbm; delete from province; delete from territory");
            // Four codes go in, but the lookup test expects only ZY0801 and ZY0802 in the vendor
            // map, so the other two check which codes the map leaves out.
            Exec("insert into xtbm values ($1, $2), ($3, $4), ($5, $6), ($7, $8)",
                "ZY0801", "Vendor One", "ZY0802", "Vendor Two", "ZY08001", "Long", "ZY0901", "Other");
            Exec("insert into province values ($1, $2), ($3, $4)", 1, "North", 2, "South");
            // $1 is used twice, which gives province 1 the territories 101 and 102 and province 2
            // only 201, as the province test expects.
            Exec("insert into territory values ($1, $2, $3), ($1, $4, $5), ($6, $7, $8)",
                1, 101, "Territory 101", 102, "Territory 102", 2, 201, "Territory 201");
        }

        /// <summary>
        /// Each call opens its own connection; the values become unnamed parameters matched in
        /// order to $1, $2 and so on, so a placeholder can repeat without a second value.
        /// </summary>
        public static void Exec(string sql, params object[] values)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection("Host=localhost;Port=5432;Database=alarmdb;Username=postgres"))
            {
                connection.Open();
                NpgsqlCommand command = new NpgsqlCommand(sql, connection);
                foreach (object value in values) command.Parameters.Add(new NpgsqlParameter { Value = value });
                command.ExecuteNonQuery();
            }
        }

        public static void InsertAlarm(string number, string type, string level, DateTime lastStart, string vendor, int territory)
        {
            // $3 and $4 appear twice, so original_type and original_level get the same codes as
            // alarmtype and alarmlevel; iscleared is passed as a short, which the window test
            // reads back as true.
            Exec("insert into alarminfo (alarmnumber, objclass, alarmtype, alarmlevel, original_type, original_level, laststarttime, vendorid, territory_id, iscleared)" +
                " values ($1, $2, $3, $4, $3, $4, $5, $6, $7, $8)", number, "ne", type, level, lastStart, vendor, territory, (short)1);
        }

        /// <summary>
        /// Stops the shared manager, since a test starts its polling and handlers may still be
        /// registered.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)ContextRegistry.GetContext().GetObject("AlarmManagerBean")).Dispose();
        }
    }

    public class AlarmServiceTests : IClassFixture<Database>
    {
        /// <summary>
        /// A fixed time for windows and the fake DAO, so these assertions do not depend on the
        /// clock.
        /// </summary>
        private static readonly DateTime Ten = new DateTime(2026, 1, 1, 10, 0, 0);
        private readonly IApplicationContext Context = ContextRegistry.GetContext();

        /// <summary>
        /// Reads the context each time but gets the same cached object, so every test here works on
        /// one manager.
        /// </summary>
        private AlarmManagerImpl Manager
        {
            get { return (AlarmManagerImpl)Context.GetObject("AlarmManagerBean"); }
        }

        private IAlarmMgmtServiceDAO Dao
        {
            get { return (IAlarmMgmtServiceDAO)Context.GetObject("AlarmMgmtServiceDAOBean"); }
        }

        [Fact]
        public void PolledAlarmReachesTheHandlerWithItsLabels()
        {
            Database.Exec("delete from alarminfo");
            // Makes the newest stored alarm an hour old when polling starts.
            Database.InsertAlarm("old", "EQUIPMENT", "major", DateTime.Now.AddHours(-1), "ZY0801", 101);
            BlockingCollection<AlarmData_T> got = new BlockingCollection<AlarmData_T>();
            EventConsumerHandler<AlarmData_T> handler = got.Add;
            Manager.InitMessage();
            Manager.RegisterAlarmEventHandler(handler, "poll");
            // Stored more than one interval after the newest old alarm, and before the first poll.
            Database.InsertAlarm("P1", "EQUIPMENT", "major", DateTime.Now, "ZY0801", 101);
            AlarmData_T alarm;
            bool delivered;
            // Skips any other alarm the poll hands on and stops at P1, or after 12 seconds with
            // nothing new; delivered is false only on that timeout.
            while ((delivered = got.TryTake(out alarm, 12000)) && alarm.AlarmNumber != "P1") { }
            Manager.UnregisterAlarmEventHandler(handler);

            Assert.True(delivered);
            // Checks that codes came out as labels: the type label for EQUIPMENT, major as MAJOR,
            // and the vendor and territory names from the fixture.
            Assert.Equal(("P1", AlarmServerity_T.MAJOR, "设备告警", "Vendor One", "Territory 101"),
                (alarm.AlarmNumber, alarm.AlarmLevel, alarm.AlarmType.Description, alarm.Vendor.Description, alarm.Territory_Name));
        }

        [Fact]
        public void HandlerRegistersOnceStartsWhenToldAndStopsWhenUnregistered()
        {
            BlockingCollection<AlarmData_T> first = new BlockingCollection<AlarmData_T>();
            BlockingCollection<AlarmData_T> later = new BlockingCollection<AlarmData_T>();
            EventConsumerHandler<AlarmData_T> firstHandler = first.Add, laterHandler = later.Add;
            AlarmData_T alarm = new AlarmData_T(), taken;

            Assert.NotNull(Manager.RegisterAlarmEventHandler(firstHandler, "first"));
            // A handler already registered gives null rather than a second unit.
            Assert.Null(Manager.RegisterAlarmEventHandler(firstHandler, "again"));
            // One thread and false give a unit that is not started, so the alarm queued to it
            // waits for unit.Start below.
            EventProcessingUnit<AlarmData_T> unit = Manager.RegisterAlarmEventHandler(laterHandler, "later", 1, false);
            Manager.ProcessMessage(alarm);
            Assert.True(first.TryTake(out taken, 2000) && taken == alarm);
            // Nothing arrives within 300 ms because the unit has no workers yet.
            Assert.False(later.TryTake(out taken, 300));
            unit.Start();
            Assert.True(later.TryTake(out taken, 2000) && taken == alarm);

            // Unregister gives true for a registered handler; once both are gone, ProcessMessage
            // must reach neither collection.
            Assert.True(Manager.UnregisterAlarmEventHandler(firstHandler));
            Manager.UnregisterAlarmEventHandler(laterHandler);
            Manager.ProcessMessage(alarm);
            // The first take already waited 300 ms, so the second does not wait.
            Assert.False(first.TryTake(out taken, 300) || later.TryTake(out taken, 0));
        }

        [Fact]
        public void FailedPollKeepsItsWindowForTheNextPoll()
        {
            // Returns null on its first poll and an empty list afterwards, and always reports Ten
            // as the newest time.
            FailingOnceDao dao = new FailingOnceDao();
            AlarmManagerImpl manager = new AlarmManagerImpl();
            manager.AlarmMgrDAO = dao;
            manager.RegisterAlarmEventHandler(delegate(AlarmData_T a) { }, "failing");
            manager.InitMessage();
            // Waits up to 15 seconds for two polls, so the poll interval must be shorter than that
            // for the assertion to see both starts.
            SpinWait.SpinUntil(() => dao.Starts.Count >= 2, 15000);
            manager.Dispose();

            // Both polls start at Ten: the failed first poll did not move the window, so its
            // alarms would be read again. Take(2) ignores any later polls.
            Assert.Equal(new[] { Ten, Ten }, dao.Starts.Take(2));
        }

        [Fact]
        public void HandlersChangingDuringDeliveryLoseNoAlarmForTheOthers()
        {
            AlarmManagerImpl manager = new AlarmManagerImpl();
            // Its unit is never started, so it only exercises adding and removing while alarms are
            // handed on.
            EventConsumerHandler<AlarmData_T> churning = delegate(AlarmData_T a) { };
            int count = 0;
            manager.RegisterAlarmEventHandler(churning, "churning", 1, false);
            manager.RegisterAlarmEventHandler(delegate(AlarmData_T a) { Interlocked.Increment(ref count); }, "steady");
            bool done = false;
            // Unregisters and re-registers the churning handler as fast as it can, changing the
            // handler set while the loop below calls ProcessMessage.
            Thread churn = new Thread(() =>
            {
                while (!Volatile.Read(ref done))
                {
                    manager.UnregisterAlarmEventHandler(churning);
                    manager.RegisterAlarmEventHandler(churning, "churning", 1, false);
                }
            });
            churn.Start();
            for (int i = 0; i < 100000; i++) manager.ProcessMessage(new AlarmData_T());
            Volatile.Write(ref done, true);
            churn.Join();
            // Delivery is asynchronous, so the test waits up to 5 seconds for the count before
            // stopping the manager.
            SpinWait.SpinUntil(() => Volatile.Read(ref count) >= 100000, 5000);
            manager.Dispose();

            // Exactly 100000: one lost alarm, or one delivered twice to the steady handler, fails
            // the test.
            Assert.Equal(100000, count);
        }

        private class FailingOnceDao : IAlarmMgmtServiceDAO
        {
            public readonly ConcurrentQueue<DateTime> Starts = new ConcurrentQueue<DateTime>();

            public IList<AlarmData_T> GetRecentAlarmData(DateTime dtStart, DateTime dtEnd)
            {
                Starts.Enqueue(dtStart);
                // Starts.Count is read after enqueueing, so the first call sees 1 and returns null
                // as a failed poll.
                return Starts.Count == 1 ? null : new List<AlarmData_T>();
            }

            public DateTime GetAlarmLastDateTime()
            {
                return Ten;
            }
        }

        [Fact]
        public void PoolOfThreadsHandsOnEveryAlarmOnce()
        {
            ConcurrentQueue<string> got = new ConcurrentQueue<string>();
            EventConsumerHandler<AlarmData_T> handler = delegate(AlarmData_T a) { got.Enqueue(a.AlarmNumber); };
            string[] numbers = Enumerable.Range(0, 200).Select(i => "pool" + i).ToArray();

            // Four threads take from one queue, so alarms reach the handler in any order, and the
            // comparison sorts both sides.
            Manager.RegisterAlarmEventHandler(handler, "pool", 4, true);
            foreach (string number in numbers) Manager.ProcessMessage(new AlarmData_T { AlarmNumber = number });
            SpinWait.SpinUntil(() => got.Count >= numbers.Length, 5000);
            // After the count is reached, a short wait lets any duplicate delivery show up as an
            // extra entry.
            Thread.Sleep(200);
            Manager.UnregisterAlarmEventHandler(handler);

            // The prefix filter leaves out other alarms the shared manager may hand to this
            // handler, such as ones its polling delivers.
            Assert.Equal(numbers.OrderBy(n => n), got.Where(n => n.StartsWith("pool")).OrderBy(n => n));
        }

        [Fact]
        public void WindowGivesItsAlarmsNewestFirstWithLabelsOrRawCodes()
        {
            Database.Exec("delete from alarminfo");
            // Four alarms around the window from Ten to five seconds later: one a second before
            // it, one at each end, one a second after it.
            Database.InsertAlarm("before", "EQUIPMENT", "major", Ten.AddSeconds(-1), "ZY0801", 101);
            Database.InsertAlarm("start", "EQUIPMENT", "critical", Ten, "ZY0802", 201);
            // Unknown type, level, vendor and territory codes, to see what stands in for a missing
            // label.
            Database.InsertAlarm("end", "nonsense", "nonsense", Ten.AddSeconds(5), "ZY0899", 999);
            Database.InsertAlarm("after", "EQUIPMENT", "major", Ten.AddSeconds(6), "ZY0801", 101);

            IList<AlarmData_T> alarms = Dao.GetRecentAlarmData(Ten, Ten.AddSeconds(5));

            // Both ends are included, the two outer alarms are left out, and rows come newest
            // first.
            Assert.Equal(new[] { "end", "start" }, alarms.Select(a => a.AlarmNumber));
            AlarmData_T unknown = alarms[0], known = alarms[1];
            Assert.Equal(("设备告警", AlarmServerity_T.CRITICAL, "紧急告警", "Vendor Two", "Territory 201"),
                (known.AlarmType.Description, known.AlarmLevel, known.Original_Level, known.Vendor.Description, known.Territory_Name));
            // With no label, vendor and territory fall back to the raw code and the id as text,
            // and the level to INDETERMINATE.
            Assert.Equal(("其他告警", AlarmServerity_T.INDETERMINATE, "其他", "ZY0899", "999"),
                (unknown.AlarmType.Description, unknown.AlarmLevel, unknown.Original_Level, unknown.Vendor.Description, unknown.Territory_Name));
            // Null clear columns read as DateTime.MinValue and null, the defaults DataReaderHelper
            // gives.
            Assert.Equal((Ten, true, DateTime.MinValue, null), (known.LastStartTime, known.IsCleared, known.ClearTime, known.ClearPerson));
        }

        [Fact]
        public void WindowReadsARowWithoutClassTypeOrLevelWithDefaultLabels()
        {
            Database.Exec("delete from alarminfo");
            // Only the number and time are set; every other column is null.
            Database.Exec("insert into alarminfo (alarmnumber, laststarttime) values ($1, $2)", "bare", Ten);

            // A window whose start and end are both Ten still includes a row at Ten.
            AlarmData_T alarm = Dao.GetRecentAlarmData(Ten, Ten).Single();
            // A null class stays null, while null type and level codes get the same fallback
            // labels as unknown ones.
            Assert.Equal(("bare", null, "其他告警", AlarmServerity_T.INDETERMINATE, "其他告警", "其他"),
                (alarm.AlarmNumber, alarm.ObjClass, alarm.AlarmType.Description, alarm.AlarmLevel, alarm.Original_Type_Description, alarm.Original_Level));
        }

        [Fact]
        public void LastAlarmTimeIsTheNewestOrNowWhenThereIsNone()
        {
            Database.Exec("delete from alarminfo");
            DateTime before = DateTime.Now;
            // With no alarms the DAO gives the current time, checked between two clock reads
            // around the call.
            Assert.InRange(Dao.GetAlarmLastDateTime(), before, DateTime.Now);

            Database.InsertAlarm("old", "EQUIPMENT", "major", Ten, "ZY0801", 101);
            Database.InsertAlarm("new", "EQUIPMENT", "major", Ten.AddHours(1), "ZY0801", 101);
            // Otherwise it gives the newest of the stored last start times.
            Assert.Equal(Ten.AddHours(1), Dao.GetAlarmLastDateTime());
        }

        [Fact]
        public void LookupsHoldVendorCodesTerritoriesAndProvincesWithTheirOwnTerritories()
        {
            ICommonDBDataDAO dao = (ICommonDBDataDAO)Context.GetObject("AlarmMgmtCommonDAOBean");

            Assert.Equal(new[] { "ZY0801", "ZY0802" }, dao.GetVendorMap().Keys.OrderBy(k => k));
            // Territory ids are string keys in the territory map but int keys in the province
            // dictionary.
            Assert.Equal(new[] { "101", "102", "201" }, dao.GetTerritoryMap().Keys.OrderBy(k => k));
            Assert.Equal("Territory 102", dao.GetTerritoryMap()["102"].TERRITORY_NAME);
            Dictionary<int, Province_T> provinces = dao.GetAllProvince();
            // Each province lists only the territories that carry its own id.
            Assert.Equal(new[] { 101, 102 }, provinces[1].TerritoryList.Select(t => t.TERRITORY_ID).OrderBy(i => i));
            Assert.Equal(new[] { 201 }, provinces[2].TerritoryList.Select(t => t.TERRITORY_ID));
        }

        [Fact]
        public void EnterStopsTheServiceAtOnce()
        {
            // Runs the built service from the test's working directory, which must hold
            // AlarmMgmtService.dll and Config/Objects.xml.
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "AlarmMgmtService.dll");
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            using (Process service = Process.Start(start))
            {
                // Reading the startup line first ensures the manager was built and started before
                // Enter is sent.
                Assert.StartsWith("Alarm service started", service.StandardOutput.ReadLine());
                service.StandardInput.WriteLine();
                // The service must exit within 3 seconds, which needs its threads not to keep the
                // process alive; killing it otherwise keeps a stuck process from outliving the
                // test.
                bool stopped = service.WaitForExit(3000);
                if (!stopped) service.Kill();
                Assert.True(stopped);
            }
        }
    }
}
