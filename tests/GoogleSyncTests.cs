/*
 * Runs the calendar sync layer end to end. Each test builds tasks and appointments in memory,
 * pushes them with SyncToServer under one account, then pulls them with SyncFromServer to compare
 * fields, deletions, repeat changes and sharing. Every call to the helpers gets a new object from
 * GoogleSyncFactory, so between calls only what the server folder stores carries over. The helpers
 * assert success and pass the details text as the failure message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.GData.Calendar;
using GoogleSync;
using seltaRenInterface;
using seltaRenInterface.Data;
using seltaRenInterface.GoogleSync;
using Xunit;

namespace Tests
{
    /// <summary>
    /// GoogleSync as LogicControl reaches it: through GoogleSyncFactory, over the calendar
    /// stand-in. The server's folder is shared by the whole run, so each test signs in as its own
    /// account.
    /// </summary>
    public class GoogleSyncTests
    {
        /// <summary>
        /// A shared empty list for "nothing deleted". It is static, so anything added to it would
        /// reach every later test.
        /// </summary>
        private static readonly List<string> none = new List<string>();
        /// <summary>
        /// message and details receive the out values of the last sync call, so tests can check the
        /// message after a failure.
        /// </summary>
        private string message;
        private string details;

        public GoogleSyncTests()
        {
            TestEnvironment.Init();
            // Every test points the server at the same folder under the test root. Distinct
            // accounts per test keep their data apart.
            CalendarService.StorageFolder = Path.Combine(TestEnvironment.Root, "GoogleCalendarStandIn");
        }

        /// <summary>
        /// All appointments start at the same time. Each one gets a new hash code from a fresh
        /// Guid, so two appointments built here never share a hash.
        /// </summary>
        private static IAppointment Appointment(int id, string title, RepeatType repeat, WarningType warning, string tag)
        {
            DateTime start = new DateTime(2040, 3, 5, 9, 30, 0);
            return new Data.Appointment(id, start, start.AddHours(1), title, "about " + title, "room", warning, repeat, 0, tag, Guid.NewGuid().ToString("N"));
        }

        private static ITask Task(int id, string title, string tag)
        {
            return new Data.Task(id, new DateTime(2040, 3, 1), new DateTime(2040, 3, 2), false, PriorityType.HIGH, title, "", 0, id, 0, tag);
        }

        /// <summary>
        /// Asserts the push succeeded and returns the sync object, so a test can go on to call
        /// Share with the same sign-in.
        /// </summary>
        private IGoogleSync SyncTo(string user, List<ITask> tasks, List<string> deletedTasks, List<IAppointment> appointments, List<string> deletedAppointments)
        {
            IGoogleSync sync = GoogleSyncFactory.GetGoogleSync(user, "secret");
            Assert.True(sync.SyncToServer(tasks, deletedTasks, appointments, deletedAppointments, out message, out details), details);
            return sync;
        }

        /// <summary>
        /// Hands in the local lists and returns the merged task and appointment lists through the
        /// outs.
        /// </summary>
        private void SyncFrom(string user, List<ITask> tasks, List<string> deletedTasks, List<IAppointment> appointments, List<string> deletedAppointments,
            out List<ITask> allTask, out List<IAppointment> allAppointment)
        {
            IGoogleSync sync = GoogleSyncFactory.GetGoogleSync(user, "secret");
            Assert.True(sync.SyncFromServer(tasks, deletedTasks, appointments, deletedAppointments, out allTask, out allAppointment, out message, out details), details);
        }

        [Fact]
        public void TasksAndAppointmentsRoundTripThroughTheServer()
        {
            // Tag labels, repeat types and warnings differ between items, so the comparison shows
            // each value surviving the trip rather than a shared default.
            List<ITask> tasks = new List<ITask> { Task(1, "write", "school"), Task(2, "read", "default") };
            List<IAppointment> appointments = new List<IAppointment> {
                Appointment(1, "weekly", RepeatType.WEEKLY, WarningType.HALF_HOUR, "work"),
                Appointment(2, "once", RepeatType.ONCE, WarningType.FIVE_MINUTES, "home") };
            SyncTo("roundtrip@example.com", tasks, none, appointments, none);

            List<ITask> allTask;
            List<IAppointment> allAppointment;
            // Empty local lists mean everything in the result has to come from the server.
            SyncFrom("roundtrip@example.com", new List<ITask>(), none, new List<IAppointment>(), none, out allTask, out allAppointment);

            // Results are sorted by ID because the server's order is not checked, and each item's
            // fields are joined into one string so a single assertion compares them all.
            Assert.Equal(tasks.Select(t => t.ID + t.Title + t.TagLabel + t.HashCode + t.Priority + t.DueDate),
                allTask.OrderBy(t => t.ID).Select(t => t.ID + t.Title + t.TagLabel + t.HashCode + t.Priority + t.DueDate));
            Assert.Equal(appointments.Select(a => a.ID + a.Title + a.Description + a.TagLabel + a.HashCode + a.Repeat + a.Warning + a.StartTime + a.EndTime + a.Account),
                allAppointment.OrderBy(a => a.ID).Select(a => a.ID + a.Title + a.Description + a.TagLabel + a.HashCode + a.Repeat + a.Warning + a.StartTime + a.EndTime + a.Account));
        }

        [Fact]
        public void AnAppointmentThatStopsRepeatingStopsRepeatingOnTheServer()
        {
            // The second push reuses the same hash code and changes only the repeat from DAILY to
            // ONCE, so the server entry must be updated and its repetition dropped.
            IAppointment appointment = Appointment(1, "was daily", RepeatType.DAILY, WarningType.NONE, "default");
            SyncTo("stoprepeat@example.com", new List<ITask>(), none, new List<IAppointment> { appointment }, none);
            appointment.Repeat = RepeatType.ONCE;
            SyncTo("stoprepeat@example.com", new List<ITask>(), none, new List<IAppointment> { appointment }, none);

            List<ITask> allTask;
            List<IAppointment> allAppointment;
            SyncFrom("stoprepeat@example.com", new List<ITask>(), none, new List<IAppointment>(), none, out allTask, out allAppointment);

            // Single also checks that the second push updated the entry and did not add a second
            // one.
            Assert.Equal(RepeatType.ONCE, allAppointment.Single().Repeat);
        }

        [Fact]
        public void DeletionsReachTheServerBothWays()
        {
            ITask keptTask = Task(1, "kept", "default");
            ITask deletedTask = Task(2, "deleted", "default");
            IAppointment kept = Appointment(1, "kept", RepeatType.ONCE, WarningType.NONE, "default");
            IAppointment deletedTo = Appointment(2, "deleted by sync to", RepeatType.ONCE, WarningType.NONE, "default");
            IAppointment deletedFrom = Appointment(3, "deleted by sync from", RepeatType.ONCE, WarningType.NONE, "default");
            // Everything is pushed first, so the later deletions act on entries that exist on the
            // server.
            SyncTo("delete@example.com", new List<ITask> { keptTask, deletedTask }, none, new List<IAppointment> { kept, deletedTo, deletedFrom }, none);

            // Deletions are sent as hash codes. The extra entry in the appointment list matches no
            // appointment's hash, and the sync must still succeed.
            SyncTo("delete@example.com", new List<ITask> { keptTask }, new List<string> { deletedTask.HashCode },
                new List<IAppointment> { kept, deletedFrom }, new List<string> { deletedTo.HashCode, "" });
            List<ITask> allTask;
            List<IAppointment> allAppointment;
            // deletedFrom is on the server but listed as deleted locally, so pulling must drop it
            // and return only kept.
            SyncFrom("delete@example.com", new List<ITask>(), none, new List<IAppointment> { kept }, new List<string> { deletedFrom.HashCode },
                out allTask, out allAppointment);
            Assert.Equal(new[] { "kept" }, allAppointment.Select(a => a.Title));

            // A second pull with empty local state shows that both deletions reached the server,
            // not just the list returned by the first pull.
            SyncFrom("delete@example.com", new List<ITask>(), none, new List<IAppointment>(), none, out allTask, out allAppointment);
            Assert.Equal(new[] { "kept" }, allTask.Select(t => t.Title));
            Assert.Equal(new[] { "kept" }, allAppointment.Select(a => a.Title));
        }

        [Fact]
        public void LocalOnlyAppointmentsSurviveSyncFromServerButSharedCopiesDoNot()
        {
            // localOnly was never pushed and sharedCopy carries another account. Pulling must keep
            // the first and drop the second.
            IAppointment onServer = Appointment(1, "on server", RepeatType.ONCE, WarningType.NONE, "default");
            SyncTo("localonly@example.com", new List<ITask>(), none, new List<IAppointment> { onServer }, none);
            IAppointment localOnly = Appointment(2, "local only", RepeatType.ONCE, WarningType.NONE, "default");
            IAppointment sharedCopy = Appointment(3, "shared copy", RepeatType.ONCE, WarningType.NONE, "default");
            sharedCopy.Account = "friend@example.com";

            List<ITask> allTask;
            List<IAppointment> allAppointment;
            SyncFrom("localonly@example.com", new List<ITask>(), none, new List<IAppointment> { onServer, localOnly, sharedCopy }, none,
                out allTask, out allAppointment);

            // Titles are sorted because the result order is not part of the check.
            Assert.Equal(new[] { "local only", "on server" }, allAppointment.Select(a => a.Title).OrderBy(t => t));
        }

        [Fact]
        public void ASharedCalendarIsReadByTheOtherAccount()
        {
            // The owner first pushes one appointment, then grants the second account read access
            // with Share.
            IGoogleSync owner = SyncTo("owner@example.com", new List<ITask>(), none,
                new List<IAppointment> { Appointment(4, "owner's meeting", RepeatType.ONCE, WarningType.NONE, "work") }, none);
            Assert.True(owner.Share("reader@example.com", out message, out details), details);

            // The reader signs in with a password different from the owner's, since each account
            // keeps its own.
            IGoogleSync reader = GoogleSyncFactory.GetGoogleSync("reader@example.com", "other");
            List<string> accounts = reader.getSharedAccount();
            Assert.Equal(new[] { "owner@example.com" }, accounts);
            IAppointment shared = reader.getAllSharedAppointment(accounts).Single();
            // The shared copy is expected with ID -1 and the owner's account in Account, checked
            // together in one joined string.
            Assert.Equal("owner's meeting" + -1 + "owner@example.com", shared.Title + shared.ID + shared.Account);
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            // The account is first used with the right password; signing in with a different one
            // must then make SyncToServer return false with this fixed message rather than throw.
            SyncTo("password@example.com", new List<ITask>(), none, new List<IAppointment>(), none);

            IGoogleSync sync = GoogleSyncFactory.GetGoogleSync("password@example.com", "guess");
            Assert.False(sync.SyncToServer(new List<ITask>(), none, new List<IAppointment>(), none, out message, out details));
            Assert.Equal("Wrong Username or Password", message);
        }
    }
}
