using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Logic;
using seltaRenInterface;
using seltaRenInterface.Data;
using seltaRenInterface.Logic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// LogicControl as every window reaches it: through LogicControlFactory, over the real
    /// DataControl. The controller is shared by the whole run, so each test works on its own
    /// tasks, days and names.
    /// </summary>
    public class LogicControlTests
    {
        private readonly ILogicControl logic;

        public LogicControlTests()
        {
            TestEnvironment.Init();
            logic = LogicControlFactory.GetLogicControl();
        }

        /// <summary>
        /// Reads what a new LogicControl loads from the database, then lets its connection go, so
        /// that the shared controller can write again.
        /// </summary>
        private static T Reloaded<T>(Func<ILogicControl, T> read)
        {
            T result = ReadFromNewControl(read);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static T ReadFromNewControl<T>(Func<ILogicControl, T> read)
        {
            return read(new LogicControl());
        }

        private ITask AddTask(string title, int parentID)
        {
            return logic.AddTask(new DateTime(2040, 1, 1), PriorityType.NORMAL, title, "", parentID, -1, 0);
        }

        private IAppointment AddAppointment(DateTime start, string title, RepeatType repeat)
        {
            return logic.AddAppointment(start, start.AddHours(1), title, "", "room", repeat,
                WarningType.FIVE_MINUTES, 0);
        }

        [Fact]
        public void TaskTreeAddsMovesAndKeepsItsStateOnDisk()
        {
            ITask parent = AddTask("tree parent", 0);
            ITask first = AddTask("tree first", parent.ID);
            ITask second = AddTask("tree second", parent.ID);
            logic.MovePosition(second.ID, 0);
            logic.EditTask(first.ID, new DateTime(2040, 2, 2), PriorityType.HIGH, "tree first edited", "more", 0);

            Assert.Equal(new[] { second.ID, first.ID }, parent.SonList.Select(t => t.ID));

            ITask parentAgain = Reloaded(reloaded => reloaded.GetTaskByID(parent.ID));
            Assert.Equal(new[] { second.ID, first.ID }, parentAgain.SonList.Select(t => t.ID));
            ITask firstAgain = parentAgain.SonList[1];
            Assert.Equal("tree first edited", firstAgain.Title);
            Assert.Equal(PriorityType.HIGH, firstAgain.Priority);
            Assert.Equal(new DateTime(2040, 2, 2), firstAgain.DueDate);
        }

        [Fact]
        public void DoneTaskSinksMarksItsSubtreeAndUndoneReopensTheParent()
        {
            ITask parent = AddTask("done parent", 0);
            ITask done = AddTask("done first", parent.ID);
            ITask open = AddTask("done second", parent.ID);
            ITask son = AddTask("done son", done.ID);

            logic.SetDoneTask(done.ID, true);
            Assert.Equal(new[] { open.ID, done.ID }, parent.SonList.Select(t => t.ID));
            Assert.True(son.IsDone);

            ITask doneOnDisk = Reloaded(reloaded => reloaded.GetTaskByID(done.ID));
            Assert.True(doneOnDisk.IsDone);
            Assert.NotEqual(default(DateTime), doneOnDisk.FinishTime);

            logic.SetDoneTask(parent.ID, true);
            logic.SetDoneTask(son.ID, false);
            Assert.False(done.IsDone);
            Assert.False(parent.IsDone);
            Assert.True(open.IsDone);
        }

        [Fact]
        public void RemovedSubtreeIsRestoredUnderItsOldIDs()
        {
            ITask root = AddTask("restore root", 0);
            ITask son = AddTask("restore son", root.ID);
            logic.RemoveTask(root.ID);
            Assert.Null(logic.GetTaskByID(son.ID));
            Assert.True(logic.IsRestoreTaskEnabled());

            // As the task panel restores: the last deleted root, then its sons, under their IDs.
            ITask restored = logic.GetLastRestoredTask();
            Assert.Equal(root.ID, restored.ID);
            logic.AddTask(restored.DueDate, restored.Priority, restored.Title, restored.Description,
                restored.ParentID, restored.Position, logic.UpdateRestoredTag(restored.TagLabel), restored.ID);
            foreach (ITask restoredSon in restored.SonList)
            {
                logic.AddTask(restoredSon.DueDate, restoredSon.Priority, restoredSon.Title, restoredSon.Description,
                    restoredSon.ParentID, restoredSon.Position, restoredSon.Tag, restoredSon.ID);
            }
            logic.DeleteTaskFromRestoreList(restored);

            Assert.Equal(new[] { son.ID }, logic.GetTaskByID(root.ID).SonList.Select(t => t.ID));
        }

        [Fact]
        public void AppointmentValidityRules()
        {
            DateTime day = new DateTime(2041, 3, 3, 10, 0, 0);
            IAppointment app = AddAppointment(day, "standup", RepeatType.ONCE);
            string message;

            Assert.False(logic.IsAppointmentValid(day, day.AddDays(1), out message));
            Assert.Equal("The date of StartTime/EndTime not match", message);
            Assert.False(logic.IsAppointmentValid(day.AddHours(3), day.AddHours(3), out message));
            Assert.Equal("StartTime should be strictly smaller than EndTime", message);
            Assert.False(logic.IsAppointmentValid(day.AddMinutes(30), day.AddHours(2), out message));
            Assert.Equal("Your appointment overlaps with standup", message);
            Assert.True(logic.IsAppointmentValid(day.AddHours(1), day.AddHours(2), out message));

            Assert.True(logic.IsEditAppointmentValid(app.ID, day.AddMinutes(30), day.AddHours(1), out message));
            logic.EditAppointment(app.ID, day.AddHours(2), day.AddHours(3), "moved", "", "", RepeatType.ONCE, WarningType.NONE, 0);
            Assert.True(logic.IsAppointmentValid(day, day.AddHours(1), out message));
        }

        [Fact]
        public void RepeatsAndDayStates()
        {
            DateTime start = new DateTime(2042, 1, 31, 9, 0, 0);
            AddAppointment(start, "daily", RepeatType.DAILY);
            AddAppointment(start.AddHours(2), "weekly", RepeatType.WEEKLY);
            AddAppointment(start.AddHours(4), "monthly", RepeatType.MONTHLY);
            logic.AddTask(new DateTime(2042, 2, 7), PriorityType.LOW, "due", "", 0, -1, 0);

            Func<DateTime, IEnumerable<string>> titles = d => logic.GetAppointmentsByDay(d).Select(a => a.Title).OrderBy(t => t);
            Assert.Empty(titles(start.AddDays(-1)));
            Assert.Equal(new[] { "daily" }, titles(start.AddDays(1)));
            Assert.Equal(new[] { "daily", "weekly" }, titles(start.AddDays(7)));
            Assert.Equal(new[] { "daily", "monthly" }, titles(new DateTime(2042, 3, 31)));

            Assert.Equal(DayState.NORMAL, logic.GetDayState(start.AddDays(-1)));
            Assert.Equal(DayState.APPOINTMENT, logic.GetDayState(start.AddDays(1)));
            Assert.Equal(DayState.DUEDATE_AND_APPOINTMENT, logic.GetDayState(new DateTime(2042, 2, 7)));
            logic.AddTask(new DateTime(2042, 1, 1), PriorityType.LOW, "due alone", "", 0, -1, 0);
            Assert.Equal(DayState.DUEDATE, logic.GetDayState(new DateTime(2042, 1, 1)));
        }

        [Fact]
        public void RemovedAppointmentIsRestoredAndMovesToATask()
        {
            DateTime day = new DateTime(2043, 5, 5, 9, 0, 0);
            IAppointment app = AddAppointment(day, "to restore", RepeatType.ONCE);
            logic.RemoveAppointment(app.ID);
            Assert.Empty(logic.GetAppointmentsByDay(day));
            Assert.True(logic.IsRestoreAppointmentEnabled());

            logic.RestoreLastAppointment();
            IAppointment restored = logic.GetAppointmentsByDay(day).Single();
            Assert.Equal("to restore", restored.Title);

            ITask task = logic.ChangeAppointmentToTask(restored);
            Assert.Empty(logic.GetAppointmentsByDay(day));
            Assert.Equal("to restore", logic.GetTaskByID(task.ID).Title);

            IAppointment back = logic.ChangeTaskToAppointment(task, day, day.AddHours(1), "room", WarningType.HALF_HOUR);
            Assert.Null(logic.GetTaskByID(task.ID));
            Assert.Equal(back.ID, logic.GetAppointmentsByDay(day).Single().ID);
        }

        [Fact]
        public void TagsAddRenameRemoveAndCount()
        {
            int id = logic.AddTagType("Errands");
            Assert.Equal(id, logic.AddTagType("errands"));
            ITask task = logic.AddTask(new DateTime(2044, 1, 1), PriorityType.LOW, "tagged", "", 0, -1, id);
            IAppointment app = logic.AddAppointment(new DateTime(2044, 1, 1, 9, 0, 0), new DateTime(2044, 1, 1, 10, 0, 0),
                "tagged", "", "", RepeatType.ONCE, WarningType.NONE, id);
            Assert.Single(logic.GetTaskListByTag(new List<int> { id }));
            Assert.Single(logic.GetAppointmentListByTag(new List<int> { id }));

            logic.UpdateTagType(id, "Chores");
            Assert.Equal("Chores", logic.TagMapping[id]);

            logic.RemoveTagType(id);
            Assert.False(logic.TagMapping.ContainsKey(id));
            Assert.Equal(seltaRenConstant.DefaultTagID, task.Tag);
            Assert.Equal(seltaRenConstant.DefaultTagID, app.Tag);
            Assert.Equal(seltaRenConstant.DefaultTagID, Reloaded(reloaded => reloaded.GetTaskByID(task.ID)).Tag);
        }
    }
}
