/*
 * Drives the controller through the factory's shared instance: task trees, done state, restore
 * lists, appointment validity and repeats, tags, server sync and sharing, public event feeds
 * through a proxy, and locking between a sync thread and edits. Most checks look at the shared
 * controller's in-memory objects. To see what reached the database, Reloaded builds a second
 * LogicControl, reads through it, then forces a collection so its connection lets go before the
 * shared one writes again. Sync, share and event calls take a params object with a callback; Run
 * invokes them on the test thread and records what the callback reports.
 */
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
        /// <summary>
        /// The shared controller. It keeps state between tests, so each test uses its own titles,
        /// days and tag names.
        /// </summary>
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
            // The second controller is no longer referenced once ReadFromNewControl returns.
            // Collecting and waiting for finalizers is what the shared controller relies on to be
            // able to write again.
            T result = ReadFromNewControl(read);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return result;
        }

        /// <summary>
        /// NoInlining keeps the new controller inside this method's own frame, so no local in
        /// Reloaded still holds it when the collection runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static T ReadFromNewControl<T>(Func<ILogicControl, T> read)
        {
            return read(new LogicControl());
        }

        private ITask AddTask(string title, int parentID)
        {
            // A parentID of 0 adds the task at the top level. Children pass their parent's ID
            // instead.
            return logic.AddTask(new DateTime(2040, 1, 1), PriorityType.NORMAL, title, "", parentID, -1, 0);
        }

        private IAppointment AddAppointment(DateTime start, string title, RepeatType repeat)
        {
            // Each appointment lasts one hour with a FIVE_MINUTES warning and tag 0.
            return logic.AddAppointment(start, start.AddHours(1), title, "", "room", repeat,
                WarningType.FIVE_MINUTES, 0);
        }

        [Fact]
        public void TaskTreeAddsMovesAndKeepsItsStateOnDisk()
        {
            // MovePosition puts second at index 0, ahead of first, and then first is edited in
            // place.
            ITask parent = AddTask("tree parent", 0);
            ITask first = AddTask("tree first", parent.ID);
            ITask second = AddTask("tree second", parent.ID);
            logic.MovePosition(second.ID, 0);
            logic.EditTask(first.ID, new DateTime(2040, 2, 2), PriorityType.HIGH, "tree first edited", "more", 0);

            // The in-memory SonList must already show the new order.
            Assert.Equal(new[] { second.ID, first.ID }, parent.SonList.Select(t => t.ID));

            // Read through a second controller, the order and first's edited fields must match, so
            // both the move and the edit were saved.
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
            // Tree: parent with sons done and open, and done has its own son.
            ITask parent = AddTask("done parent", 0);
            ITask done = AddTask("done first", parent.ID);
            ITask open = AddTask("done second", parent.ID);
            ITask son = AddTask("done son", done.ID);

            // Marking done must move it after its open sibling and mark its son done too.
            logic.SetDoneTask(done.ID, true);
            Assert.Equal(new[] { open.ID, done.ID }, parent.SonList.Select(t => t.ID));
            Assert.True(son.IsDone);

            ITask doneOnDisk = Reloaded(reloaded => reloaded.GetTaskByID(done.ID));
            Assert.True(doneOnDisk.IsDone);
            // A done task read back must carry a finish time, not the default value.
            Assert.NotEqual(default(DateTime), doneOnDisk.FinishTime);

            // Marking parent done marks its whole subtree, open included. Undoing the grandson
            // must reopen done and parent but leave open done.
            logic.SetDoneTask(parent.ID, true);
            logic.SetDoneTask(son.ID, false);
            Assert.False(done.IsDone);
            Assert.False(parent.IsDone);
            Assert.True(open.IsDone);
        }

        [Fact]
        public void RemovedSubtreeIsRestoredUnderItsOldIDs()
        {
            // Removing the root removes its son as well, so the son lookup returns null.
            ITask root = AddTask("restore root", 0);
            ITask son = AddTask("restore son", root.ID);
            logic.RemoveTask(root.ID);
            Assert.Null(logic.GetTaskByID(son.ID));
            Assert.True(logic.IsRestoreTaskEnabled());

            // As the task panel restores: the last deleted root, then its sons, under their IDs.
            ITask restored = logic.GetLastRestoredTask();
            // The restore list returns the last deleted root with its sons nested in SonList.
            Assert.Equal(root.ID, restored.ID);
            // The root's tag comes back through UpdateRestoredTag from its label, while the sons
            // reuse their stored Tag. The last argument gives each node its old ID back.
            logic.AddTask(restored.DueDate, restored.Priority, restored.Title, restored.Description,
                restored.ParentID, restored.Position, logic.UpdateRestoredTag(restored.TagLabel), restored.ID);
            foreach (ITask restoredSon in restored.SonList)
            {
                logic.AddTask(restoredSon.DueDate, restoredSon.Priority, restoredSon.Title, restoredSon.Description,
                    restoredSon.ParentID, restoredSon.Position, restoredSon.Tag, restoredSon.ID);
            }
            // Once restored, the entry is taken off the restore list.
            logic.DeleteTaskFromRestoreList(restored);

            Assert.Equal(new[] { son.ID }, logic.GetTaskByID(root.ID).SonList.Select(t => t.ID));
        }

        [Fact]
        public void TreeReadFromDiskKeepsItsTagOnEveryRemovedNode()
        {
            // The new tag's ID is given to all three nodes of the tree.
            int tag = logic.AddTagType("Winter");
            ITask root = logic.AddTask(new DateTime(2045, 1, 1), PriorityType.LOW, "winter root", "", 0, -1, tag);
            logic.AddTask(new DateTime(2045, 1, 1), PriorityType.LOW, "winter first", "", root.ID, -1, tag);
            logic.AddTask(new DateTime(2045, 1, 1), PriorityType.LOW, "winter second", "", root.ID, -1, tag);

            // After a restart, as the task panel restores each node of the deleted tree.
            List<string> labels = Reloaded(reloaded =>
            {
                // The removal runs in the second controller, so the restored tree is the one read
                // from disk. Each node's label goes through UpdateRestoredTag and back through
                // TagMapping.
                reloaded.RemoveTask(root.ID);
                ITask restored = reloaded.GetLastRestoredTask();
                List<string> found = new[] { restored }.Concat(restored.SonList)
                    .Select(node => reloaded.TagMapping[reloaded.UpdateRestoredTag(node.TagLabel)]).ToList();
                reloaded.DeleteTaskFromRestoreList(restored);
                return found;
            });
            // Three "Winter" labels show that the sons kept the tag too, not just the root.
            Assert.Equal(new[] { "Winter", "Winter", "Winter" }, labels);
        }

        [Fact]
        public void AppointmentValidityRules()
        {
            // The existing appointment runs from 10:00 to 11:00, and the checks below are measured
            // against it.
            DateTime day = new DateTime(2041, 3, 3, 10, 0, 0);
            IAppointment app = AddAppointment(day, "standup", RepeatType.ONCE);
            string message;

            // Start and end on different days, and equal start and end, are both refused, each
            // with its own message.
            Assert.False(logic.IsAppointmentValid(day, day.AddDays(1), out message));
            Assert.Equal("The date of StartTime/EndTime not match", message);
            Assert.False(logic.IsAppointmentValid(day.AddHours(3), day.AddHours(3), out message));
            Assert.Equal("StartTime should be strictly smaller than EndTime", message);
            // 10:30 to 12:00 overlaps the 10:00 to 11:00 meeting, and the message names it.
            Assert.False(logic.IsAppointmentValid(day.AddMinutes(30), day.AddHours(2), out message));
            Assert.Equal("Your appointment overlaps with standup", message);
            // 11:00 to 12:00 only touches the meeting's end, so it is accepted.
            Assert.True(logic.IsAppointmentValid(day.AddHours(1), day.AddHours(2), out message));

            // When editing, the appointment itself is left out of the overlap check, so 10:30 to
            // 11:00 is accepted.
            Assert.True(logic.IsEditAppointmentValid(app.ID, day.AddMinutes(30), day.AddHours(1), out message));
            logic.EditAppointment(app.ID, day.AddHours(2), day.AddHours(3), "moved", "", "", RepeatType.ONCE, WarningType.NONE, 0);
            // After the move to 12:00 to 13:00, the original slot is free again.
            Assert.True(logic.IsAppointmentValid(day, day.AddHours(1), out message));
        }

        [Fact]
        public void RepeatsAndDayStates()
        {
            // Three appointments start on the same day, two hours apart, each with a different
            // repeat.
            DateTime start = new DateTime(2042, 1, 31, 9, 0, 0);
            AddAppointment(start, "daily", RepeatType.DAILY);
            AddAppointment(start.AddHours(2), "weekly", RepeatType.WEEKLY);
            AddAppointment(start.AddHours(4), "monthly", RepeatType.MONTHLY);
            logic.AddTask(new DateTime(2042, 2, 7), PriorityType.LOW, "due", "", 0, -1, 0);

            Func<DateTime, IEnumerable<string>> titles = d => logic.GetAppointmentsByDay(d).Select(a => a.Title).OrderBy(t => t);
            // Nothing shows the day before they begin, and the next day only the daily one shows.
            Assert.Empty(titles(start.AddDays(-1)));
            Assert.Equal(new[] { "daily" }, titles(start.AddDays(1)));
            Assert.Equal(new[] { "daily", "weekly" }, titles(start.AddDays(7)));
            // Two months later, on the same day of the month, only daily and monthly show.
            Assert.Equal(new[] { "daily", "monthly" }, titles(new DateTime(2042, 3, 31)));

            Assert.Equal(DayState.NORMAL, logic.GetDayState(start.AddDays(-1)));
            Assert.Equal(DayState.APPOINTMENT, logic.GetDayState(start.AddDays(1)));
            // The task is due seven days after the start, a day the daily appointment also falls
            // on, so both states combine.
            Assert.Equal(DayState.DUEDATE_AND_APPOINTMENT, logic.GetDayState(new DateTime(2042, 2, 7)));
            logic.AddTask(new DateTime(2042, 1, 1), PriorityType.LOW, "due alone", "", 0, -1, 0);
            // This task is due before any appointment begins, so that day shows the due date
            // alone.
            Assert.Equal(DayState.DUEDATE, logic.GetDayState(new DateTime(2042, 1, 1)));
        }

        [Fact]
        public void RemovedAppointmentIsRestoredAndMovesToATask()
        {
            DateTime day = new DateTime(2043, 5, 5, 9, 0, 0);
            IAppointment app = AddAppointment(day, "to restore", RepeatType.ONCE);
            // Removing the appointment enables the restore button, and RestoreLastAppointment puts
            // it back on the same day.
            logic.RemoveAppointment(app.ID);
            Assert.Empty(logic.GetAppointmentsByDay(day));
            Assert.True(logic.IsRestoreAppointmentEnabled());

            logic.RestoreLastAppointment();
            IAppointment restored = logic.GetAppointmentsByDay(day).Single();
            Assert.Equal("to restore", restored.Title);

            // Converting removes the appointment and creates a task with the same title.
            // Converting back removes the task and leaves exactly one appointment on the day.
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
            // The same label in other letter case returns the existing ID instead of adding a
            // second tag.
            int id = logic.AddTagType("Errands");
            Assert.Equal(id, logic.AddTagType("errands"));
            ITask task = logic.AddTask(new DateTime(2044, 1, 1), PriorityType.LOW, "tagged", "", 0, -1, id);
            IAppointment app = logic.AddAppointment(new DateTime(2044, 1, 1, 9, 0, 0), new DateTime(2044, 1, 1, 10, 0, 0),
                "tagged", "", "", RepeatType.ONCE, WarningType.NONE, id);
            Assert.Single(logic.GetTaskListByTag(new List<int> { id }));
            Assert.Single(logic.GetAppointmentListByTag(new List<int> { id }));

            logic.UpdateTagType(id, "Chores");
            Assert.Equal("Chores", logic.TagMapping[id]);

            // Removing the tag moves both the task and the appointment to the default tag in
            // memory, and the reload checks the task on disk as well.
            logic.RemoveTagType(id);
            Assert.False(logic.TagMapping.ContainsKey(id));
            Assert.Equal(seltaRenConstant.DefaultTagID, task.Tag);
            Assert.Equal(seltaRenConstant.DefaultTagID, app.Tag);
            Assert.Equal(seltaRenConstant.DefaultTagID, Reloaded(reloaded => reloaded.GetTaskByID(task.ID)).Tag);
        }
    
        /// <summary>
        /// Keeps only the success flag and message from a callback. The details text is dropped.
        /// </summary>
        private class CallBackResult
        {
            public bool IsSuccess;
            public string Message;

            public void Done(bool isSuccess, string message, string details)
            {
                IsSuccess = isSuccess;
                Message = message;
            }
        }

        private CallBackResult Run(Action<object> job, Func<SyncCallBack, object> makeParams)
        {
            CallBackResult result = new CallBackResult();
            // Builds the params with Done as the callback and runs the job on the current thread,
            // so the result can be checked as soon as the job returns.
            job(makeParams(result.Done));
            return result;
        }

        [Fact]
        public void SyncSendsDeletionsBringsSharedAppointmentsAndFiltersThem()
        {
            // Two trees and one appointment are pushed first, so that the later removal has
            // something to delete on the server.
            const string user = "logic.user@example.com";
            const string friend = "logic.friend@example.com";
            ITask kept = AddTask("sync kept", 0);
            ITask keptSon = AddTask("sync kept son", kept.ID);
            ITask deleted = AddTask("sync deleted", 0);
            ITask deletedSon = AddTask("sync deleted son", deleted.ID);
            DateTime day = new DateTime(2045, 6, 6, 9, 0, 0);
            AddAppointment(day, "sync own", RepeatType.ONCE);
            Assert.True(Run(logic.SyncToServer, cb => new SyncParams(user, "secret", cb)).IsSuccess);

            // Removing the deleted tree locally and pushing again sends that deletion to the
            // server.
            logic.RemoveTask(deleted.ID);
            Assert.True(Run(logic.SyncToServer, cb => new SyncParams(user, "secret", cb)).IsSuccess);
            // The local tree exists only on this machine. Pulling must keep it, and kept's son
            // link must survive too.
            ITask local = AddTask("sync local", 0);
            ITask localSon = AddTask("sync local son", local.ID);
            Assert.True(Run(logic.SyncFromServer, cb => new SyncParams(user, "secret", cb)).IsSuccess);
            Assert.Equal(new[] { keptSon.ID }, logic.GetTaskByID(kept.ID).SonList.Select(t => t.ID));
            Assert.Equal(new[] { localSon.ID }, logic.GetTaskByID(local.ID).SonList.Select(t => t.ID));

            // The friend puts an appointment on the server and shares the calendar with the user.
            string message, details;
            // The second account pushes directly through the sync factory, without the controller.
            // The result of this call is not checked.
            GoogleSync.GoogleSyncFactory.GetGoogleSync(friend, "other").SyncToServer(new List<ITask>(), new List<string>(),
                new List<IAppointment> { new Data.Appointment(1, day.AddHours(2), day.AddHours(3), "sync shared", "", "", WarningType.NONE,
                    RepeatType.ONCE, 0, "default", Guid.NewGuid().ToString("N")) }, new List<string>(), out message, out details);
            // The share params carry the second account's sign-in and the account to share with.
            Assert.True(Run(logic.Share, cb => new ShareParams(friend, "other", user, cb)).IsSuccess);

            // A fresh start on the same database, as on another machine: everything comes back but the deleted tree.
            logic.DeleteAllRestoredTasks();
            // With the restore list and the local data both cleared, the next pull rebuilds
            // everything from the server, which shows the deleted tree really left it.
            logic.ClearAll();
            Assert.True(Run(logic.SyncFromServer, cb => new SyncParams(user, "secret", cb)).IsSuccess);
            Assert.Equal("sync kept", logic.GetTaskByID(kept.ID).Title);
            Assert.Null(logic.GetTaskByID(deleted.ID));
            Assert.Null(logic.GetTaskByID(deletedSon.ID));
            // Only titles starting with "sync" count, so appointments from other tests on this day
            // cannot affect the check.
            Func<IEnumerable<string>> titles = () => logic.GetAppointmentsByDay(day).Select(a => a.Title).Where(t => t.StartsWith("sync")).OrderBy(t => t);
            Assert.Equal(new[] { "sync own", "sync shared" }, titles());
            // The shared appointment is also reachable by the account that owns it.
            Assert.Equal(friend, logic.getSharedAppointmentByAccount(friend).Single().Account);

            // Hiding the second account removes its appointment from day queries. The next line
            // shows it again for the checks that follow.
            logic.SetAccountDisplay(new Dictionary<string, bool> { { friend, false }, { seltaRenConstant.LocalAccount, true } }, true);
            Assert.Equal(new[] { "sync own" }, titles());
            logic.SetAccountDisplay(new Dictionary<string, bool> { { friend, true }, { seltaRenConstant.LocalAccount, true } }, true);

            // A wrong password comes back through the callback as a failure with this message; no
            // exception reaches the test.
            CallBackResult wrong = Run(logic.SyncToServer, cb => new SyncParams(user, "not the password", cb));
            Assert.False(wrong.IsSuccess);
            Assert.Equal("Wrong Username or Password", wrong.Message);

            // While a sync runs on its own thread, an edit from another thread waits for it.
            ManualResetEvent inSync = new ManualResetEvent(false), finish = new ManualResetEvent(false);
            // The callback signals inSync and then blocks until finish is set. If the sync still
            // holds the controller while it waits, an edit from another thread cannot finish in
            // the meantime.
            Thread sync = new Thread(logic.SyncToServer);
            sync.Start(new SyncParams(user, "secret", (ok, m, d) => { inSync.Set(); finish.WaitOne(5000); }));
            Assert.True(inSync.WaitOne(5000));
            Thread edit = new Thread(() => AddTask("sync waits", 0));
            edit.Start();
            // The edit is still blocked after 300 ms. Setting finish lets the sync complete, after
            // which the edit must finish.
            Assert.False(edit.Join(300));
            finish.Set();
            Assert.True(edit.Join(5000));
            sync.Join();
        }

        [Fact]
        public void EventsFromAPublicSourceAreAddedOnceThroughTheProxySetting()
        {
            // A small HTTP server on this machine; it answers direct and proxied requests alike.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system choose a free port, which the URL below then reads back.
            listener.Start();
            string local = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            Thread server = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        {
                            NetworkStream stream = client.GetStream();
                            StreamReader reader = new StreamReader(stream);
                            // The request line and headers are skipped up to the blank line. Every
                            // request gets the same reply, whatever its path.
                            while (!string.IsNullOrEmpty(reader.ReadLine()))
                            {
                            }
                            string body = "<events><instance><begin>2046-07-07T09:00:00</begin>"
                                + "<end>2046-07-07T10:00:00</end><name>talk</name><location>hall</location>"
                                + "<extra-info>public talk</extra-info></instance></events>";
                            // Content-Length and Connection: close tell the client where the body
                            // ends. When the listener is stopped, AcceptTcpClient throws and the
                            // catch ends the thread.
                            byte[] response = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: "
                                + Encoding.UTF8.GetByteCount(body) + "\r\nConnection: close\r\n\r\n" + body);
                            stream.Write(response, 0, response.Length);
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
            // As a background thread, the server cannot keep the test process alive.
            server.IsBackground = true;
            server.Start();
            try
            {
                DateTime day = new DateTime(2046, 7, 7);
                // The same feed is fetched twice, yet Single below expects one "talk", so a second
                // fetch must not add a duplicate.
                Assert.True(Run(logic.GetEventsFrom, cb => new GetEventParams(local + "events", cb)).IsSuccess);
                Assert.True(Run(logic.GetEventsFrom, cb => new GetEventParams(local + "events", cb)).IsSuccess);
                IAppointment talk = logic.GetAppointmentsByDay(day).Single(a => a.Title == "talk");
                Assert.Equal("hall", talk.Location);
                // Events from a feed get the source account, which lets the display setting hide
                // them.
                Assert.Equal(seltaRenConstant.SourceAccount, talk.Account);

                // Passing false with the same account map hides feed events from day queries, and
                // true shows them again.
                logic.SetAccountDisplay(logic.AccountDisplay, false);
                Assert.DoesNotContain(logic.GetAppointmentsByDay(day), a => a.Title == "talk");
                logic.SetAccountDisplay(logic.AccountDisplay, true);

                // A name that resolves nowhere is reached only through the proxy.
                logic.SetProxy(new WebProxy(local));
                // The .invalid name never resolves, so this fetch can succeed only through the
                // proxy, which is the local server.
                Assert.True(Run(logic.GetEventsFrom, cb => new GetEventParams("http://events.invalid/events", cb)).IsSuccess);
                logic.SetProxy(null);
                // Without the proxy the same fetch fails and reports this message.
                CallBackResult direct = Run(logic.GetEventsFrom, cb => new GetEventParams("http://events.invalid/events", cb));
                Assert.False(direct.IsSuccess);
                Assert.Equal("Get event failed", direct.Message);
                // Still one "talk" after the proxied fetch, so events arriving by another route
                // are not added again.
                Assert.Single(logic.GetAppointmentsByDay(day), a => a.Title == "talk");
            }
            finally
            {
                // Stopping the listener also ends the server thread, through the exception that
                // AcceptTcpClient throws.
                listener.Stop();
            }
        }
    }
}
