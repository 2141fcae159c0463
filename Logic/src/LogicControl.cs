/*
 * Keeps an in-memory model of a task tree, appointments, tags and per-account display flags, loads
 * it from an IDataControl when constructed, and writes each change back through that store. Tasks
 * hang off a synthetic root with ID 0 and are reachable through both TaskList and the ID-keyed
 * TaskMapping; appointments are likewise held in AppointmentList and AppointmentMapping, so every
 * add, remove and rebuild must update both. Mutating methods run under one Mutex through the
 * nested LockManager and then raise OnUIUpdate, OnTaskUpdate or OnTagUpdate so views can refresh.
 * Deleted items go to restore lists whose hash codes are sent along when syncing with the Google
 * sync service, and a successful pull from the server replaces the whole local model and the
 * stored data. Events can also be read from an XML feed URL and added as "public resource"
 * appointments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using seltaRenInterface.Logic;
using seltaRenInterface.Data;
using seltaRenInterface.GoogleSync;
using Data;
using seltaRenInterface;
using System.Net;
using System.Configuration;

using System.IO;
using System.Xml;
using GoogleSync;
using UI_ShowSummary;


namespace Logic
{
    /// <summary>
    /// Owns the model and is its only writer; callers read the public collections directly, so
    /// replacing a collection (as a sync does) is seen by them only when they read the property
    /// again.
    /// </summary>
    public class LogicControl : ILogicControl
    {
        public ITask RootTask { get; set; }
        /// <summary>
        /// Holds every real task but not the root, while TaskMapping also holds the root under ID
        /// 0; the two must stay in step or lookups and saves disagree.
        /// </summary>
        public List<ITask> TaskList { get; set; }
        public Dictionary<int, ITask> TaskMapping { get; set; }

        public List<IAppointment> AppointmentList { get; set; }
        public Dictionary<int, IAppointment> AppointmentMapping { get; set; }

        /// <summary>
        /// Maps an account name to whether its appointments are shown; "default" is the user's own
        /// account and is always added at load.
        /// </summary>
        public Dictionary<string, bool> AccountDisplay { get; set; }

        /// <summary>
        /// Controls whether "public resource" appointments from feeds are shown; it is stored in
        /// metadata under "Is source display".
        /// </summary>
        public bool IsSourceDisplay { get; set; }

        /// <summary>
        /// Holds only the top task of each deleted subtree; its descendants stay reachable through
        /// its SonList, which is why sync and restore code walks the subtree.
        /// </summary>
        public List<ITask> DeletedTasks { get; set; }

        public List<IAppointment> DeletedAppointment { get; set; }

        public Dictionary<int, string> TagMapping { get; set; }

        IDataControl dataControl;
        LogicControl thisRef;
        /// <summary>
        /// Null means requests use the default proxy; set through SetProxy.
        /// </summary>
        WebProxy myProxy;
        /// <summary>
        /// Guards all model changes. A Mutex can be taken again by the thread that holds it, which
        /// lets locked methods call other locked methods (AddTask calls EditTask, SyncFromServer
        /// calls the Rebuild methods) without deadlock.
        /// </summary>
        Mutex dataMutex;
        /// <summary>
        /// Always one above the highest task ID seen in the loaded tasks and the restore store, so
        /// new IDs never reuse a live or restorable one.
        /// </summary>
        int nextTaskID;
        int nextAppointmentID;

        #region ILogicControl members
        public event EventHandler<UIUpdateEvent> OnUIUpdate;
        public event EventHandler<HourUpdateEvent> OnHourUpdate;
        public event EventHandler<WarningEvent> OnWarning;
        public event EventHandler<TaskUpdateEvent> OnTaskUpdate;
        public event EventHandler<TagUpdateEvent> OnTagUpdate;

        /// <summary>
        /// Loads the tag dictionary from the store; if the store returns null, the map falls back
        /// to the single default tag so later TagMapping[tag] lookups for the default ID still
        /// succeed.
        /// </summary>
        private void InitTagMapping()
        {

            using LockManager lk = new LockManager(dataMutex);
            TagMapping = new Dictionary<int, string>();
            TagMapping = dataControl.GetTagDict();
            if (TagMapping == null)
            {
                TagMapping = new Dictionary<int, string>();
                TagMapping[seltaRenConstant.DefaultTagID] = "default";
            }
        }

        /// <summary>
        /// Builds the task tree: first every task goes into TaskMapping next to the root, and only
        /// then are children attached, so a child listed before its parent still finds it. A task
        /// whose ParentID is not in the map stays in TaskList but is in no one's son list.
        /// Duplicate IDs from the store make Dictionary.Add throw.
        /// </summary>
        private void InitTaskLogic()
        {
            using LockManager lk = new LockManager(dataMutex);
            RootTask = new Task();
            RootTask.ID = 0;
            TaskList = dataControl.GetAllTasks();
            TaskMapping = new Dictionary<int, ITask>();
            TaskMapping.Add(RootTask.ID, RootTask);
            foreach (ITask currentTask in TaskList)
            {
                TaskMapping.Add(currentTask.ID, currentTask);
            }
            

            // Takes the highest ID seen; for example IDs 3, 7 and 5 leave nextTaskID at 7, then 8
            // after the increment.
            nextTaskID = 0;
            foreach (ITask currentTask in TaskList)
            {
                if (TaskMapping.ContainsKey(currentTask.ParentID))
                {
                    TaskMapping[currentTask.ParentID].AddSonByPos(currentTask);
                }
                if (currentTask.ID > nextTaskID)
                {
                    nextTaskID = currentTask.ID;
                }
            }
            nextTaskID++;

            int next = 0;
            // The restore store reports its own highest ID through next; raising nextTaskID past
            // it keeps a restored task from clashing with a newly created one.
            DeletedTasks = dataControl.GetAllRestoredTasks(out next);
            next++;
            if (next > nextTaskID)
            {
                nextTaskID = next;
            }
        }

        /// <summary>
        /// Loads appointments and gives fresh IDs to any stored with ID -1. The maximum is found
        /// first so the new IDs come after every real one: IDs 3, -1 and 5 give next 6, the -1
        /// becomes 6 and next becomes 7.
        /// </summary>
        private void InitAppointmentLogic()
        {
            using LockManager lk = new LockManager(dataMutex);
            AppointmentList = dataControl.GetAllAppointments();
            nextAppointmentID = 0;
            foreach (IAppointment appointment in AppointmentList)
            {
                if (appointment.ID > nextAppointmentID)
                {
                    nextAppointmentID = appointment.ID;
                }
            }
            nextAppointmentID++;

            AppointmentMapping = new Dictionary<int, IAppointment>();
                    
           foreach (IAppointment appointment in AppointmentList)
           {
               if (appointment.ID == -1)
               {
                   appointment.ID = nextAppointmentID;
                   nextAppointmentID++;
               }
               AppointmentMapping.Add(appointment.ID, appointment);
           }

            int next = 0;
            // Same guard as for tasks: the counter is moved past the highest ID held in the
            // appointment restore store.
            DeletedAppointment = dataControl.GetAllRestoredAppointments(out next);
            next++;
            if (next > nextAppointmentID)
            {
                nextAppointmentID = next;
            }

        }

        /// <summary>
        /// Called before the tag and task loads and without the lock, since it only runs from the
        /// constructor.
        /// </summary>
        private void InitShareAccountLogic()
        {
            AccountDisplay = dataControl.GetSharedAccountDisplay();
            string display = GetMetaData("Is source display");
            bool isSourceDisplay = true;
            // bool.TryParse sets its out value to false on failure, so the ternary is what makes a
            // missing or unparsable setting fall back to true.
            IsSourceDisplay = bool.TryParse(display, out isSourceDisplay) ? isSourceDisplay : true;
            if (!AccountDisplay.ContainsKey("default"))
            {
                AccountDisplay.Add("default", true);
            }
        }

        /// <summary>
        /// Writes each son's index in the parent's son list into its Position for indices from..to
        /// inclusive and saves that batch in one call. When from is past the end, as after removing
        /// the last son, the loop is skipped and an empty set is saved.
        /// </summary>
        private void UpdateSonPositions(ITask parent, int from, int to)
        {
            List<ITask> sonList = parent.GetSons();
            List<ITask> changedSonList = new List<ITask>();
            for (int i = from; i <= to; i++)
            {
                sonList[i].Position = i;
                changedSonList.Add(sonList[i]);
            }
            dataControl.UpdateTaskSet(changedSonList);
        }

        /// <summary>
        /// Renumbers from the given index to the last son; for example inserting at 1 into sons 0,
        /// 1, 2 rewrites positions 1 through 3.
        /// </summary>
        private void UpdateSonPositions(ITask parent, int from)
        {
            UpdateSonPositions(parent, from, parent.GetSons().Count - 1);
        }

        /// <summary>
        /// Collects a subtree in post-order, children before their parent, with the given task
        /// last; callers rely on that the list includes the start task itself.
        /// </summary>
        private void GetTaskTree(ITask task, ref List<ITask> taskTree)
        {
            List<ITask> sonList = task.GetSons();
            foreach (ITask currentTask in sonList)
            {
                GetTaskTree(currentTask, ref taskTree);
            }
            taskTree.Add(task);
        }

        #endregion
        /// <summary>
        /// Order matters: tags must be loaded before any method that reads TagMapping, and the
        /// lists must exist before any public call, so all four loads run here before the object is
        /// used.
        /// </summary>
        public LogicControl()
        {
            dataControl = new DataControl();
            dataMutex = new Mutex();
            myProxy = null;
            // init map
            InitShareAccountLogic();
            InitTagMapping();
            InitTaskLogic();
            InitAppointmentLogic();
        }
        #region ILogicControl members

        public ITask GetTaskRoot()
        {
            return RootTask;
        }

        /// <summary>
        /// Returns null for an unknown ID instead of throwing, unlike the mutating methods, which
        /// throw on an unknown taskID.
        /// </summary>
        public ITask GetTaskByID(int ID)
        {
            if (TaskMapping.ContainsKey(ID))
            {
                return TaskMapping[ID];
            }
            return null;
        }

        /// <summary>
        /// Counts the day's visible appointments through GetAppointmentsByDay, so hidden accounts
        /// do not mark a day. For tasks only presence matters, so the loop stops at the first task
        /// due that day and num_tasks is either 0 or 1.
        /// </summary>
        public DayState GetDayState(DateTime day)
        {
            int num_apps = GetAppointmentsByDay(day).Count;
            int num_tasks = 0;

            foreach (ITask task in TaskList)
            {
                if (day.Date == task.DueDate.Date)
                {
                    num_tasks++;
                    break;
                }
            }

            if (num_apps > 0 && num_tasks > 0)
                return DayState.DUEDATE_AND_APPOINTMENT;
            else if (num_apps > 0 && num_tasks == 0)
                return DayState.APPOINTMENT;
            else if (num_apps == 0 && num_tasks > 0)
                return DayState.DUEDATE;
            else
                return DayState.NORMAL;
        }

        /// <summary>
        /// Applies two filters and then the date rule. An appointment passes when it is a "public
        /// resource" and IsSourceDisplay is true, or when its account is listed in AccountDisplay
        /// as shown; an account missing from AccountDisplay is hidden. It then matches on its own
        /// start date, or repeats on later days by its Repeat type.
        /// </summary>
        public List<IAppointment> GetAppointmentsByDay(DateTime day)
        {
            List<IAppointment> appointmentsOfDay = new List<IAppointment>();
            foreach (IAppointment appointment in AppointmentList)
            {
                // source is displayed only when source display is true
                if (appointment.Account == "public resource" || (AccountDisplay.ContainsKey(appointment.Account) && AccountDisplay[appointment.Account]))
                {
                    // Reached only by accounts that passed the check above; this removes "public
                    // resource" items when source display is off.
                    if (IsSourceDisplay || appointment.Account != "public resource")
                    {

                        if (appointment.StartTime.Date == day.Date)
                        {
                            appointmentsOfDay.Add(appointment);
                        }
                        else
                        {
                            // to daily
                            if (appointment.Repeat == RepeatType.DAILY)
                            {
                                if (appointment.StartTime.Date <= day.Date)
                                {
                                    appointmentsOfDay.Add(appointment);
                                    continue;
                                }
                            }
                            if (appointment.Repeat == RepeatType.WEEKLY)
                            {
                                // Counts whole days between the dates; a start on the 3rd matches
                                // the 10th and 17th. C# remainder of a negative count can be 0 (-7
                                // % 7 == 0), so the start-date check below is what excludes days
                                // before the start.
                                if (((day.Date - appointment.StartTime.Date).Days % 7 == 0))
                                {
                                    if (appointment.StartTime.Date <= day.Date)
                                    {
                                        appointmentsOfDay.Add(appointment);
                                        continue;
                                    }
                                }
                            }
                            if (appointment.Repeat == RepeatType.MONTHLY)
                            {
                                // Matches on the day of the month only; a start on the 31st never
                                // matches a month with fewer days.
                                if (appointment.StartTime.Day == day.Day)
                                {
                                    if (appointment.StartTime.Date <= day.Date)
                                    {
                                        appointmentsOfDay.Add(appointment);
                                        continue;
                                    }
                                }
                            }
                        }

                    }
                }
            }
            return appointmentsOfDay;
        }

        /// <summary>
        /// Compares two values that may be null; value types such as DateTime and enums are boxed
        /// here and Equals compares them by value.
        /// </summary>
        private bool IsEqual(object a, object b)
        {
            if (a == null && b == null)
                return true;
            else
                return a != null && b != null && a.Equals(b);
        }

        /// <summary>
        /// Treats an appointment as already present when eight fields match an existing one; ID and
        /// Account are not compared, so a feed item matching the user's own appointment is also
        /// skipped.
        /// </summary>
        private bool IsDuplicated(IAppointment app)
        {
            foreach (IAppointment appointment in AppointmentMapping.Values)
            {
                if (  IsEqual(appointment.Location,app.Location) && IsEqual(appointment.EndTime,app.EndTime) &&
                    IsEqual(appointment.StartTime,app.StartTime) && IsEqual(appointment.Description,app.Description) &&
                    IsEqual(appointment.Repeat,app.Repeat) && IsEqual(appointment.Tag,app.Tag) &&
                    IsEqual(appointment.Title,app.Title) && IsEqual(appointment.Warning,app.Warning))
                {

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes object and does nothing, not even the callback, unless given GetEventParams. A
        /// null list from AnalyzeResource means the fetch or parse failed and is reported as a
        /// network problem; otherwise each new feed item is added, and each addition raises
        /// OnUIUpdate.
        /// </summary>
        public void GetEventsFrom(object data)
        {
            if (data is GetEventParams)
            {
                bool isSuccess = true;
                GetEventParams p = (GetEventParams)data;
                List<IAppointment> source_appts = AnalyzeResource(p.Url);
                if (source_appts == null)
                {
                    isSuccess = false;
                }
                else
                {
                    foreach (IAppointment app in source_appts)
                    {
                        if (!IsDuplicated(app))
                        {
                            AddAppointment_ForSource(app);
                        }
                    }
                }
                if (!isSuccess)
                {
                    p.SyncCallBack(isSuccess, "Get event failed", "Network problem");
                }
                else
                {
                    p.SyncCallBack(isSuccess, "Get event succeed", "seltaRen");
                }
            }
        }

        /// <summary>
        /// Fetches the URL and walks the XML as a stream. Each "instance" element starts a new
        /// appointment and pushes the one before it, and each text node is applied to the current
        /// appointment by the name of the last element seen ("begin", "end", "name", "location",
        /// "extra-info"). Any exception, including a DateTime.Parse failure on a bad date, makes
        /// the whole call return null.
        /// </summary>
        public List<IAppointment> AnalyzeResource(string sURL)
        {
            // initialize the return list.
            List<IAppointment> appointmentList_analyzerReturn = new List<IAppointment>();
            // initialize the appointment to save the result.
            IAppointment a_analyzerAppointment = null;
           
            
     
            try
            {
                // construct the request.
                WebRequest req_analyzer = WebRequest.Create(sURL);
                // With no proxy set, the request keeps whatever proxy the WebRequest gets by
                // default.
                if (myProxy != null)
                {
                    req_analyzer.Proxy = myProxy;
                }
                req_analyzer.Credentials = CredentialCache.DefaultCredentials;
                HttpWebResponse resp_analyzer = (HttpWebResponse)req_analyzer.GetResponse();
                Stream receiveStream_analyzer = resp_analyzer.GetResponseStream();
                XmlReader reader_analyzer = XmlReader.Create(receiveStream_analyzer);

                string name_analyzer = "";
                while (reader_analyzer.Read())
                {
                    switch (reader_analyzer.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader_analyzer.Name.Equals("instance"))
                            {
                                if (a_analyzerAppointment != null)
                                {
                                    appointmentList_analyzerReturn.Add(a_analyzerAppointment);
                                }
                                a_analyzerAppointment = new Appointment();
                                a_analyzerAppointment.Account = "public resource";

                            }
                            // Remembered so the following text node knows which field it belongs
                            // to; text before the first "instance" is dropped because no
                            // appointment exists yet.
                            name_analyzer = reader_analyzer.Name;
                            for (int i = 0; i < reader_analyzer.AttributeCount; i++)
                            {
                                reader_analyzer.MoveToAttribute(i);
                            }
                            break;
                        case XmlNodeType.Text:
                            if (a_analyzerAppointment != null)
                            {
                                if (name_analyzer.Equals("begin"))
                                {
                                    a_analyzerAppointment.StartTime = DateTime.Parse(reader_analyzer.Value);
                                }
                                else if (name_analyzer.Equals("end"))
                                {
                                    a_analyzerAppointment.EndTime = DateTime.Parse(reader_analyzer.Value);
                                }
                                else if (name_analyzer.Equals("name"))
                                {
                                    a_analyzerAppointment.Title = reader_analyzer.Value;
                                }
                                else if (name_analyzer.Equals("location"))
                                {
                                    a_analyzerAppointment.Location = reader_analyzer.Value;
                                }
                                else if (name_analyzer.Equals("extra-info"))
                                {
                                    a_analyzerAppointment.Description = reader_analyzer.Value;
                                }
                            }

                            break;
                        default:
                            break;

                    }
                }
                // The last appointment has no following "instance" to push it, so it is added here
                // after the read loop ends.
                if (a_analyzerAppointment != null)
                {
                    appointmentList_analyzerReturn.Add(a_analyzerAppointment);
                }
                receiveStream_analyzer.Close();
                resp_analyzer.Close();
                return appointmentList_analyzerReturn;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public WebProxy GetProxy()
        {
            return this.myProxy;
        }

        /// <summary>
        /// Only stores the proxy for later AnalyzeResource calls; it always returns true.
        /// </summary>
        public bool SetProxy(WebProxy nProxy)
        {
            using LockManager lk = new LockManager(dataMutex);
            myProxy = nProxy;
            return true;
        }

        /// <summary>
        /// Draws the next ID and advances the counter before delegating, so the ID is used up even
        /// if the overload below throws.
        /// </summary>
        public ITask AddTask(DateTime dueDate, PriorityType priority, string title,
            string description, int parentID, int position, int tag)
        {
            return AddTask(dueDate, priority, 
                    title, description, parentID, position, tag, nextTaskID++);
        }
		/// <summary>
		/// Creates a task under parentID at the given position, or at the end when position is
		/// negative. If the ID already exists, the existing task is updated through EditTask
		/// instead and that existing object is the one inserted and returned. An unknown parentID
		/// throws before the lock is taken; an unknown tag throws KeyNotFoundException from
		/// TagMapping.
		/// </summary>
		public ITask AddTask(DateTime dueDate, PriorityType priority, string title, 
            string description, int parentID, int position, int tag, int ID)
        {
            //abort adding if the father id is not exist
            if (!TaskMapping.ContainsKey(parentID))
            {
                throw new Exception("LogicControl.AddTask: Invalid parentID.");
            }
            using LockManager lk = new LockManager(dataMutex);
     

   
                
            ITask newTask = new Task();
            newTask.ID = ID;

            newTask.DueDate = dueDate;
            newTask.Priority = priority;
            newTask.Title = title;
            newTask.Description = description;
            newTask.ParentID = parentID;
            newTask.Tag = tag;
            newTask.TagLabel = TagMapping[tag];
            if (!TaskMapping.ContainsKey(newTask.ID))
            {
                TaskList.Add(newTask);
                TaskMapping.Add(newTask.ID, newTask);
                dataControl.AddTask(newTask);
            }
            else
            {
                // EditTask locks the same Mutex again, which works only because this thread
                // already owns it; it also raises OnUIUpdate, so this path raises the event twice.
                EditTask(newTask.ID, newTask.DueDate, newTask.Priority,
                        newTask.Title, newTask.Description, newTask.Tag);
                newTask = TaskMapping[newTask.ID];
            }
            
            // after the task get inserted into the DB, we set its position
            if (position < 0)
            {
                // A negative position means append: with three sons the task goes to index 3.
                position = TaskMapping[parentID].GetSons().Count;
            }

            TaskMapping[parentID].InsertSon(newTask, position);

            // Positions of the inserted task and every later sibling shift by one, so all from the
            // insert index on are rewritten and saved.
            UpdateSonPositions(TaskMapping[parentID], position);

            if (OnUIUpdate != null)
            {
                OnUIUpdate(null, null);
            }

            return newTask;
        }

       

        /// <summary>
        /// Removes a task and its whole subtree from the model and the store after recording it in
        /// the restore list. The restore entry is written first, while TagMapping still holds the
        /// task's tag, so its label can be saved with it.
        /// </summary>
        public void RemoveTask(int taskID)
        {
			if (!TaskMapping.ContainsKey(taskID)) {
				throw new Exception("LogicControl.RemoveTask: Invalid taskID");
			}
            using LockManager lk = new LockManager(dataMutex);

            
                ITask toRemoveTask = TaskMapping[taskID];
                AddRestoreTask(toRemoveTask);

                TaskMapping[toRemoveTask.ParentID].RemoveSon(toRemoveTask);
                // After RemoveSon the sibling that followed now sits at the removed task's old
                // index, so renumbering starts there; removing sons[1] of four rewrites indices 1
                // and 2.
                UpdateSonPositions(TaskMapping[toRemoveTask.ParentID], toRemoveTask.Position);

                List<ITask> toDeleteTaskTree = new List<ITask>();
                // The task objects are kept in DeletedTasks with their son lists intact, so only
                // the map and list entries go, not the tree links.
                GetTaskTree(toRemoveTask, ref toDeleteTaskTree);
                dataControl.RemoveTaskSet(toDeleteTaskTree);
                foreach (ITask currentTask in toDeleteTaskTree)
                {
                    TaskMapping.Remove(currentTask.ID);
                    TaskList.Remove(currentTask);

                }
           
            if (OnUIUpdate != null)
            {
                OnUIUpdate(null, null);
            }
        }

        /// <summary>
        /// Overwrites every editable field, saves the task and raises OnUIUpdate; it does not move
        /// the task or change its parent. TagLabel is refreshed from TagMapping, so an unknown tag
        /// throws.
        /// </summary>
        public void EditTask(int taskID, DateTime dueDate, PriorityType priority, 
              string title, string description, int tag)
        {
			if (!TaskMapping.ContainsKey(taskID)) {
				throw new Exception("LogicControl.EditTask: Invalid taskID");
			}
            using LockManager lk = new LockManager(dataMutex);

         
                ITask editedTask = TaskMapping[taskID];

                editedTask.DueDate = dueDate;
                editedTask.Priority = priority;
                editedTask.Title = title;
                editedTask.Description = description;
                editedTask.Tag = tag;
                editedTask.TagLabel = TagMapping[tag];
                dataControl.UpdateTask(editedTask);
         
            if (OnUIUpdate != null)
            {
                OnUIUpdate(null, null);
            }
        }

        /// <summary>
        /// Does nothing when the state already matches. Otherwise the parent reorders its sons
        /// through SetDoneSon or SetUndoneSon and the affected positions are saved. OnTaskUpdate is
        /// then raised with the task's position before and after.
        /// </summary>
        public void SetDoneTask(int taskID, bool isDone)
        {
			if (!TaskMapping.ContainsKey(taskID)) {
				throw new Exception("LogicControl.SetDoneTask: Invalid taskID");
			}
            using LockManager lk = new LockManager(dataMutex);
            {
                ITask task = TaskMapping[taskID];
                if (task.IsDone != isDone)
                {
                    ITask parent = TaskMapping[task.ParentID];
                    int posBefore = task.Position;
                    if (isDone)
                    {
                        parent.SetDoneSon(task);
                        UpdateSonPositions(parent, task.Position);
                    }
                    else
                    {
                        // SetUndoneSon returns the index from which sibling positions changed, and
                        // renumbering starts there.
                        UpdateSonPositions(parent, parent.SetUndoneSon(task));
                    }
                    int posAfter = task.Position;
                    if (OnTaskUpdate != null)
                    {
                        OnTaskUpdate(null, new TaskSetDoneUpdateEvent(task.ID, isDone, posBefore, posAfter));
                    }
                    // Marking done also marks every not-done descendant as done, leaving their
                    // positions alone, which is why each of their events reports the same before
                    // and after position; all changes are saved in one batch.
                    if (isDone)
                    {
                        // break the subtree
                        List<ITask> subtree = new List<ITask>();
                        List<ITask> changedTasks = new List<ITask>();
                        GetTaskTree(task, ref subtree);

                        task.FinishTime = DateTime.Now;
                        changedTasks.Add(task);
                        foreach (ITask subtask in subtree)
                        {
                            if (subtask.IsDone == false)
                            {
                                subtask.IsDone = true;
                                changedTasks.Add(subtask);
                                if (OnTaskUpdate != null)
                                {
                                    OnTaskUpdate(null, new TaskSetDoneUpdateEvent(subtask.ID, true, subtask.Position, subtask.Position));
                                }
                            }
                        }
                        dataControl.UpdateTaskSet(changedTasks);
                    }
                    else
                    {
                        // break the parenttree
                        if (parent.ParentID >= 0)
                        {
                            
                            SetDoneTask(parent.ID, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves a task among its siblings. Only positions between the old and new index change:
        /// moving from 4 to 1 rewrites indices 1 to 4. It does not raise OnUIUpdate.
        /// </summary>
        public void MovePosition(int taskID, int destPos)
        {
			if (!TaskMapping.ContainsKey(taskID)) {
				throw new Exception("LogicControl.MovePosition: Invalid taskID");
			}
            using LockManager lk = new LockManager(dataMutex);
            ITask task = TaskMapping[taskID];
            ITask parent = TaskMapping[task.ParentID];

            int changeFrom = Math.Min(task.Position, destPos);
            int changeTo = Math.Max(task.Position, destPos);

            parent.MoveSonPosition(task, destPos);

            UpdateSonPositions(parent, changeFrom, changeTo);
        }


        /// <summary>
        /// Adds an appointment object built by the caller: it receives the next ID and is reset to
        /// a one-time, no-warning, default-tag item in the user's own "default" account before
        /// being stored.
        /// </summary>
        public void AddAppointment(IAppointment newApp)
        {
            using LockManager lk = new LockManager(dataMutex);
            newApp.ID = nextAppointmentID++;
            newApp.Repeat = RepeatType.ONCE;
            newApp.Warning = WarningType.NONE;
            newApp.Tag = seltaRenConstant.DefaultTagID;
            newApp.TagLabel = TagMapping[seltaRenConstant.DefaultTagID];
            newApp.Account = "default";
       
            AppointmentList.Add(newApp);
            AppointmentMapping.Add(newApp.ID, newApp);
            dataControl.AddAppointment(newApp);

            if (OnUIUpdate != null)
            {
                OnUIUpdate(null, null);
            }
        }

        /// <summary>
        /// Same as AddAppointment(IAppointment) except the account is "public resource", which
        /// GetAppointmentsByDay shows only when IsSourceDisplay is true and which SyncToServer
        /// leaves out.
        /// </summary>
        public void AddAppointment_ForSource(IAppointment newApp)
        {
            using LockManager lk = new LockManager(dataMutex);
            newApp.ID = nextAppointmentID++;
            newApp.Repeat = RepeatType.ONCE;
            newApp.Warning = WarningType.NONE;
            newApp.Tag = seltaRenConstant.DefaultTagID;
            newApp.TagLabel = TagMapping[seltaRenConstant.DefaultTagID];
            newApp.Account = "public resource";

            AppointmentList.Add(newApp);
            AppointmentMapping.Add(newApp.ID, newApp);
            dataControl.AddAppointment(newApp);

            if (OnUIUpdate != null)
            {
                OnUIUpdate(null, null);
            }
        }
		
		/// <summary>
		/// Takes the next ID and advances the counter before delegating.
		/// </summary>
		public IAppointment AddAppointment(DateTime startTime, DateTime endTime, string title,
            string description, string location, RepeatType repeat, WarningType warning, int tag)
        {
            return AddAppointment(startTime, endTime, title, 
                        description, location, repeat, warning, tag, nextAppointmentID++);
        }
		/// <summary>
		/// Unlike the object overload, this keeps the given repeat, warning and tag and generates a
		/// HashCode, which sync and restore use to identify the appointment. A duplicate ID makes
		/// AppointmentMapping.Add throw after the item was already added to AppointmentList.
		/// </summary>
		public IAppointment AddAppointment(DateTime startTime, DateTime endTime, string title, 
            string description, string location, RepeatType repeat, WarningType warning, int tag, int ID)
        {
            using LockManager lk = new LockManager(dataMutex);
            IAppointment newApp = new Appointment();
            newApp.ID = ID;
            newApp.StartTime = startTime;
            newApp.EndTime = endTime;
            newApp.Title = title;
            newApp.Description = description;
            newApp.Location = location;
            newApp.Repeat = repeat;
            newApp.Warning = warning;
            newApp.Tag = tag;
            newApp.TagLabel = TagMapping[tag];
            newApp.Account = "default"; 
            newApp.HashCode = UtilitySpace.Utility.GenerateHashCode();
            AppointmentList.Add(newApp);
            AppointmentMapping.Add(newApp.ID, newApp);
            dataControl.AddAppointment(newApp);

            if (OnUIUpdate != null)
            {
                OnUIUpdate(null, null);
            }

            return newApp;
        }

        /// <summary>
        /// An unknown appID throws KeyNotFoundException from the map. The appointment is put in the
        /// restore list before it leaves the model, so its tag label can still be read from
        /// TagMapping.
        /// </summary>
        public void RemoveAppointment(int appID)
        {
            using LockManager lk = new LockManager(dataMutex);

            IAppointment rm = AppointmentMapping[appID];
            AddRestoreAppointment(rm);
            AppointmentList.Remove(rm);
            AppointmentMapping.Remove(rm.ID);
            dataControl.RemoveAppointment(rm);

            if (OnUIUpdate != null)
            {
                OnUIUpdate(null, null);
            }


        }

        /// <summary>
        /// Overwrites all fields of an existing appointment but keeps its ID, account and hash
        /// code; an unknown appID throws KeyNotFoundException.
        /// </summary>
        public void EditAppointment(int appID, DateTime startTime, DateTime endTime, string title,
            string description, string location, RepeatType repeat, WarningType warning, int tag)
        {
            using LockManager lk = new LockManager(dataMutex);
      
                IAppointment app = AppointmentMapping[appID];
                app.StartTime = startTime;
                app.EndTime = endTime;
                app.Title = title;
                app.Description = description;
                app.Location = location;
                app.Repeat = repeat;
                app.Warning = warning;
                app.Tag = tag;
                app.TagLabel = TagMapping[tag];
                dataControl.UpdateAppointment(app);
           

            if (OnUIUpdate != null)
            {
                OnUIUpdate(null, null);
            }
        }

        /// <summary>
        /// Checks a new appointment: start and end must fall on the same date and start must be
        /// strictly earlier. It then conflicts with any stored appointment of that day whose
        /// interval overlaps, where intervals that only touch do not overlap: 9:00-10:00 and
        /// 10:00-11:00 pass because 10:00 &lt; 10:00 is false. The day's appointments come from the
        /// data store, not from the filtered in-memory view.
        /// </summary>
        public bool IsAppointmentValid(DateTime startTime, DateTime endTime, out string message)
        {
            using LockManager lk = new LockManager(dataMutex);
            if (startTime.Date != endTime.Date)
            {
                message = "The date of StartTime/EndTime not match";
                return false;
            }

            if (startTime >= endTime)
            {
                message = "StartTime should be strictly smaller than EndTime";
                return false;
            }
          
                List<IAppointment> appointmentsOfDay = dataControl.GetAppointmentsByDay(startTime);
                foreach (IAppointment conflictedAppointment in appointmentsOfDay)
                {
                    if ((conflictedAppointment.StartTime < endTime) && (startTime < conflictedAppointment.EndTime))
                    {
                        message = "Your appointment overlaps with " + conflictedAppointment.Title;
                        return false;
                    }
                }

                message = "OK";
                return true;
            
        }

        /// <summary>
        /// Same checks as IsAppointmentValid, except the appointment being edited is skipped by ID
        /// so it does not conflict with its own old times.
        /// </summary>
        public bool IsEditAppointmentValid(int appID, DateTime startTime, DateTime endTime, out string message)
        {
            using LockManager lk = new LockManager(dataMutex);
            if (startTime.Date != endTime.Date)
            {
                message = "The date of StartTime/EndTime not match";
                return false;
            }

            if (startTime >= endTime)
            {
                message = "StartTime should be strictly smaller than EndTime";
                return false;
            }

            
                List<IAppointment> appointmentsOfDay = dataControl.GetAppointmentsByDay(startTime);
                foreach (IAppointment conflictedAppointment in appointmentsOfDay)
                {
                    if (conflictedAppointment.ID != appID && (conflictedAppointment.StartTime < endTime)
                        && (startTime < conflictedAppointment.EndTime))
                    {
                        message = "Your appointment overlaps with " + conflictedAppointment.Title;
                        return false;
                    }
                }

                message = "OK";
                return true;
          
        }

        /// <summary>
        /// Returns whatever the store gives back for the "user" key, which may be null when nothing
        /// was saved.
        /// </summary>
        public string GetUserAccount()
        {
            string userAccount;

            dataControl.GetMetaData("user", out userAccount);

            return userAccount;
        }

        public string GetUserPassword()
        {
            string userPassword;

            dataControl.GetMetaData("password", out userPassword);

            return userPassword;
        }

        public void SaveUserAccount(string userAccount)
        {
            dataControl.SetMetaData("user", userAccount);
        }

        public void SaveUserPassword(string userPassword)
        {
            dataControl.SetMetaData("password", userPassword);
        }

        /// <summary>
        /// Writes straight to the store without the lock or any event.
        /// </summary>
        public void SetMetaData(string key, string value)
        {
            dataControl.SetMetaData(key, value);
        }

        public string GetMetaData(string key)
        {
            string result;
            dataControl.GetMetaData(key, out result);
            return result;
        }

        /// <summary>
        /// Pushes the local model to the server and holds the lock for the whole network call, so
        /// other model changes wait until it returns. Only the user's own "default" appointments
        /// are sent. Anything other than SyncParams is ignored without a callback.
        /// </summary>
        public void SyncToServer(object data)
        {
            using LockManager lk = new LockManager(dataMutex);
            if (data is SyncParams)
            {
                SyncParams p = (SyncParams)data;

                IGoogleSync gsync = GoogleSyncFactory.GetGoogleSync(p.User, p.Password);

                string displayMessage, displayTitle;

                List<ITask> tempTasks = new List<ITask>(TaskList);
                List<IAppointment> ownAppointments = new List<IAppointment>();
                for (int i = 0; i < AppointmentList.Count; i++)
                {
                    if (AppointmentList[i].Account == "default")
                    {
                        ownAppointments.Add(AppointmentList[i]);
                    }
                }
                // Tag labels on all tasks and own appointments are refreshed from the current map
                // before sending, so the server receives labels rather than local IDs; a task or
                // appointment whose tag is missing from the map makes this throw.
                Dictionary<int,string> tempTagMapping = new Dictionary<int,string>(TagMapping);
                foreach (IAppointment app in ownAppointments)
                {
                    app.TagLabel = tempTagMapping[app.Tag];
                }
                foreach (ITask task in tempTasks)
                {
                    task.TagLabel = tempTagMapping[task.Tag];
                }
                                
                List<string> taskHashCodes = new List<string>();
                List<string> appointmentHashCodes = new List<string>();

                // Each DeletedTasks entry is the top of a removed subtree, so the whole subtree is
                // walked to report the hash code of every deleted task.
                for (int i = 0; i < DeletedTasks.Count; i++)
                {
                    List<ITask> deletedTree = new List<ITask>();
                    GetTaskTree(DeletedTasks[i], ref deletedTree);
                    taskHashCodes.AddRange(deletedTree.Select(x => x.HashCode));
                }
                for (int i = 0; i < DeletedAppointment.Count; i++)
                {
                    appointmentHashCodes.Add(DeletedAppointment[i].HashCode);
                }
                bool op_Result = gsync.SyncToServer(tempTasks, taskHashCodes,
                    ownAppointments, appointmentHashCodes, out displayMessage, out displayTitle);

                p.SyncCallBack(op_Result, displayMessage, displayTitle);
            }
        }

        /// <summary>
        /// Pulls tasks and appointments from the server, merges in appointments shared by other
        /// accounts, renumbers tags by label and replaces both the in-memory model and the stored
        /// data. On any failure the callback reports it and local data is left as it was; the
        /// using-declared lock is still released on the early returns.
        /// </summary>
        public void SyncFromServer(object data)
        {
            using LockManager lk = new LockManager(dataMutex);          
       
            if (data is SyncParams)
            {           
                SyncParams p = (SyncParams)data;

                IGoogleSync gsync = GoogleSyncFactory.GetGoogleSync(p.User, p.Password);

                List<ITask> outTasks;
                List<IAppointment> outAppointments;
                Dictionary<int, string> gTagMapping = new Dictionary<int, string>();
                HashSet<string> tempTags = new HashSet<string>();
                Dictionary<string, int> gTagMapping_rv = new Dictionary<string, int>();
                string displayMessage, displayTitle;
                // Trim unnecessary tuples
                List<string> taskHashCodes = new List<string>();
                List<string> appointmentHashCodes = new List<string>();

                for (int i = 0; i < DeletedTasks.Count; i++)
                {
                    List<ITask> deletedTree = new List<ITask>();
                    GetTaskTree(DeletedTasks[i], ref deletedTree);
                    taskHashCodes.AddRange(deletedTree.Select(x => x.HashCode));
                }
                for (int i = 0; i < DeletedAppointment.Count; i++)
                {
                    appointmentHashCodes.Add(DeletedAppointment[i].HashCode);
                }

                // Local lists and deleted hash codes go in so the sync service can merge; outTasks
                // and outAppointments come back as the new full set.
                bool op_Result = gsync.SyncFromServer(TaskList, taskHashCodes,
                    AppointmentList, appointmentHashCodes, out outTasks, out outAppointments, out displayMessage, out displayTitle);

                if (op_Result)
                {
                    List<string> shared_Account = gsync.getSharedAccount();
                    if (shared_Account == null)
                    {
                        displayMessage = "Get shared appointment failed";
                        displayTitle = string.Empty;
                        p.SyncCallBack(false, displayMessage, displayTitle);
                        return;
                    }
                    List<IAppointment> shared_Appointment = gsync.getAllSharedAppointment(shared_Account);
                    if (shared_Appointment == null)
                    {
                        displayMessage = "Get shared appointment failed";
                        displayTitle = string.Empty;
                        p.SyncCallBack(false, displayMessage, displayTitle);
                        return;
                    }
                    // "default" is added after the shared appointments are fetched, so the user's
                    // own account is always in the display map without being queried as a shared
                    // one.
                    shared_Account.Add("default");
                    Dictionary<string, bool> _AccountDisplay = new Dictionary<string, bool>();

                    // only get the new valid account display relationship
                    for (int i = 0; i < shared_Account.Count; i++)
                    {
                        if (AccountDisplay.ContainsKey(shared_Account[i]))
                        {
                            _AccountDisplay.Add(shared_Account[i], AccountDisplay[shared_Account[i]]);
                        }
                        else
                        {
                            _AccountDisplay.Add(shared_Account[i], true);
                        }
                    }
                    AccountDisplay = _AccountDisplay;                                                           

                    // update account display into Dictionary
                    dataControl.SetAccountDisplay(AccountDisplay);

                    outAppointments.AddRange(shared_Appointment);


                    // Makes sure the default tag ID maps to the label "default"; the compare
                    // ignores case, so only a real difference in text is rewritten.
                    if(!TagMapping.ContainsKey(seltaRenConstant.DefaultTagID))
                    {
                        TagMapping.Add(seltaRenConstant.DefaultTagID, "default");
                    }else if (string.Compare(TagMapping[seltaRenConstant.DefaultTagID], "default", true) != 0)
                    {
                        TagMapping[seltaRenConstant.DefaultTagID] = "default";
                    }

                    // Starts a new tag map (gTagMapping) and its reverse (label to ID) that hold
                    // only labels used by the pulled items; tags no longer used by any item are
                    // dropped when the map is replaced.
                    int maxTagIndex = 0;
                    gTagMapping.Add(seltaRenConstant.DefaultTagID, "default");
                    gTagMapping_rv.Add("default", seltaRenConstant.DefaultTagID);
                    // For each pulled task: a negative tag becomes the default, a missing label is
                    // read from the local map, and a label that already exists locally keeps the
                    // local ID whose label matches it ignoring case. While that branch runs,
                    // maxTagIndex becomes the highest non-default local ID. Labels unknown locally
                    // are gathered in tempTags.
                    foreach(ITask task in outTasks){
                        if(task.Tag < 0)
                        {
                            task.Tag = seltaRenConstant.DefaultTagID;
                        }
                        if (task.TagLabel == null)
                        {
                            task.TagLabel = TagMapping[task.Tag];
                        }
                        // ContainsValue is case-sensitive while the loop compares ignoring case,
                        // so a label differing only in case goes to tempTags rather than reusing a
                        // local ID.
                        if (TagMapping.ContainsValue(task.TagLabel))
                        {
                            foreach (KeyValuePair<int, string> keyValue in TagMapping)
                            {
                                if (keyValue.Key != seltaRenConstant.DefaultTagID)
                                {
                                    if (string.Compare(keyValue.Value, task.TagLabel, true) == 0)
                                    {
                                        if (gTagMapping.ContainsKey(keyValue.Key) == false)
                                        {
                                            gTagMapping.Add(keyValue.Key, task.TagLabel);
                                            gTagMapping_rv.Add(task.TagLabel, keyValue.Key);
                                        }
                                    }
                                    if (keyValue.Key > maxTagIndex)
                                    {
                                        maxTagIndex = keyValue.Key;
                                    }
                                }
                            }
                        }
                        else
                        {
                            tempTags.Add(task.TagLabel);
                        }
                        
                    }
                    // Same reconciliation as for tasks, applied to pulled and shared appointments.
                    foreach (IAppointment app in outAppointments)
                    {
                        if (app.Tag < 0)
                        {
                            app.Tag = seltaRenConstant.DefaultTagID;
                        }
                        if (app.TagLabel == null)
                        {
                            app.TagLabel = TagMapping[app.Tag];
                        }
                        if(TagMapping.ContainsValue(app.TagLabel))
                        {
                            foreach (KeyValuePair<int, string> keyValue in TagMapping)
                            {
                                if (keyValue.Key != seltaRenConstant.DefaultTagID)
                                {
                                    if (string.Compare(keyValue.Value, app.TagLabel, true) == 0)
                                    {
                                        if (gTagMapping.ContainsKey(keyValue.Key) == false)
                                        {
                                            gTagMapping.Add(keyValue.Key, app.TagLabel);
                                            gTagMapping_rv.Add(app.TagLabel, keyValue.Key);
                                        }
                                    }
                                    if (keyValue.Key > maxTagIndex)
                                    {
                                        maxTagIndex = keyValue.Key;
                                    }
                                }
                            }
                        }
                        else
                        {
                            tempTags.Add(app.TagLabel);
                        }
                    }
                    // New labels get IDs after the highest local one found: with local tags 2
                    // "work" and 5 "home" and pulled labels "work" and "gym", maxTagIndex is 5 and
                    // "gym" gets 6. If no pulled item has a known label, maxTagIndex stays 0 and
                    // numbering starts at 1.
                    foreach (string tag in tempTags)
                    {
                        gTagMapping.Add(++maxTagIndex, tag);
                        gTagMapping_rv.Add(tag, maxTagIndex);
                    }
                    // Every item's Tag is replaced by the ID its label now has, so IDs follow
                    // labels across machines.
                    foreach(ITask task in outTasks){
                        task.Tag = gTagMapping_rv[task.TagLabel];
                    }
                    foreach(IAppointment app in outAppointments){
                        app.Tag = gTagMapping_rv[app.TagLabel];
                    }
                    // Update in-memory data
                    RebuildTagMapping(gTagMapping);
                    RebuildTask(outTasks);
                    RebuildAppointment(outAppointments);

                    // Update in-disk data
                    dataControl.ClearAllTasksAndAppointments();
                    dataControl.ClearAllTagMappings();
                    dataControl.AddTagDict(TagMapping);
                    dataControl.AddTaskSet(TaskList);
                    dataControl.AddAppointmentSet(AppointmentList);
                                        
                    if (OnUIUpdate != null)
                    {
                        OnUIUpdate(null, null);
                    }
                    if (OnTaskUpdate != null)
                    {
                        // BeginInvoke raises the task event asynchronously, on another thread,
                        // while the other two events run on this thread.
                        OnTaskUpdate.BeginInvoke(null, new TaskSyncUpdateEvent(), null, null);
                    }
                    if (OnTagUpdate != null)
                    {
                        OnTagUpdate(null, null);
                    }
                }

                p.SyncCallBack(op_Result, displayMessage, displayTitle);
            }
        }

        private void RebuildTagMapping(Dictionary<int, string> gTagMapping)
        {

            using LockManager lk = new LockManager(dataMutex);
            TagMapping = gTagMapping;
        }

        /// <summary>
        /// Rebuilds the task tree from a new list the same way the constructor does, but first
        /// clears each task's son list, because the incoming objects may still hold children from
        /// earlier. RebuildPosition on the root and on each task then renumbers every son list.
        /// </summary>
        private void RebuildTask(List<ITask> gTaskList)
        {
            using LockManager lk = new LockManager(dataMutex);
            RootTask = new Task();
            RootTask.ID = 0;
            TaskList = gTaskList;
            TaskMapping = new Dictionary<int, ITask>();
            TaskMapping.Add(RootTask.ID, RootTask);
            foreach (ITask currentTask in TaskList)
            {
                currentTask.SonList.Clear();
                TaskMapping.Add(currentTask.ID, currentTask);
            }

            nextTaskID = 0;
            foreach (ITask currentTask in TaskList)
            {
                if (TaskMapping.ContainsKey(currentTask.ParentID))
                {
                    TaskMapping[currentTask.ParentID].AddSonByPos(currentTask);
                }
                if (currentTask.ID > nextTaskID)
                {
                    nextTaskID = currentTask.ID;
                }
            }
            // The root is not in TaskList, so it has to be renumbered on its own.
            RootTask.RebuildPosition();
            foreach(ITask currentTask in TaskList){
                currentTask.RebuildPosition();
            }
            nextTaskID++;
         }

        /// <summary>
        /// Same steps as InitAppointmentLogic, without the restore store: the counter goes past the
        /// highest ID and any -1 IDs are filled in after it.
        /// </summary>
        private void RebuildAppointment(List<IAppointment> gAppointmentList)
        {
            using LockManager lk = new LockManager(dataMutex);
            AppointmentList = gAppointmentList;
            nextAppointmentID = 0;
            foreach (IAppointment appointment in AppointmentList)
            {
                if (appointment.ID > nextAppointmentID)
                {
                    nextAppointmentID = appointment.ID;
                }
            }
            nextAppointmentID++;

            AppointmentMapping = new Dictionary<int, IAppointment>();

            foreach (IAppointment appointment in AppointmentList)
            {
                if (appointment.ID == -1)
                {
                    appointment.ID = nextAppointmentID;
                    nextAppointmentID++;
                }
                AppointmentMapping.Add(appointment.ID, appointment);
            }
        }

        /// <summary>
        /// Joins the titles of all tasks due that day with newlines; it returns null, not an empty
        /// string, when none are due.
        /// </summary>
        public string GetDueDateToolTip(DateTime day)
        {
            string ret = null;
            foreach (ITask task in TaskList)
            {
                if (task.DueDate.Date == day.Date)
                {
                    if (ret == null)
                    {
                        ret = task.Title;
                    }
                    else
                    {
                        ret = ret + "\n" + task.Title;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the existing ID when a label equal to this one, ignoring case, is already
        /// mapped, and then nothing is saved and no event fires. Otherwise the new ID is one above
        /// the highest existing one: with tags 1 and 4, "Gym" gets 5; with an empty map it gets 1.
        /// </summary>
        public int AddTagType(string label)
        {
            using LockManager lk = new LockManager(dataMutex);
            int maxID = 0;
            foreach (KeyValuePair<int, string> pair in TagMapping)
            {
                if (pair.Key > maxID)
                {
                    maxID = pair.Key;
                }
                if (string.Compare(pair.Value, label, true) == 0)
                {
                    return pair.Key;
                }
            }
            int id = maxID + 1;
            TagMapping.Add(id, label);
            dataControl.AddTagType(id, label);

            if (OnTagUpdate != null)
            {
                OnTagUpdate(null, null);
            }

            return id; 
        }

        /// <summary>
        /// Removes the tag from the map and the store, then moves every task and appointment that
        /// used it to the default tag in memory only; those items are not saved again here.
        /// </summary>
        public void RemoveTagType(int id)
        {
            using LockManager lk = new LockManager(dataMutex);
            if (TagMapping.ContainsKey(id))
            {
                TagMapping.Remove(id);
            }
            dataControl.RemoveTagType(id);
            // need to update the tasklist and applist
            // and set them default
            foreach (ITask task in TaskList)
            {
                if (task.Tag == id)
                {
                    task.Tag = seltaRenConstant.DefaultTagID;
                    task.TagLabel = "default";
                }
            }
            foreach (IAppointment app in AppointmentList)
            {
                if (app.Tag == id)
                {
                    app.Tag = seltaRenConstant.DefaultTagID;
                    app.TagLabel = "default";
                }
            }

            if (OnTagUpdate != null)
            {
                OnTagUpdate(null, null);
            }
        }

        /// <summary>
        /// The indexer adds the ID if it is missing. TagLabel on existing tasks and appointments is
        /// not changed here; SyncToServer refreshes it before sending.
        /// </summary>
        public void UpdateTagType(int id, string new_label)
        {
            using LockManager lk = new LockManager(dataMutex);
            TagMapping[id] = new_label;
            dataControl.UpdateTagType(id, new_label);

            if (OnTagUpdate != null)
            {
                OnTagUpdate(null, null);
            }
        }



		/// <summary>
		/// Fills a summary window and shows it modally, so this call blocks until the window is
		/// closed. Tasks are listed by due date and appointments by start time; each is kept when
		/// its date is within startTime..endTime inclusive and its tag is in the given list.
		/// Appointments are filtered by EndTime, not StartTime.
		/// </summary>
		public void Summary(string outputFileName, System.DateTime startTime, System.DateTime endTime, bool isApptSummarized, System.Collections.Generic.List<int> apptTag, bool isTaskSummarized, System.Collections.Generic.List<int> taskTag){
		
			UI_ShowSummary.ShowSummary w = new UI_ShowSummary.ShowSummary();
			w.Margin = new System.Windows.Thickness(1, 2,
			                                        3, 4);
			
			if(isTaskSummarized){
				foreach(ITask x in TaskList.OrderBy(x=>x.DueDate)){
			
					if(x.DueDate>endTime||x.DueDate<startTime){
						continue;
					}
					// Marks whether the item's tag is in the requested list; an empty list leaves
					// it false, so nothing of that kind is listed.
					bool con=false;
					foreach(int a in taskTag){
						if(x.Tag==a)
						con=true;
					}
					if (con == false)
						continue;
			
					w.AddStringToText1("");
			
					w.AddStringToText1("Title: "+x.Title);
            
					w.AddStringToText1("Description: "+x.Description);
            
					w.AddStringToText1("DueDate: "+x.DueDate);
					w.AddStringToText1("FinishTime: "+x.FinishTime);
					// A task or appointment whose tag is missing from TagMapping makes the lookup
					// throw and ends the summary before the window opens.
					w.AddStringToText1("Tag: "+TagMapping[x.Tag]);
				
					}
				}
				if(isApptSummarized){
                    foreach (IAppointment y in AppointmentList.OrderBy(x => x.StartTime))
                    {
                        if (y.EndTime > endTime || y.EndTime < startTime)
                        {
                            continue;
                        }
                        bool con = false;
                        foreach (int a in apptTag)
                        {
                            if (y.Tag == a)
                                con = true;
                        }
                        if (con == false)
                            continue;
                        w.AddStringToText2("");
                        w.AddStringToText2("Title: " + y.Title);
                        w.AddStringToText2("Description: " + y.Description);
                        w.AddStringToText2("StartTime: " + y.StartTime);
                        w.AddStringToText2("EndTime: " + y.EndTime);
                        w.AddStringToText2("Location: " + y.Location);
                        w.AddStringToText2("Tag: " + TagMapping[y.Tag]);

                    }
				}
				
			
				
			w.ShowDialog();
		}
        /// <summary>
        /// Adds the new appointment first, then removes the task, which also places the task and
        /// its subtree in the restore list. The appointment keeps the task's title, description and
        /// tag and is always one-time.
        /// </summary>
        public IAppointment ChangeTaskToAppointment(ITask task, DateTime startTime,
                            DateTime endTime, string location, WarningType warning)
        {
            IAppointment newApp = AddAppointment(startTime, endTime, task.Title, task.Description,
                location, RepeatType.ONCE, warning, task.Tag);
            RemoveTask(task.ID);
            return newApp;
        }

        /// <summary>
        /// The new task goes under the root (ID 0) at the end of its sons, due at the appointment's
        /// end time with normal priority; the appointment is then removed and put in the restore
        /// list.
        /// </summary>
        public ITask ChangeAppointmentToTask(IAppointment app)
        {
            ITask newTask = AddTask(app.EndTime, PriorityType.NORMAL, app.Title, app.Description,
                0, -1, app.Tag);
            RemoveAppointment(app.ID);
            return newTask;
        }

        public List<ITask> GetTaskListByTag(List<int> tag)
        {
            return TaskList.Where(x => tag.Contains(x.Tag)).ToList();
        }

        public List<IAppointment> GetAppointmentListByTag(List<int> tag)
        {
            return AppointmentList.Where(x => tag.Contains(x.Tag)).ToList();
        }

        /// <summary>
        /// Asks the sync service to share with p.ShareAccount and reports the result through the
        /// callback; the lock is held for the whole call. Non-ShareParams input is ignored.
        /// </summary>
        public void Share(object data)
        {
            using LockManager lk = new LockManager(dataMutex);
            if (data is ShareParams)
            {
                ShareParams p = (ShareParams)data;

                IGoogleSync gsync = GoogleSyncFactory.GetGoogleSync(p.User, p.Password);

                string displayMessage = string.Empty, displayTitle = string.Empty;

                bool op_Result = gsync.Share(p.ShareAccount, out displayMessage,
                    out displayTitle);

                p.SyncCallBack(op_Result, displayMessage, displayTitle);
            }
        }

        public List<string> getSharedAccount(string user, string pwd)
        {
            IGoogleSync gsync = GoogleSyncFactory.GetGoogleSync(user, pwd);
            return gsync.getSharedAccount();
        }

        /// <summary>
        /// Reads its credentials from the SharedAccountUser and SharedAccountPassword app settings
        /// instead of taking them from the caller.
        /// </summary>
        public List<IAppointment> getAllSharedAppointment(List<string> account)
        {
            IGoogleSync gsync = GoogleSyncFactory.GetGoogleSync(ConfigurationManager.AppSettings["SharedAccountUser"], ConfigurationManager.AppSettings["SharedAccountPassword"]);
            List<IAppointment> sharedAppointment = gsync.getAllSharedAppointment(account);
            return sharedAppointment;
        }

        /// <summary>
        /// Filters local appointments by account name; it does not contact the server.
        /// </summary>
        public List<IAppointment> getSharedAppointmentByAccount(string account)
        {
            return AppointmentList.Where(x => x.Account == account).ToList();
        }

        /// <summary>
        /// Copies the display map before changing it so the current map is not altered until
        /// SetAccountDisplay replaces and saves it.
        /// </summary>
        public void Subscribe(string fromAccount)
        {
            Dictionary<string, bool> accountDisplay = new Dictionary<string, bool>(AccountDisplay);
            accountDisplay[fromAccount] = true;
            SetAccountDisplay(accountDisplay, IsSourceDisplay);
        }

        /// <summary>
        /// Replaces the display map and source flag, saves both, and raises OnUIUpdate so calendar
        /// views redraw.
        /// </summary>
        public void SetAccountDisplay(Dictionary<string, bool> accountDisplay, bool isSourceDisplay)
        {
            using LockManager lk = new LockManager(dataMutex);
            AccountDisplay = accountDisplay;
            IsSourceDisplay = isSourceDisplay;
            dataControl.SetAccountDisplay(accountDisplay);
            dataControl.SetMetaData("Is source display", isSourceDisplay.ToString());

            if (OnUIUpdate != null)
            {
                OnUIUpdate(null, null);
            }
        }

        public IDataControl GetDataControl() 
        { 
            return dataControl;
        }

        /// <summary>
        /// Resets the model to an empty tree and a map holding only the default tag and clears
        /// tasks, appointments and tags in the store. It does not take the lock, and it leaves the
        /// restore lists and account display as they are. Both counters restart at 1, keeping 0 for
        /// the root.
        /// </summary>
        public void ClearAll()
        {
            TagMapping = new Dictionary<int, string>();
            TagMapping[seltaRenConstant.DefaultTagID] = "default";
            RootTask = new Task();
            RootTask.ID = 0;

            TaskList = new List<ITask>();
            TaskMapping = new Dictionary<int, ITask>();
            TaskMapping.Add(RootTask.ID, RootTask);
            AppointmentList = new List<IAppointment>();
            AppointmentMapping = new Dictionary<int, IAppointment>();
            nextAppointmentID = 1;
            nextTaskID = 1;
            dataControl.ClearAllTasksAndAppointments();
            dataControl.ClearAllTagMappings();
        }
		
		/// <summary>
		/// Finds a tag ID for a restored label by exact, case-sensitive match; if several keys
		/// match, the last one iterated wins. When none matches, AddTagType adds it or returns a
		/// match that differs only in case.
		/// </summary>
		public int UpdateRestoredTag(string taglabel){
			int ret = -1;
			foreach(KeyValuePair<int, string> item in TagMapping){
				if(item.Value.Equals(taglabel))
					ret = item.Key;
			}
			if(ret == -1){
				ret = AddTagType(taglabel);
			}
			return ret;
		}
		
		/// <summary>
		/// The new entry's index in DeletedTasks is used as the key for every task of its subtree
		/// in the restore store, so the whole subtree can be found and removed together.
		/// </summary>
		private void AddRestoreTask(ITask task){
			this.DeletedTasks.Add(task);
			AddRestoredSubtree(task, DeletedTasks.Count - 1);
		}
		
		/// <summary>
		/// Refreshes each task's label from the current map before saving, so the restored task can
		/// later be matched to a tag by label even if IDs change; an unknown tag throws here.
		/// </summary>
		private void AddRestoredSubtree(ITask root, int index){
			root.TagLabel = TagMapping[root.Tag];
			dataControl.AddRestoredTask(root, index);
			foreach(ITask item in root.SonList){
				AddRestoredSubtree(item, index);
			}
		}
		
		/// <summary>
		/// Throws when the restore list is empty; callers can check IsRestoreTaskEnabled first.
		/// </summary>
		public ITask GetLastRestoredTask(){
			return DeletedTasks[DeletedTasks.Count - 1];
		}
		
		public IAppointment GetLastRestoredAppointment(){
			return DeletedAppointment[DeletedAppointment.Count - 1];
		}
		
		/// <summary>
		/// The label is stored with the appointment so RestoreAppointment can map it back to a tag
		/// by name.
		/// </summary>
		private void AddRestoreAppointment(IAppointment app){
			app.TagLabel = TagMapping[app.Tag];
			this.DeletedAppointment.Add(app);
			dataControl.AddRestoredAppointment(app, DeletedAppointment.Count - 1);
		}
		
		/// <summary>
		/// Restoring creates a new appointment with a new ID and hash code, its tag found again by
		/// label, and always in the "default" account, even when the deleted one was a "public
		/// resource". The old entry is then removed from the restore list and store.
		/// </summary>
		private void RestoreAppointment(IAppointment restoreApp){
			int tag = UpdateRestoredTag(restoreApp.TagLabel);
			AddAppointment(restoreApp.StartTime, restoreApp.EndTime, restoreApp.Title,
                                restoreApp.Description, restoreApp.Location, restoreApp.Repeat,
                                restoreApp.Warning, tag);
            DeleteAppointmentFromRestoreList(restoreApp);
		}
		
		/// <summary>
		/// Throws when the restore list is empty; callers can check IsRestoreAppointmentEnabled
		/// first.
		/// </summary>
		public void RestoreLastAppointment(){
			this.RestoreAppointment(DeletedAppointment[DeletedAppointment.Count - 1]);
		}
		
		public void RestoreAppointments(List<IAppointment> appRestores){
			foreach(IAppointment app in appRestores){
				RestoreAppointment(app);
			}
		}
		
		/// <summary>
		/// Removes the subtree from the restore store and reports whether any deleted tasks remain,
		/// which a caller can use to enable or disable a restore action.
		/// </summary>
		public bool DeleteTaskFromRestoreList(ITask task){
			this.DeletedTasks.Remove(task);
			DeleteRestoredSubtree(task);
			return this.IsRestoreTaskEnabled();
		}
		
		public bool IsRestoreTaskEnabled(){
			return !(DeletedTasks.Count == 0);
		}

        public bool IsRestoreAppointmentEnabled()
        {
            return !(DeletedAppointment.Count == 0);
        }
		
		/// <summary>
		/// Post-order, like GetTaskTree: children are removed from the store before their parent.
		/// </summary>
		private void DeleteRestoredSubtree(ITask root){
			foreach(ITask item in root.SonList){
				DeleteRestoredSubtree(item);
			}
			dataControl.RemoveRestoredTask(root);
		}
		
		/// <summary>
		/// Returns whether any deleted appointments remain after this one is dropped.
		/// </summary>
		public bool DeleteAppointmentFromRestoreList(IAppointment app){
			DeletedAppointment.Remove(app);
			dataControl.RemoveRestoredAppointment(app);
			return IsRestoreAppointmentEnabled();
		}
		
		public void DeleteAllRestoredAppointments(){
			DeletedAppointment.Clear();
			dataControl.CleanAllRestoredAppointments();
		}
		
		public void DeleteAllRestoredTasks(){
			DeletedTasks.Clear();
			dataControl.CleanAllRestoredTasks();
		}

        
        
        /// <summary>
        /// Takes the Mutex in the constructor and releases it in Dispose, so a using declaration
        /// holds the lock until the end of the enclosing method, early returns and exceptions
        /// included. A Mutex must be released by the thread that took it, so a LockManager must be
        /// disposed on the thread that created it.
        /// </summary>
        class LockManager : IDisposable
        {
            Mutex m_mutex = null;
            public LockManager(Mutex m)
            {
                m_mutex = m;
                // A null Mutex makes the lock a no-op on both entry and exit.
                if (m_mutex != null)
                {
                    m_mutex.WaitOne();
                }
            }

            public void Dispose()
            {
                if (m_mutex != null)
                {
                    m_mutex.ReleaseMutex();
                }
            }
        }
        #endregion
    }
}
