// Stand-in for the Google Data client library (Google.GData.Calendar) and the calendar server it
// spoke to; neither is available any more. It holds only the members GoogleSync calls.
// The "server" keeps, per account, in the folder CalendarService.StorageFolder:
//   <account>.feed.xml  the account's events
//   <account>.password  the password registered on the account's first sign-in
//   <account>.readers   the accounts the calendar is shared with, one a line
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Google.GData.AccessControl;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Calendar
{
    public class EventQuery : FeedQuery
    {
        // The stand-in returns the whole feed whatever the range.
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public class CalendarQuery : FeedQuery
    {
    }

    public class EventFeed
    {
        public List<EventEntry> Entries { get; set; }
    }

    public class CalendarFeed
    {
        public List<CalendarEntry> Entries { get; set; }
    }

    /// <summary>
    /// A calendar the signed-in account can read; Title.Text is its owner's account.
    /// </summary>
    public class CalendarEntry
    {
        public AtomTextConstruct Title { get; set; }
    }

    public class EventEntry
    {
        internal CalendarService service;
        internal string account;

        public EventEntry()
        {
            Title = new AtomTextConstruct();
            Content = new AtomContent();
            Locations = new List<Where>();
            Times = new List<When>();
            Reminders = new List<Reminder>();
        }

        /// <summary>
        /// Given by the server on Insert.
        /// </summary>
        public string Id { get; set; }
        public AtomTextConstruct Title { get; set; }
        public AtomContent Content { get; set; }
        public List<Where> Locations { get; set; }
        public List<When> Times { get; set; }
        public Recurrence Recurrence { get; set; }
        public List<Reminder> Reminders { get; set; }
        public OriginalEvent OriginalEvent { get; set; }

        /// <summary>
        /// The first of Reminders; setting it replaces them, null clears them.
        /// </summary>
        [XmlIgnore]
        public Reminder Reminder
        {
            get { return Reminders.FirstOrDefault(); }
            set
            {
                Reminders.Clear();
                if (value != null)
                {
                    Reminders.Add(value);
                }
            }
        }

        public void Update()
        {
            service.Store(account, this, false);
        }

        public void Delete()
        {
            service.Store(account, this, true);
        }
    }

    public class CalendarService
    {
        private static string storageFolder;
        private string user;
        private string password;

        /// <summary>
        /// Folder holding every account's feeds; by default under LocalApplicationData.
        /// </summary>
        public static string StorageFolder
        {
            get
            {
                if (storageFolder == null)
                {
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GoogleCalendarStandIn");
                }
                return storageFolder;
            }
            set { storageFolder = value; }
        }

        public CalendarService(string applicationName)
        {
        }

        public void setUserCredentials(string username, string password)
        {
            user = username;
            this.password = password;
        }

        public EventFeed Query(EventQuery query)
        {
            string account = FeedAccount(query.Uri);
            if (account != user && !Readers(account).Contains(user))
            {
                throw new GDataRequestException("Forbidden: " + account + " has not shared its calendar with " + user);
            }
            EventFeed feed = new EventFeed();
            feed.Entries = Load(account);
            return feed;
        }

        public CalendarFeed Query(CalendarQuery query)
        {
            FeedAccount(query.Uri);
            CalendarFeed feed = new CalendarFeed();
            feed.Entries = new List<CalendarEntry>();
            foreach (string file in Directory.GetFiles(StorageFolder, "*.readers"))
            {
                if (File.ReadAllLines(file).Contains(user))
                {
                    CalendarEntry entry = new CalendarEntry();
                    entry.Title = new AtomTextConstruct();
                    entry.Title.Text = Path.GetFileNameWithoutExtension(file);
                    feed.Entries.Add(entry);
                }
            }
            return feed;
        }

        public EventEntry Insert(Uri feedUri, EventEntry entry)
        {
            entry.Id = Guid.NewGuid().ToString();
            Store(FeedAccount(feedUri), entry, false);
            return entry;
        }

        public AclEntry Insert(Uri feedUri, AclEntry entry)
        {
            string account = FeedAccount(feedUri);
            if (!Readers(account).Contains(entry.Scope.Value))
            {
                File.AppendAllText(FilePath(account, ".readers"), entry.Scope.Value + Environment.NewLine);
            }
            return entry;
        }

        /// <summary>
        /// Signs in and names the account of the feed: the segment after feeds/, "default" being
        /// the signed-in one.
        /// </summary>
        private string FeedAccount(Uri feedUri)
        {
            if (string.IsNullOrEmpty(user))
            {
                throw new InvalidCredentialsException("Invalid credentials: no account given");
            }
            Directory.CreateDirectory(StorageFolder);
            string passwordFile = FilePath(user, ".password");
            if (!File.Exists(passwordFile))
            {
                File.WriteAllText(passwordFile, password ?? "");
            }
            else if (File.ReadAllText(passwordFile) != (password ?? ""))
            {
                throw new InvalidCredentialsException("Invalid credentials for " + user);
            }
            string[] segments = feedUri.AbsolutePath.Split('/');
            string account = Uri.UnescapeDataString(segments[Array.IndexOf(segments, "feeds") + 1]);
            return account == "default" ? user : account;
        }

        private string FilePath(string account, string extension)
        {
            return Path.Combine(StorageFolder, account + extension);
        }

        private List<string> Readers(string account)
        {
            string file = FilePath(account, ".readers");
            return File.Exists(file) ? File.ReadAllLines(file).ToList() : new List<string>();
        }

        private List<EventEntry> Load(string account)
        {
            List<EventEntry> entries = new List<EventEntry>();
            string file = FilePath(account, ".feed.xml");
            if (File.Exists(file))
            {
                using (FileStream stream = File.OpenRead(file))
                {
                    entries = (List<EventEntry>)new XmlSerializer(typeof(List<EventEntry>)).Deserialize(stream);
                }
            }
            foreach (EventEntry entry in entries)
            {
                entry.service = this;
                entry.account = account;
            }
            return entries;
        }

        /// <summary>
        /// Writes the entry into the account's feed in place of the one with its Id, or removes it.
        /// A repeating entry's When is taken from the DTSTART and DTEND of its recurrence, as the
        /// server did.
        /// </summary>
        internal void Store(string account, EventEntry entry, bool remove)
        {
            List<EventEntry> entries = Load(account);
            entries.RemoveAll(e => e.Id == entry.Id);
            if (!remove)
            {
                if (entry.Recurrence != null)
                {
                    entry.Times.Clear();
                    entry.Times.Add(new When(RecurrenceTime(entry.Recurrence.Value, "DTSTART"), RecurrenceTime(entry.Recurrence.Value, "DTEND")));
                }
                entry.service = this;
                entry.account = account;
                entries.Add(entry);
            }
            using (FileStream stream = File.Create(FilePath(account, ".feed.xml")))
            {
                new XmlSerializer(typeof(List<EventEntry>)).Serialize(stream, entries);
            }
        }

        /// <summary>
        /// Reads a line such as "DTSTART;TZID=Asia/Shanghai:20240105T100000".
        /// </summary>
        private static DateTime RecurrenceTime(string recurrence, string name)
        {
            string line = recurrence.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None).First(l => l.StartsWith(name));
            return DateTime.ParseExact(line.Substring(line.LastIndexOf(':') + 1), "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
        }
    }
}
