/*
 * Synchronizes local tasks and appointments with a user's Google Calendar through the GData
 * calendar API. Each appointment travels as an ordinary event whose content holds a small XML
 * description element carrying a local id, a hash code and a tag label. All tasks travel together
 * inside one event that starts in 1999, whose content is a tasks XML document. SyncToServer and
 * SyncFromServer each query the whole event feed and use the 1999 start to tell the task event
 * from appointments. They convert in both directions with uploadAppointment/downloadAppointment
 * and getTaskXml/downloadTask, and keep ids unique by handing out one more than the largest id
 * seen. Share, getSharedAccount and getAllSharedAppointment use the ACL and calendar-list feeds
 * for read-only sharing between accounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Google.GData.AccessControl;
using Google.GData.Client;
using Google.GData.Calendar;
using Google.GData.Extensions;
using seltaRenInterface.Data;
using Data;
using seltaRenInterface;
using seltaRenInterface.GoogleSync;
using System.Xml;

namespace GoogleSync
{
    /// <summary>
    /// Holds only the credentials. Every sync or share call builds its own CalendarService from
    /// them, so an instance keeps no connection or feed state between calls, and calls can be made
    /// in any order.
    /// </summary>
    public class GoogleSync : IGoogleSync
    {
        /// <summary>
        /// Passed to setUserCredentials only when it is non-null and non-empty; otherwise every
        /// service built here stays anonymous.
        /// </summary>
        internal string userAccount;
        /// <summary>
        /// Read only together with a non-empty userAccount; on its own it has no effect.
        /// </summary>
        internal string userPassword;

        /// <summary>
        /// constructor
        /// </summary>
        public GoogleSync()
        {
            // With both credentials null, every request goes out without setUserCredentials being
            // called.
            userAccount = null;
            userPassword = null;
        }

        /// <summary>
        /// constructor with arges
        /// </summary>
        /// <param name="user"></param>
        /// <param name="password"></param>
        public GoogleSync(string user, string password)
        {
            // Stored as given. Nothing is checked until the first request, where bad credentials
            // surface as "Wrong Username or Password".
            userAccount = user;
            userPassword = password;
        }

        /// <summary>
        /// 设置用户名
        /// </summary>
        /// <param name="user"></param>
        private void setUserAccount(string user)
        {
            userAccount = user;
        }

        /// <summary>
        /// 设置密码
        /// </summary>
        /// <param name="password"></param>
        private void setPassWord(string password)
        {
            userPassword = password;
        }

        /// <summary>
        /// CalendarService Event中解析Recurrence
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        private seltaRenInterface.RepeatType parseRecurrence(EventEntry entry)
        {
            // Events without a Recurrence element come back as ONCE.
            seltaRenInterface.RepeatType repeatType = seltaRenInterface.RepeatType.ONCE;
            if (entry.Recurrence!=null)
            {
                string recurrenceStr = entry.Recurrence.Value;
                // Takes the text between "FREQ=" and the next ';': the start is the index of FREQ
                // plus 5, the length of "FREQ=", and the length runs from there to that semicolon.
                // For "RRULE:FREQ=WEEKLY;BYDAY=MO" this yields WEEKLY. If no ';' follows FREQ, or
                // FREQ is missing, the computed bounds are out of range and Substring throws; the
                // sync methods' outer catch then turns this into a failed result. Every RRULE
                // written by recurrenceString has a ';' after its FREQ value.
                string frequency=recurrenceStr.Substring(recurrenceStr.IndexOf("FREQ")+5,recurrenceStr.IndexOf(";",recurrenceStr.IndexOf("FREQ"))-recurrenceStr.IndexOf("FREQ")-5);
                if (frequency == "MONTHLY")
                {
                    repeatType = seltaRenInterface.RepeatType.MONTHLY;
                }
                else if (frequency == "WEEKLY")
                {
                    repeatType = seltaRenInterface.RepeatType.WEEKLY;
                }
                else
                {
                    // Any frequency other than MONTHLY or WEEKLY, including DAILY as written by
                    // recurrenceString, maps back to DAILY.
                    repeatType = seltaRenInterface.RepeatType.DAILY;
                }
            }
            return repeatType;
        }

        /// <summary>
        /// 将CalendarService Event包装成Appointment
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        private Appointment downloadAppointment(EventEntry entry,int minusID)
        {
            XmlNode node = null;
            XmlDocument document = new XmlDocument();
            
            // Id -1, null description and null hash code are the defaults. An event whose content
            // is not the description XML therefore comes back as a new, unnumbered appointment.
            int ID = -1;
            string description = null;
            string title = null;
            string location = null;
            string hashCode = null;
            string tagLabel = seltaRenConstant.DefaultTagLabel;
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            seltaRenInterface.WarningType warning = seltaRenInterface.WarningType.NONE;
            seltaRenInterface.RepeatType repeat = seltaRenInterface.RepeatType.ONCE ;

            //计算 appointment 的 start end time 
            start = entry.Times.First<When>().StartTime;
            end = entry.Times.First<When>().EndTime;
            title = entry.Title.Text;

            //计算appointment 的Location
            if (entry.Locations.Count != 0)
            {
                // Only the first location is kept, through its ValueString.
                location = entry.Locations.First<Where>().ValueString;
            }
            else
            {
                // An event without locations yields an empty location rather than null.
                location = "";
            }

            //计算Warning type
            if (entry.Reminders.Count > 0)
            {
                // Minutes are bucketed: 0–5 gives FIVE_MINUTES, 6–10 gives TEN_MINUTES, anything
                // larger gives HALF_HOUR. This matches the 5/10/30 values that uploadAppointment
                // writes.
                if (entry.Reminder.Minutes <= 5)
                {
                    warning = seltaRenInterface.WarningType.FIVE_MINUTES;
                }
                else if (entry.Reminder.Minutes <= 10)
                {
                    warning = seltaRenInterface.WarningType.TEN_MINUTES;
                }
                else
                {
                    warning = seltaRenInterface.WarningType.HALF_HOUR;
                }
            }
            else
            {
                warning = seltaRenInterface.WarningType.NONE;
            }

            //计算RepeatType
            repeat = parseRecurrence(entry);

            //获取ID 和 description
            try
            {
                // The content is expected to be the description element written by
                // uploadAppointment or by the id assignment in the sync methods. Plain text fails
                // to parse and falls to the catch below.
                document.LoadXml(entry.Content.Content);
                node = document.GetElementsByTagName("description").Item(0);
                // The id is read from the first attribute by position, not by name. Every writer
                // of this element must therefore put the id attribute first, as all three writers
                // in this file do.
                ID = int.Parse(node.Attributes.Item(0).InnerText);
                description = node.InnerText;
                // Hash code and tag are read together. An element with a hashcode attribute must
                // also carry tag; one without hashcode keeps the default tag label and a null hash
                // code.
                if (node.Attributes["hashcode"] != null)
                {
                    hashCode = node.Attributes["hashcode"].Value;
                    tagLabel = node.Attributes["tag"].Value;
                }
            }
            catch (System.Exception e)
            {
                // Any failure here gives id -1 and the raw content as the description. This covers
                // unparsable XML, a missing description element (node is null) and a non-numeric
                // id. The sync methods treat id -1 as an event that still needs an id and hash
                // code.
                ID = -1;
                description = entry.Content.Content;
            }

            // Exception instances of a recurring event take the caller's minusID instead.
            // SyncFromServer passes a counter that counts down from -2, so each such instance gets
            // an id distinct from the others, from -1 and from every non-negative local id.
            if (entry.OriginalEvent != null)
            {
                ID = minusID;
            }
            // The tag id is always the default one; only the tag label is kept on the server.
            return new Appointment(ID, start, end, title, description, location, warning, repeat, seltaRenConstant.DefaultTagID, tagLabel, hashCode);
        }

        /// <summary>
        /// 更新CalendarService Event
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="appointment"></param>
        /// <returns></returns>
        private bool updateAppointment(EventEntry entry, seltaRenInterface.Data.IAppointment appointment)
        {
            // Builds the wanted server form of the appointment, then copies into the fetched entry
            // only the fields that differ. The fetched entry, not the new one, is what the caller
            // saves with Update.
            EventEntry entry2 = uploadAppointment(appointment);
            // Cleared by every field that is copied over.
            bool unchanged = true;
            // A recurring appointment carries its start and end inside the recurrence text, so the
            // When comparison below runs only for one-off appointments.
            if (entry2.Recurrence != null)
            {
                if (entry.Recurrence == null || entry.Recurrence.Value!= entry2.Recurrence.Value)
                {
                    unchanged = false;
                    entry.Recurrence = entry2.Recurrence;
                }
            }
            else
            {
                if (entry.Recurrence != null)
                {
                    unchanged = false;
                    // Turning a recurring event into a one-off drops its recurrence; the times are
                    // then compared and set just below.
                    entry.Recurrence = null;
                }
                // Only the first When of each entry is compared. For a ONCE appointment, entry2
                // has exactly one When, added by uploadAppointment.
                if (!entry.Times.First<When>().StartTime.Equals(entry2.Times.First<When>().StartTime) || !entry.Times.First<When>().EndTime.Equals(entry2.Times.First<When>().EndTime))
                {
                    entry.Times.First<When>().StartTime = entry2.Times.First<When>().StartTime;
                    entry.Times.First<When>().EndTime = entry2.Times.First<When>().EndTime;
                    unchanged = false;
                }
            }
            if (entry.Title.Text != entry2.Title.Text)
            {
                entry.Title.Text = entry2.Title.Text;
                unchanged = false;
            }
            // Exact text comparison: any change in id, hash code, tag, or the escaped description
            // counts as a change.
            if (entry.Content.Content != entry2.Content.Content)
            {
                unchanged = false;
                entry.Content.Content = entry2.Content.Content;
            }
            // entry2 always has one location, because uploadAppointment adds one even for an empty
            // or null location string.
            if (entry.Locations.Count == 0)
            {
                unchanged = false;
                entry.Locations.Add(entry2.Locations.First<Where>());
            }
            else if (!(entry.Locations.First<Where>()).Equals(entry2.Locations.First<Where>()))
            {
                unchanged = false;
                entry.Locations.First<Where>().ValueString = entry2.Locations.First<Where>().ValueString;
            }
            // The reminder is replaced every time and never clears unchanged.
            entry.Reminder = entry2.Reminder;
            return unchanged;
        }

        /// <summary>
        /// 将appointment的RepeatType 转换为字符串
        /// </summary>
        /// <param name="appointment"></param>
        /// <returns></returns>
        private string recurrenceString(seltaRenInterface.Data.IAppointment appointment)
        {
            // Builds an iCalendar block: DTSTART and DTEND lines in local wall-clock time tagged
            // with the Asia/Shanghai zone, one RRULE line, then a VTIMEZONE definition for that
            // zone. Each date field is zero-padded, four digits for the year and two for the rest,
            // so month 3, hour 9 and minute 5 print as 03, 09 and 05.
            string recurrenceString = "DTSTART;TZID=Asia/Shanghai:{0:0000}{1:00}{2:00}T{3:00}{4:00}{5:00}\r\n";
            string recurrence;
            string recurrenceType;
            recurrence=string.Format(recurrenceString, appointment.StartTime.Year, appointment.StartTime.Month, appointment.StartTime.Day, appointment.StartTime.Hour, appointment.StartTime.Minute, appointment.StartTime.Second);
            recurrenceString = "DTEND;TZID=Asia/Shanghai:{0:0000}{1:00}{2:00}T{3:00}{4:00}{5:00}\r\n";
            recurrence += string.Format(recurrenceString, appointment.EndTime.Year, appointment.EndTime.Month, appointment.EndTime.Day, appointment.EndTime.Hour, appointment.EndTime.Minute, appointment.EndTime.Second);
            recurrenceType=null;
            switch (appointment.Repeat)
            {
                case seltaRenInterface.RepeatType.DAILY:
                    recurrenceType = "RRULE:FREQ=DAILY;WKST=MO\r\n";
                    break;
                case seltaRenInterface.RepeatType.WEEKLY:
                    // BYDAY takes the first two letters of the English DayOfWeek name, so Monday
                    // gives MO and Thursday gives TH, which are the iCalendar day codes.
                    // parseRecurrence reads back only the FREQ part.
                    recurrenceType = string.Format("RRULE:FREQ=WEEKLY;BYDAY={0}\r\n", appointment.StartTime.DayOfWeek.ToString().Substring(0, 2));
                    break;
                case seltaRenInterface.RepeatType.MONTHLY:
                    // BYMONTHDAY is the start's day of month; a start on day 31 gives
                    // BYMONTHDAY=31.
                    recurrenceType = string.Format("RRULE:FREQ=MONTHLY;WKST=MO;BYMONTHDAY={0}\r\n", appointment.StartTime.Day);
                    break;
            }
            // For RepeatType.ONCE recurrenceType stays null and nothing is appended; callers only
            // use this when Repeat is not ONCE.
            recurrence += recurrenceType;
            // The zone has a fixed +0800 offset and no daylight rule; its TZID matches the one on
            // the DTSTART and DTEND lines above.
            recurrence += "BEGIN:VTIMEZONE\r\nTZID:Asia/Shanghai\r\nX-LIC-LOCATION:Asia/Shanghai\r\nBEGIN:STANDARD\r\nTZOFFSETFROM:+0800\r\nTZOFFSETTO:+0800\r\nTZNAME:CST\r\nDTSTART:19700101T000000\r\nEND:STANDARD\r\nEND:VTIMEZONE";

            // Example: a DAILY appointment gives DTSTART, DTEND, then "RRULE:FREQ=DAILY;WKST=MO",
            // then the VTIMEZONE block, each line ended by CRLF.
            return recurrence;
        }

        /// <summary>
        /// 将appointment 包装成 CalendarService Event
        /// </summary>
        /// <param name="appointment"></param>
        private EventEntry uploadAppointment(seltaRenInterface.Data.IAppointment appointment)
        {
            // Builds a fresh, unsaved event. SyncToServer either inserts it or hands it to
            // updateAppointment as the template to compare against.
            EventEntry entry = new EventEntry();

            //添加title到event中
            entry.Title.Text = appointment.Title;

            // The id attribute is written first because downloadAppointment and SyncToServer read
            // the id by attribute position. Hash code, tag label and description go through
            // SecurityElement.Escape, so characters such as <, & or a quote in them keep the XML
            // well formed.
            int ID = appointment.ID;

            //添加ID和description到Event的content的content中
            entry.Content.Content = "<description id = \"" + ID + "\" hashcode = \"" + SecurityElement.Escape(appointment.HashCode) + "\" tag = \"" + SecurityElement.Escape(appointment.TagLabel) + "\">" + SecurityElement.Escape(appointment.Description) + "</description>";

            //添加location 到event的locations中
            Where location = new Where();
            // A location is added unconditionally, which updateAppointment relies on when it reads
            // entry2's first location.
            location.ValueString = appointment.Location;
            entry.Locations.Add(location);

            //添加Recurrence 到Event的Recurrence中
            if (appointment.Repeat != seltaRenInterface.RepeatType.ONCE)
            {
                // A recurring event gets no When; its start and end live in the DTSTART and DTEND
                // lines of the recurrence text.
                Recurrence recurrence = new Recurrence();
                recurrence.Value = recurrenceString(appointment);
                entry.Recurrence = recurrence;
            }
            else
            {
                // A one-off appointment carries exactly one When with its local start and end.
                When eventWhen = new When();
                eventWhen.StartTime = appointment.StartTime;
                eventWhen.EndTime = appointment.EndTime;
                entry.Times.Add(eventWhen);
                entry.Recurrence = null;
            }

            //添加reminder到Event的Reminders中，暂时只能设置pop-up
            Reminder reminder = new Reminder();
            // Only pop-up reminders are created. The minute counts 5, 10 and 30 fall into the
            // buckets that downloadAppointment maps back to the same WarningType.
            reminder.Method = Reminder.ReminderMethod.popup;
            switch (appointment.Warning)
            {
                case seltaRenInterface.WarningType.FIVE_MINUTES:
                    reminder.Minutes = 5;
                    break;
                case seltaRenInterface.WarningType.HALF_HOUR:
                    reminder.Minutes = 30;
                    break;
                case seltaRenInterface.WarningType.TEN_MINUTES:
                    reminder.Minutes = 10;
                    break;
                default:
                    // NONE, or any value not listed, leaves the event without a reminder.
                    reminder = null;
                    break;
            }
            if (reminder != null)
            {
                entry.Reminders.Add(reminder);
            }

            return entry;
        }

        /// <summary>
        /// 将CalendarService Event中的content内xml字符串转换为类
        /// </summary>
        /// <param name="content"></param>
        /// <param name="allTask"></param>
        private void downloadTask(string content, List<ITask> allTask)
        {
            // Parses a tasks document in the form getTaskXml writes and appends one Task to
            // allTask for each task element, in document order.
            XmlElement root = null;
            XmlDocument document = new XmlDocument();
            // Every error is swallowed, including empty or malformed content. The caller keeps
            // whatever tasks were appended before the failure, possibly none; nothing already
            // added is rolled back.
            try
            {
                document.LoadXml(content);
                root = document.DocumentElement;
                XmlNodeList tasks = root.GetElementsByTagName("task");

                // These locals are shared across iterations and across the two date elements. When
                // a date element lacks year, month or day, the value from the previous date is
                // reused; on the first task, a missing part stays -1.
                int year = -1;
                int month = -1;
                int day = -1;
                int ID = -1;
                PriorityType prio = seltaRenInterface.PriorityType.LOW;
                string title = null;
                string description = null;
                int parentID = -1;
                DateTime dueDate = DateTime.Now;
                DateTime finish = DateTime.Now;
                int position = -1;
                bool isDone = false;
                string tagLabel = null;
                string hashCode = null;
                foreach (XmlElement node in tasks)
                {
                    // The id attribute must be an integer. A missing element or a bad number
                    // throws and ends parsing for all remaining tasks.
                    ID = int.Parse(node.GetAttribute("id"));
                    XmlNode node2 = node.GetElementsByTagName("duedate").Item(0);
                    foreach (XmlNode child in node2.ChildNodes)
                    {
                        if (child.Name == "year")
                        {
                            year = int.Parse(child.InnerText);
                        }
                        if (child.Name == "month")
                        {
                            month = int.Parse(child.InnerText);
                        }
                        if (child.Name == "day")
                        {
                            day = int.Parse(child.InnerText);
                        }
                    }
                    // new DateTime throws on out-of-range parts, such as a part still at -1 or
                    // month 13.
                    dueDate = new DateTime(year, month, day);
                    node2 = node.GetElementsByTagName("finish").Item(0);
                    foreach (XmlNode child in node2.ChildNodes)
                    {
                        if (child.Name == "year")
                        {
                            year = int.Parse(child.InnerText);
                        }
                        if (child.Name == "month")
                        {
                            month = int.Parse(child.InnerText);
                        }
                        if (child.Name == "day")
                        {
                            day = int.Parse(child.InnerText);
                        }
                    }
                    finish = new DateTime(year, month, day);
                    // Priority is stored as its integer enum value, the same cast getTaskXml
                    // writes.
                    prio = (PriorityType)int.Parse(node.GetElementsByTagName("priority").Item(0).InnerText);
                    title = node.GetElementsByTagName("title").Item(0).InnerText;
                    description = node.GetElementsByTagName("description").Item(0).InnerText;
                    parentID = int.Parse(node.GetElementsByTagName("parentid").Item(0).InnerText);
                    position = int.Parse(node.GetElementsByTagName("position").Item(0).InnerText);
                    // Any nonzero value counts as done; getTaskXml writes only 0 or 1.
                    isDone = (int.Parse(node.GetElementsByTagName("done").Item(0).InnerText) == 0) ? false : true;
                    tagLabel = node.GetElementsByTagName("tag").Item(0).InnerText;
                    hashCode = node.GetElementsByTagName("hashcode").Item(0).InnerText;
                    allTask.Add(new Data.Task(ID, dueDate, finish, isDone, prio, title, description, parentID, position, seltaRenConstant.DefaultTagID, tagLabel, hashCode));
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// 将Task 包装成 CalendarService Event中的content的xml格式 
        /// </summary>
        /// <param name="allTask"></param>
        /// <param name="originalContent"></param>
        /// <param name="deleteTaskHashCode">已在本地删除的task，不再保留</param>
        /// <returns></returns>
        private string getTaskXml(List<ITask> allTask, string originalContent, List<string> deleteTaskHashCode)
        {
            // Merges the given tasks with those already stored in originalContent. Every task in
            // allTask is written, followed by each old task whose id is not in allTask and whose
            // hash code is not in deleteTaskHashCode. Example: allTask ids {0,1}, old ids {1,2,3},
            // and task 3's hash code deleted give a result holding 0, 1 and 2, with task 1 taken
            // from allTask.
            List<ITask> oldTask = new List<ITask>();
            List<ITask> notContainTask = new List<ITask>();

            //将Event中已有的Task读取
            if (originalContent != null)
            {
                // A null originalContent, as passed by uploadTask and SyncFromServer, skips the
                // merge, so the output holds exactly allTask.
                downloadTask(originalContent, oldTask);
            }

            //取出newTask中所有的task ID
            HashSet<int> containTask = new HashSet<int>();
            foreach (ITask task in allTask)
            {
                // Matching in this step is by id, so a local task replaces the server task that
                // has the same id.
                containTask.Add(task.ID);
            }
            //取出oldTask中部包含的task，加入到notContainTask中
            foreach (ITask task in oldTask)
            {
                // deleteTaskHashCode is read only inside this loop. A caller may pass null for it
                // only when originalContent is also null, as uploadTask does, because oldTask is
                // then empty.
                if (!containTask.Contains(task.ID) && !deleteTaskHashCode.Contains(task.HashCode))
                {
                    notContainTask.Add(task);
                }
            }

            //根据newTask和oldTask获得最新的content
            string content = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
            content += "<tasks>";
            int ID;
            DateTime dueDate;
            DateTime finish;
            PriorityType prio;
            string title;
            string description;
            int parentID;
            int position;
            int done;
            string tagLabel;
            string hashCode;
            //读取allTask中的Task并转换为xml格式
            foreach (ITask task in allTask)
            {
                ID = task.ID;
                dueDate = task.DueDate;
                finish = task.FinishTime;
                prio = task.Priority;
                title = task.Title;
                description = task.Description;
                parentID = task.ParentID;
                position = task.Position;
                done = task.IsDone ? 1 : 0;
                tagLabel = task.TagLabel;
                hashCode = task.HashCode;

                content += "<task id=\"" + ID + "\">";
                // Only year, month and day are written, so the time of day is lost: a due date
                // comes back at midnight after a round trip through the server.
                content += "<duedate><year>" + dueDate.Year + "</year><month>" + dueDate.Month + "</month><day>" + dueDate.Day + "</day></duedate>";
                content += "<finish><year>" + finish.Year + "</year><month>" + finish.Month + "</month><day>" + finish.Day + "</day></finish>";
                // The element order is fixed here, but downloadTask looks elements up by name, so
                // the order does not matter when reading.
                content += "<done>" + done + "</done>";
                content += "<priority>" + (int)prio + "</priority>";
                content += "<title>" + SecurityElement.Escape(title) + "</title>";
                content += "<description>" + SecurityElement.Escape(description) + "</description>";
                content += "<parentid>" + parentID + "</parentid>";
                content += "<position>" + position + "</position>";
                content += "<tag>" + SecurityElement.Escape(tagLabel) + "</tag>";
                content += "<hashcode>" + SecurityElement.Escape(hashCode) + "</hashcode>";
                content += "</task>";
            }

            //读取notContainTask中的Task并转换为xml格式
            foreach (ITask task in notContainTask)
            {
                // Same layout as the loop above, so kept server tasks come back unchanged on the
                // next download.
                ID = task.ID;
                dueDate = task.DueDate;
                finish = task.FinishTime;
                prio = task.Priority;
                title = task.Title;
                description = task.Description;
                parentID = task.ParentID;
                position = task.Position;
                done = task.IsDone ? 1 : 0;
                tagLabel = task.TagLabel;
                hashCode = task.HashCode;

                content += "<task id=\"" + ID + "\">";
                content += "<duedate><year>" + dueDate.Year + "</year><month>" + dueDate.Month + "</month><day>" + dueDate.Day + "</day></duedate>";
                content += "<finish><year>" + finish.Year + "</year><month>" + finish.Month + "</month><day>" + finish.Day + "</day></finish>";
                content += "<done>" + done + "</done>";
                content += "<priority>" + (int)prio + "</priority>";
                content += "<title>" + SecurityElement.Escape(title) + "</title>";
                content += "<description>" + SecurityElement.Escape(description) + "</description>";
                content += "<parentid>" + parentID + "</parentid>";
                content += "<position>" + position + "</position>";
                content += "<tag>" + SecurityElement.Escape(tagLabel) + "</tag>";
                content += "<hashcode>" + SecurityElement.Escape(hashCode) + "</hashcode>";
                content += "</task>";
            }

            content += "</tasks>";
            return content;
        }

        /// <summary>
        /// 将allTask 包装成 CalendarService Event
        /// </summary>
        /// <param name="allTask"></param>
        /// <returns></returns>
        private EventEntry uploadTask(List<ITask> allTask)
        {
            // Creates the single event that carries all tasks. Both sync methods recognise it only
            // by its start year 1999, so any appointment starting in 1999 would also be taken for
            // the task event.
            EventEntry entry = new EventEntry();
            entry.Title.Text = "Tasks";
            // A new task event merges nothing from the server; it holds exactly allTask.
            entry.Content.Content = getTaskXml(allTask, null, null);
            // The start's year, 1999, is the marker that is tested on StartTime.Year throughout
            // this file; the event lasts two hours.
            DateTime startTime = new DateTime(1999, 1, 1, 1, 0, 0);
            DateTime endTime = startTime.AddHours(2);
            entry.Times.Add(new When(startTime, endTime));
            return entry;
        }

        void testParseXml()
        {
            XmlElement root = null;
            XmlDocument document = new XmlDocument();
            try
            {
                string xml = "";
                System.IO.StreamReader sr = System.IO.File.OpenText(@"E:\books.xml");
                string strLine = null;
                while ((strLine = sr.ReadLine()) != null)
                {
                    xml += strLine;
                }
                sr.Close();
                document.LoadXml("description");
                root = document.DocumentElement;
                Console.Write(root.Attributes.Count);
                Console.Write(root.InnerText);
            }
            catch (Exception e)
            {
                // Any failure, including a missing file, is printed as its message instead of
                // being thrown.
                Console.WriteLine(e.Message);
            }

        }

        /// <summary>
        /// For Testing 
        /// </summary>
        public static void Main()
        {
            Console.WriteLine("hello world");
            // Console driver: builds two tasks and two appointments in memory, pushes them with
            // SyncToServer and prints the returned status.
            GoogleSync test1=GoogleSyncFactory.GetGoogleSync("sync.user@mail.example","<password>");
            string message;
            string details;
            List<ITask> allTask1 = new List<ITask>();
            List<IAppointment> allAppointment1 = new List<IAppointment>();
            allTask1.Add(new Data.Task(0, DateTime.Now, DateTime.Now, false, PriorityType.LOW,"写作业","睡觉",0,0));
            allTask1.Add(new Data.Task(1, DateTime.Now, DateTime.Now, false,PriorityType.HIGH, "dota", "睡觉", 0, 0));
            // The appointments use WEEKLY and MONTHLY repeats, so uploading them goes through both
            // of those RRULE forms in recurrenceString.
            allAppointment1.Add(new Data.Appointment(1, DateTime.Now.AddHours(1), DateTime.Now.AddHours(2), "打酱油", "play", "china", WarningType.NONE, RepeatType.WEEKLY));
            allAppointment1.Add(new Data.Appointment(2, DateTime.Now.AddDays(1).AddHours(3), DateTime.Now.AddDays(1).AddHours(4), "remove", "play", "china", WarningType.NONE, RepeatType.MONTHLY));
            // Empty delete lists mean nothing is removed from the server. An appointment reaches
            // the server only if it has a non-empty hash code and a non-negative id.
            bool status=test1.SyncToServer(allTask1, new List<string>(), allAppointment1, new List<string>(), out message,out details);
            Console.WriteLine("upload stated {0}",status);
            Console.WriteLine("end of program");
        }

        private void output(seltaRenInterface.Data.IAppointment appointment)
        {
            // Console dump of an appointment's main fields, one per line.
            Console.WriteLine("ID " + appointment.ID);
            Console.WriteLine("start " + appointment.StartTime.ToString());
            Console.WriteLine("end " + appointment.EndTime.ToString());
            Console.WriteLine("title " + appointment.Title);
            Console.WriteLine("description " + appointment.Description);
            Console.WriteLine("warning " + appointment.Warning);
            Console.WriteLine("repeat " + appointment.Repeat);
        }

        private void output(seltaRenInterface.Data.ITask task)
        {
            // Console dump of a task's fields; tag and hash code are not printed.
            Console.WriteLine("ID "+task.ID);
            Console.WriteLine("DueDate " + task.DueDate.ToString());
            Console.WriteLine("Finish " + task.FinishTime.ToString());
            Console.WriteLine("isdone " + task.IsDone);
            Console.WriteLine("priority " + task.Priority);
            Console.WriteLine("title " + task.Title);
            Console.WriteLine("description " + task.Description);
            Console.WriteLine("parent id " + task.ParentID);
            Console.WriteLine("position " + task.Position);
            
        }

        /// <summary>
        /// 将本地任务数据和日程安排数据上传到服务器
        /// </summary>
        /// <param name="allTask">待上传的本地任务数据</param>
        /// <param name="allAppointment">待上传的本地日程安排数据</param>
        /// <param name="message">状态信息</param>
        /// <param name="details">详细信息</param>
        /// <returns>是否成功</returns>
        public bool SyncToServer(List<seltaRenInterface.Data.ITask> allTask, List<string> deleteTaskHashCode, List<seltaRenInterface.Data.IAppointment> allAppointment, List<string> deleteAppointmentHashCode, out string message,out string details)
        {
            message = null;
            // maxID ends as the largest local id, or -1 if there is none, so new ids handed out
            // below start one above every local id.
            int maxID = -1;
            // Keyed by hash code. After the feed loop, every key not in visited is inserted as a
            // new event.
            Dictionary<string, seltaRenInterface.Data.IAppointment> containAppointment = new Dictionary<string, seltaRenInterface.Data.IAppointment>();
            foreach (seltaRenInterface.Data.IAppointment appointment in allAppointment)
            {
                // Appointments are matched with their server copies by hash code. Negative ids and
                // empty hash codes are never matched or uploaded. On duplicate hash codes the first
                // appointment wins.
                if (appointment.ID >= 0 && !string.IsNullOrEmpty(appointment.HashCode) && !containAppointment.ContainsKey(appointment.HashCode))
                {
                    containAppointment.Add(appointment.HashCode, appointment);
                }
                if (appointment.ID > maxID)
                {
                    maxID = appointment.ID;
                }
            }
            //以下操作需要捕获网络相关异常
            HashSet<string> visited = new HashSet<string>();
            // Everything from building the service to the last insert sits in one try. A failure
            // partway leaves the earlier Update, Delete and Insert calls applied on the server
            // while the method returns false.
            try
            {
                //以下2条语句用于生成service
                CalendarService service = new CalendarService("IxbeBex");
                //设置服务的用户名和密码，若不设置的话则为匿名访问
                if (userAccount != null && userAccount.Length > 0)
                {
                    // Same credential rule as getService.
                    service.setUserCredentials(userAccount, userPassword);
                }

                //比较用户服务端和本地的日程数据，更新与服务端日程数据不一致的日程
                string requestUrl = "https://www.google.com/calendar/feeds/default/private/full";
                EventQuery query = new EventQuery();
                query.Uri = new Uri(requestUrl);
                //准确指定起止日期
                query.StartTime = DateTime.MinValue;
                query.EndTime = DateTime.MaxValue;
                // One query; the loop below works on calFeed.Entries as returned.
                EventFeed calFeed = service.Query(query);
                Console.WriteLine("Query Finished. Your calendars:" + calFeed.Entries.Count + "\n");

                //日程同步的策略如下：
                //对于服务端每一个日程，找出在本地有无对应的日程，分为3种情况：
                //如果已经存在，检查是否不一致，如果不一致，则更新，否则跳过
                //如果不存在，而且不是原始的event（非Recurrent event，且该event不是任何其他event的exception）
                //可推出其属于s允许用户增加的event，此时需要修改其content以分配id并更新之
                //其他情况，跳过之
                bool containTask = false;
                // containTask records whether the feed already has a task event, so that a new one
                // is inserted only when none was found.
                foreach (EventEntry entry in calFeed.Entries)
                {
                    // Exception instances of recurring events are skipped; only standalone and
                    // master events are examined.
                    if (entry.OriginalEvent == null)
                    {
                        // A start year of 1999 marks the task event. Its content is replaced by
                        // the merge of the local tasks with the tasks it already held, minus the
                        // locally deleted ones. If several such events exist, each one is
                        // rewritten.
                        if (entry.Times.First<When>().StartTime.Year == 1999)
                        {
                            containTask = true;
                            entry.Content.Content = getTaskXml(allTask, entry.Content.Content, deleteTaskHashCode);
                            entry.Update();
                        }
                        else
                        {
                            XmlDocument document = new XmlDocument();
                            XmlNode node = null;
                            int ID = -1;
                            string hashCode = "";

                            //获取ID 和 description
                            try
                            {
                                // Same parse as in downloadAppointment: the id comes from the
                                // first attribute, and GetAttribute returns an empty string when
                                // hashcode is absent.
                                document.LoadXml(entry.Content.Content);
                                node = document.GetElementsByTagName("description").Item(0);
                                ID = int.Parse(node.Attributes.Item(0).InnerText);
                                hashCode = ((XmlElement)node).GetAttribute("hashcode");
                            }
                            catch (Exception e)
                            {
                                // Content that does not parse as description XML gives id -1 and
                                // an empty hash code, which leads to the id-assignment branch
                                // below.
                                ID = -1;
                            }

                            // A hash code found on the server but absent locally is left untouched,
                            // unless it was deleted locally.
                            if (ID != -1 && containAppointment.ContainsKey(hashCode))
                            {
                                //如果content内有正常id，而且当前已有对应的appointment
                                //则继续更新该appointment
                                #region Debug info
                                Console.WriteLine("contains " + ID);
                                #endregion
                                // Patches the server event from the local appointment with the
                                // same hash code, then saves it whether or not anything changed.
                                updateAppointment(entry, containAppointment[hashCode]);
                                entry.Update();
                                // Marks the hash code as present on the server so the insert loop
                                // below skips it.
                                visited.Add(hashCode);
                            }
                            else if (hashCode != "" && deleteAppointmentHashCode.Contains(hashCode))
                            {
                                //本地已删除的appointment，从服务端删除
                                entry.Delete();
                            }
                            else if (ID == -1 && entry.OriginalEvent == null)
                            {
                                // An event without a readable id gets maxID+1 and a fresh hash
                                // code, and its old content is escaped into the description text.
                                // Example: local ids 0 to 4 give maxID 4, so two such events get 5
                                // and 6. The local lists are not changed here; SyncFromServer
                                // reads these ids on the next download.
                                maxID++;
                                //给新添加的appointment分配一个新的ID和hash code
                                //然后将Event 更新到服务器中
                                entry.Content.Content = "<description id = \"" + maxID + "\" hashcode = \"" + UtilitySpace.Utility.GenerateHashCode() + "\" tag = \"" + seltaRenConstant.DefaultTagLabel + "\">" + SecurityElement.Escape(entry.Content.Content) + "</description>";
                                // Saved at once, so the new id and hash code are on the server for
                                // later syncs.
                                entry.Update();
                            }
                        }
                    }
                }

                Uri postUrl = new Uri(requestUrl);

                //为有新的Task描述Event上传
                if (!containTask)
                {
                    // The task event is created only when the feed had none; otherwise tasks were
                    // already written through the update above.
                    service.Insert(postUrl, uploadTask(allTask));
                }

                //将服务端未记录的日程安排插入到服务端
                foreach (string hashCode in containAppointment.Keys)
                {
                    if (!visited.Contains(hashCode))
                    {
                        // Each unvisited hash code becomes a new event built by uploadAppointment.
                        // This covers local appointments that have no matching server event,
                        // whether they never had one or theirs was removed.
                        service.Insert(postUrl, uploadAppointment(containAppointment[hashCode]));
                    }
                }
                message = "Correct";
                details = "Everything is OK";
                return true;
            }
            catch(Exception e)
            {
                // Bad credentials are told apart from every other failure; all other failures are
                // reported as a network problem, with the exception text in details.
                if (e is Google.GData.Client.InvalidCredentialsException)
                {
                    message = "Wrong Username or Password";
                    details = e.Message;
                }
                else
                {
                    message = "Network Problem#_#";
                    details = e.Message;
                }
                return false;
            }
        }

        /// <summary>
        /// 从网上下载任务数据到本地
        /// 暂时也支持从服务器中获取数据
        /// </summary>
        /// <param name="currentAllTask">待更新的本地任务数据</param>
        /// <param name="currentAllAppointment">待更新的本地日程安排数据</param>
        /// <param name="allTask">更新后的任务数据</param>
        /// <param name="allAppointment">更新后的日程安排数据</param>
        /// <param name="message">更新后的状态信息，一切正常返回"Correct"</param>
        /// <param name="details">详细信息</param>
        /// <returns>是否成功更新</returns>
        public bool SyncFromServer(List<seltaRenInterface.Data.ITask> currentAllTask, List<string> deleteTaskHashCode, List<seltaRenInterface.Data.IAppointment> currentAllAppointment, List<string> deleteAppointmentHashCode, out List<seltaRenInterface.Data.ITask> allTask, out List<seltaRenInterface.Data.IAppointment> allAppointment, out string message, out string details)
        {
            // The output lists start empty. On failure they are returned holding whatever the loop
            // had added before the exception.
            message = null;
            allTask = new List<seltaRenInterface.Data.ITask>();
            allAppointment = new List<seltaRenInterface.Data.IAppointment>();
            int maxID = -1;
            // Reused twice: first for the appointment ids present after the download, then cleared
            // and refilled with task ids.
            HashSet<int> containAppointment = new HashSet<int>();
            // maxID starts at the largest local appointment id, or -1 when there is none, so ids
            // assigned below never repeat a local one.
            foreach (seltaRenInterface.Data.IAppointment appointment in currentAllAppointment)
            {
                if (appointment.ID > maxID)
                {
                    maxID = appointment.ID;
                }
            }
            //以下操作需要捕获网络相关异常
            try
            {
                // Counts down from -2. Each exception instance of a recurring event takes the
                // current value, which is then decremented, giving -2, -3 and so on in feed order.
                int rootID = -2;
                //以下2条语句用于生成service
                CalendarService service = new CalendarService("IxbeBex");
                //设置服务的用户名和密码，若不设置的话则为匿名访问
                if (userAccount != null && userAccount.Length > 0)
                {
                    service.setUserCredentials(userAccount, userPassword);
                }

                //请求服务获取当前用户的所有Event
                string requestUrl = "https://www.google.com/calendar/feeds/default/private/full";
                //EventQuery查询的对象
                Console.WriteLine("start query");
                EventQuery query = new EventQuery();
                query.Uri = new Uri(requestUrl);
                //准确指定起止日期
                query.StartTime = DateTime.MinValue;
                query.EndTime = DateTime.MaxValue;
                EventFeed calFeed = service.Query(query);
                Console.WriteLine("Query Finished. Your calendars:" + calFeed.Entries.Count + "\n");

                //解析每个Event的content获取相关信息
                //如果Event的Recurrence不为null，则RepeatType由Recurrence获得，一律当作该Event是single
                //如果Event的Recurrence为null，则RepeatType为none
                foreach (EventEntry entry in calFeed.Entries)
                {
                    // The 1999 event holds tasks. Every other event is read as an appointment,
                    // including exception instances, which this loop does not skip.
                    if (entry.Times.First<When>().StartTime.Year == 1999)
                    {
                        //This event only contains task information
                        downloadTask(entry.Content.Content, allTask);
                        //本地已删除的task，从服务端删除
                        if (allTask.RemoveAll(task => deleteTaskHashCode.Contains(task.HashCode)) > 0)
                        {
                            // RemoveAll drops every downloaded task whose hash code was deleted
                            // locally, and the event is rewritten from what remains. The null
                            // originalContent means no merge, so the event then holds exactly the
                            // remaining downloaded tasks.
                            entry.Content.Content = getTaskXml(allTask, null, deleteTaskHashCode);
                            entry.Update();
                        }
                    }
                    else
                    {
                        // Exception instances get rootID as their id; other events get the id
                        // stored in their content, or -1.
                        Appointment appointment = downloadAppointment(entry, rootID);
                        // A server appointment whose hash code is in the local delete list is
                        // deleted from the server and left out of the result.
                        if (!string.IsNullOrEmpty(appointment.HashCode) && deleteAppointmentHashCode.Contains(appointment.HashCode))
                        {
                            //本地已删除的appointment，从服务端删除
                            entry.Delete();
                            continue;
                        }
                        allAppointment.Add(appointment);
                        // rootID moves on only after it has been used, so the next exception
                        // instance gets the next lower id.
                        if (appointment.ID == rootID)
                        {
                            rootID--;
                        }
                        else if (appointment.ID == -1)
                        {
                            // A server event without an id gets the next free id and a new hash
                            // code, and its content is rewritten and saved, so later syncs match
                            // it by hash code. Example: a local maximum of 7 and two such events
                            // give ids 8 and 9.
                            maxID++;
                            appointment.ID = maxID;
                            appointment.HashCode = UtilitySpace.Utility.GenerateHashCode();
                            entry.Content.Content = "<description id = \"" + maxID + "\" hashcode = \"" + appointment.HashCode + "\" tag = \"" + seltaRenConstant.DefaultTagLabel + "\">" + SecurityElement.Escape(entry.Content.Content) + "</description>";
                            entry.Update();
                        }
                        else if (appointment.ID > maxID)
                        {
                            // A server id above the current maximum raises maxID, so later
                            // assignments stay above it.
                            maxID = appointment.ID;
                        }
                    }
                }


                //统计本地和服务端都已存在的appointment
                HashSet<string> containHashCode = new HashSet<string>();
                // Records the id and hash code of every downloaded appointment, including negative
                // ids and null hash codes.
                foreach (seltaRenInterface.Data.IAppointment appointment in allAppointment)
                {
                    containAppointment.Add(appointment.ID);
                    containHashCode.Add(appointment.HashCode);
                }

                //收集只存在于本地的appointment
                foreach (seltaRenInterface.Data.IAppointment appointment in currentAllAppointment)
                {
                    // Only local appointments with non-negative ids whose hash code did not come
                    // from the server are kept; an empty hash code matches nothing. Shared copies
                    // from the last sync are left out (getAllSharedAppointment brings them anew),
                    // public-source events keep their account. One whose id a server appointment
                    // holds gets a new id.
                    if (appointment.ID >= 0 && (appointment.Account == seltaRenConstant.LocalAccount || appointment.Account == seltaRenConstant.SourceAccount)
                        && (string.IsNullOrEmpty(appointment.HashCode) || !containHashCode.Contains(appointment.HashCode)))
                    {
                        if (containAppointment.Contains(appointment.ID))
                        {
                            // Example: local id 3 is already held by a server appointment and
                            // maxID is 9, so the local appointment becomes 10 and maxID becomes
                            // 10.
                            maxID++;
                            appointment.ID = maxID;
                        }
                        allAppointment.Add(appointment);
                    }
                }

                // The set now switches from appointment ids to task ids.
                containAppointment.Clear();

                //统计本地和服务端都已存在的task
                foreach (seltaRenInterface.Data.ITask task in allTask)
                {
                    containAppointment.Add(task.ID);
                }

                //收集只存在于本地的task
                foreach (seltaRenInterface.Data.ITask task in currentAllTask)
                {
                    // Tasks are matched by id only. A local task is added back only when no
                    // downloaded task has its id, so on an id clash the server version wins.
                    if (!containAppointment.Contains(task.ID))
                    {
                        allTask.Add(task);
                    }
                }
                message = "Correct";
                details = "Everything is OK";
                return true;
            }
            catch(Exception e)
            {
                // Same failure mapping as SyncToServer.
                if(e is Google.GData.Client.InvalidCredentialsException)
                {
                    message = "Wrong Username or Password";
                    details = e.Message;
                }
                else
                {
                    message = "Network Problem#_#";
                    details = e.Message;
                }

                return false;
            }
        }

        /// <summary>
        /// 生成已设置用户名和密码的service
        /// </summary>
        /// <returns></returns>
        private CalendarService getService()
        {
            // Used by the sharing methods; the two sync methods build the same service inline with
            // the same credential rule.
            CalendarService service = new CalendarService("IxbeBex");
            if (userAccount != null && userAccount.Length > 0)
            {
                service.setUserCredentials(userAccount, userPassword);
            }
            return service;
        }

        /// <summary>
        /// 将当前用户的日程共享给toAccount（只读）
        /// </summary>
        /// <param name="toAccount">共享的对象</param>
        /// <param name="errorMessage">状态信息，一切正常返回"Correct"</param>
        /// <param name="details">详细信息</param>
        /// <returns>是否成功共享</returns>
        public bool Share(string toAccount, out string errorMessage, out string details)
        {
            try
            {
                // Grants toAccount read-only access to the current user's default calendar through
                // the ACL feed, with the scope set to that single user.
                AclEntry entry = new AclEntry();
                entry.Scope = new AclScope();
                entry.Scope.Type = AclScope.SCOPE_USER;
                entry.Scope.Value = toAccount;
                entry.Role = AclRole.ACL_CALENDAR_READ;
                getService().Insert(new Uri("https://www.google.com/calendar/feeds/default/acl/full"), entry);
                errorMessage = "Correct";
                details = "Everything is OK";
                return true;
            }
            catch (Exception e)
            {
                // Separates credential errors from all other failures, as the sync methods do.
                errorMessage = (e is InvalidCredentialsException) ? "Wrong Username or Password" : "Network Problem#_#";
                details = e.Message;
                return false;
            }
        }

        /// <summary>
        /// 获取将日程共享给当前用户的所有帐户，失败时返回null
        /// </summary>
        /// <returns></returns>
        public List<string> getSharedAccount()
        {
            try
            {
                // Lists the calendars the user can see and returns each calendar's title.
                // getAllSharedAppointment uses these titles as account names in its feed URLs.
                CalendarQuery query = new CalendarQuery();
                query.Uri = new Uri("https://www.google.com/calendar/feeds/default/allcalendars/full");
                List<string> accounts = new List<string>();
                foreach (CalendarEntry entry in getService().Query(query).Entries)
                {
                    accounts.Add(entry.Title.Text);
                }
                return accounts;
            }
            catch (Exception e)
            {
                // Returns null rather than an empty list on any failure, so callers must tell the
                // two apart.
                return null;
            }
        }

        /// <summary>
        /// 获取account中各帐户共享的日程，ID为-1，Account为其所属帐户；失败时返回null
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public List<IAppointment> getAllSharedAppointment(List<string> account)
        {
            List<IAppointment> allAppointment = new List<IAppointment>();
            try
            {
                CalendarService service = getService();
                foreach (string owner in account)
                {
                    EventQuery query = new EventQuery();
                    // Each owner string goes directly into the feed path, so it must be an account
                    // name the calendar feed accepts.
                    query.Uri = new Uri("https://www.google.com/calendar/feeds/" + owner + "/private/full");
                    query.StartTime = DateTime.MinValue;
                    query.EndTime = DateTime.MaxValue;
                    foreach (EventEntry entry in service.Query(query).Entries)
                    {
                        // The 1999 event holds the owner's tasks, which are not shared.
                        if (entry.Times.First<When>().StartTime.Year != 1999)
                        {
                            // The 1999 task event is skipped, so only the owner's appointments are
                            // collected.
                            Appointment appointment = downloadAppointment(entry, -1);
                            // The id -1 also replaces the minusID given to exception instances.
                            // The Account is set to the owner, which SyncFromServer's keep rule
                            // does not accept for local copies.
                            appointment.ID = -1;
                            appointment.Account = owner;
                            allAppointment.Add(appointment);
                        }
                    }
                }
                return allAppointment;
            }
            catch (Exception e)
            {
                // Any failure discards the appointments gathered so far, including those from
                // owners already read, and returns null.
                return null;
            }
        }
    }
}
