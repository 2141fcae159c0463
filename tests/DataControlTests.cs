/*
 * Checks that the data layer stores and returns tasks, appointments, metadata, tags,
 * shared-account display flags and the restore lists. Each test takes the connection held by the
 * controller from the factory instead of opening its own. It writes rows with IDs offset from
 * BaseID, reads them back through the list and lookup methods, and removes them again. Two tests
 * put their removals in finally blocks so that a failed assertion still removes the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Logic;
using seltaRenInterface;
using seltaRenInterface.Data;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DataControl as LogicControl uses it: the one connection LogicControl holds. The database is
    /// shared with the other tests, so these use IDs far above the others' and remove what they add.
    /// </summary>
    public class DataControlTests
    {
        /// <summary>
        /// Offsets run from BaseID to BaseID + 7, and each task or appointment offset is used by
        /// only one test, so tests in this class also stay apart from each other.
        /// </summary>
        private const int BaseID = 900000;
        private readonly IDataControl data;

        public DataControlTests()
        {
            TestEnvironment.Init();
            // GetDataControl returns the connection the shared controller already holds, so these
            // writes go through the same connection the controller uses.
            data = LogicControlFactory.GetLogicControl().GetDataControl();
        }

        /// <summary>
        /// Only ID, parent, position and tag vary, so callers can place the task under a root or
        /// link it to a tag; HIGH priority is asserted after the round trip.
        /// </summary>
        private static Task NewTask(int id, int parent, int position, int tag)
        {
            return new Task(id, new DateTime(2026, 3, 4, 10, 0, 0), DateTime.MinValue, false,
                PriorityType.HIGH, "task " + id, "description", parent, position, tag);
        }

        /// <summary>
        /// Every appointment lasts one hour and carries WEEKLY and TEN_MINUTES, which the read-back
        /// then expects.
        /// </summary>
        private static Appointment NewAppointment(int id, DateTime start)
        {
            return new Appointment(id, start, start.AddHours(1), "appointment " + id, "description",
                "room", WarningType.TEN_MINUTES, RepeatType.WEEKLY);
        }

        [Fact]
        public void TaskIsAddedUpdatedAndRemoved()
        {
            // The done flag, finish time, due date and title all change after AddTask, so the
            // reads check that UpdateTask saves changes and not only the first insert.
            Task task = NewTask(BaseID, 0, 0, 0);
            data.AddTask(task);
            task.IsDone = true;
            task.FinishTime = new DateTime(2026, 3, 5, 8, 30, 0);
            task.DueDate = new DateTime(2026, 3, 6);
            task.Title = "renamed";
            data.UpdateTask(task);

            // Single fails on zero or several matches, so this also checks that the update did not
            // add a second row.
            ITask read = data.GetAllTasks().Single(t => t.ID == BaseID);
            Assert.True(read.IsDone);
            Assert.Equal(task.FinishTime, read.FinishTime);
            Assert.Equal(task.DueDate, read.DueDate);
            Assert.Equal("renamed", read.Title);
            Assert.Equal(PriorityType.HIGH, read.Priority);
            // HashCode is never touched between add and update, so it must come back exactly as
            // created.
            Assert.Equal(task.HashCode, read.HashCode);

            data.RemoveTask(task);
            Assert.DoesNotContain(data.GetAllTasks(), t => t.ID == BaseID);
        }

        [Fact]
        public void AppointmentsAreReadAllByDayAndByMonth()
        {
            // The two appointments are ten days apart in one month: the day query on the first
            // start must return only the first, and the month query must return both.
            Appointment first = NewAppointment(BaseID + 1, new DateTime(2031, 5, 10, 9, 0, 0));
            Appointment second = NewAppointment(BaseID + 2, new DateTime(2031, 5, 20, 9, 0, 0));
            data.AddAppointment(first);
            data.AddAppointment(second);
            try
            {
                IAppointment read = data.GetAllAppointments().Single(a => a.ID == first.ID);
                Assert.Equal(RepeatType.WEEKLY, read.Repeat);
                Assert.Equal(WarningType.TEN_MINUTES, read.Warning);
                Assert.Equal(first.EndTime, read.EndTime);
                Assert.Equal(new[] { first.ID }, data.GetAppointmentsByDay(first.StartTime).Select(a => a.ID));
                // The month query's order is not part of what is checked, so the IDs are sorted
                // before comparing.
                Assert.Equal(new[] { first.ID, second.ID },
                    data.GetAppointmentsByMonth(first.StartTime).Select(a => a.ID).OrderBy(id => id));
            }
            finally
            {
                data.RemoveAppointment(first);
                data.RemoveAppointment(second);
            }
        }

        [Fact]
        public void MetaDataRoundTrips()
        {
            // Writing the same key twice checks that SetMetaData replaces the value rather than
            // keeping the first. The key carries the class name so it stays apart from other keys.
            data.SetMetaData("DataControlTests.key", "one");
            data.SetMetaData("DataControlTests.key", "two");
            string value;
            data.GetMetaData("DataControlTests.key", out value);
            Assert.Equal("two", value);
        }

        [Fact]
        public void RemovedTagMovesItsItemsToTheDefaultTag()
        {
            data.AddTagType(BaseID, "work");
            data.UpdateTagType(BaseID, "office");
            Assert.Equal("office", data.GetTagDict()[BaseID]);
            Assert.Equal(seltaRenConstant.DefaultTagLabel, data.GetTagDict()[seltaRenConstant.DefaultTagID]);

            // The task points at the new tag, so removing that tag must move the task to the
            // default tag rather than delete it or leave it on an ID that is gone.
            Task task = NewTask(BaseID + 3, 0, 0, BaseID);
            data.AddTask(task);
            data.RemoveTagType(BaseID);

            Assert.False(data.GetTagDict().ContainsKey(BaseID));
            Assert.Equal(seltaRenConstant.DefaultTagID, data.GetAllTasks().Single(t => t.ID == task.ID).Tag);
            data.RemoveTask(task);
        }

        [Fact]
        public void SharedAccountDisplayRoundTrips()
        {
            // The current flags are saved and written back before any assertion runs, so a failed
            // check cannot leave this test's flags behind.
            Dictionary<string, bool> before = data.GetSharedAccountDisplay();
            data.SetAccountDisplay(new Dictionary<string, bool> { { "friend@example.com", false }, { "default", true } });
            Dictionary<string, bool> read = data.GetSharedAccountDisplay();
            data.SetAccountDisplay(before);

            Assert.False(read["friend@example.com"]);
            Assert.True(read["default"]);
        }

        [Fact]
        public void RestoredTaskTreeComesBackAsOneRootAndAppointmentsInOrder()
        {
            // The son's parent is the root's ID. After both are restored, the root is expected
            // back as one entry with the son in its SonList, not as two separate entries.
            Task root = NewTask(BaseID + 4, 0, 0, 0);
            Task son = NewTask(BaseID + 5, root.ID, 0, 0);
            root.TagLabel = son.TagLabel = "default";
            data.AddRestoredTask(root, 70);
            data.AddRestoredTask(son, 70);
            Appointment later = NewAppointment(BaseID + 6, new DateTime(2031, 1, 1, 9, 0, 0));
            Appointment earlier = NewAppointment(BaseID + 7, new DateTime(2031, 1, 2, 9, 0, 0));
            // The appointment added with 81 starts a day before the one added with 80, yet it is
            // expected later in the list. The order therefore follows that second argument, not
            // the start time.
            data.AddRestoredAppointment(later, 81);
            data.AddRestoredAppointment(earlier, 80);
            try
            {
                int maxID;
                ITask restored = data.GetAllRestoredTasks(out maxID).Single(t => t.ID == root.ID);
                Assert.Equal(new[] { son.ID }, restored.SonList.Select(t => t.ID));
                // maxID must cover at least the highest restored ID. The same variable then
                // receives the appointment maximum.
                Assert.True(maxID >= son.ID);

                List<int> order = data.GetAllRestoredAppointments(out maxID).Select(a => a.ID).ToList();
                Assert.True(order.IndexOf(earlier.ID) < order.IndexOf(later.ID));
            }
            finally
            {
                // The son is removed before its root.
                data.RemoveRestoredTask(son);
                data.RemoveRestoredTask(root);
                data.RemoveRestoredAppointment(later);
                data.RemoveRestoredAppointment(earlier);
            }
        }
    }
}
