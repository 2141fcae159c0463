/*
 * Keeps a single SQLite database under the user's local application data folder and stores tasks,
 * appointments, tag labels, key/value metadata, shared-account display flags and "restored" copies
 * of tasks and appointments. The constructor builds the folder and file paths, creates the folder
 * and database file if they are missing, opens one connection and creates any missing tables. The
 * other methods all run their statements on that one connection, so the constructor must have
 * finished first. Most methods catch their own exceptions and return defaults or whatever rows
 * were read before the failure. Restored rows carry a group index, and reading them back sorts by
 * that index; restored tasks are also rebuilt into trees.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

using System.IO;
using System.Data;
using System.Data.SQLite;


namespace Data
{
  public class DataControl : seltaRenInterface.Data.IDataControl
  {
    /// <summary>
    /// The one open connection, set up in the constructor and shared by all query methods; the
    /// finalizer closes it.
    /// </summary>
    private DbConnection dbcon;
    private static string SoftwareName = "seltaRen";
    /// <summary>
    /// Can be empty on systems without a local application data folder; the constructor then falls
    /// back to a relative folder.
    /// </summary>
    private static string AppPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
    /// <summary>
    /// Static, so all instances share it; the constructor assigns it before any path is used.
    /// </summary>
    private static string FolderPath = string.Empty;

    private static string DatabaseName = "seltaRen.db3";
    /// <summary>
    /// Field initializers run before the constructor body, so this first uses FolderPath as it
    /// stands at that moment; the constructor then reassigns it in both branches.
    /// </summary>
    private string DatabasePath = Path.Combine(FolderPath, DatabaseName);

    /// <summary>
    /// Table names are placed straight into SQL text with String.Format, so they must stay valid
    /// SQLite identifiers.
    /// </summary>
    private static string TaskTable = "task";
    private static string RestoredTaskTable = "restoredTask";
    private static string RestoredAppointmentTable = "restoredAppointment";
    private static string AppointmentTable = "appointment";
    private static string Metadata = "meta";
    private static string TagTable = "tag";
    private static string SharedAccount = "shared";

    /// <summary>
    /// A Data.Task that also holds the group number read from curIndex, so restored tasks can be
    /// sorted and grouped and then handed back as plain ITask objects.
    /// </summary>
    private class TaskWithIndex : Data.Task
    {
      public int index;
    }

    private class ComparerTaskWithIndex : Comparer<TaskWithIndex>
    {
      /// <summary>
      /// Orders ascending by index: with a.index 3 and b.index 1 the result is 2, so b sorts first.
      /// </summary>
      public override int Compare(TaskWithIndex a, TaskWithIndex b)
      {
        return a.index - b.index;
      }
    }

    /// <summary>
    /// A Data.Appointment that also holds the curIndex value used to order restored appointments.
    /// </summary>
    private class AppointmentWithIndex : Data.Appointment
    {
      public int index;
    }

    private class ComparerAppointmentWithIndex : Comparer<seltaRenInterface.Data.IAppointment>
    {
      /// <summary>
      /// Declared over the interface so it can sort a List&lt;IAppointment&gt;. The casts need
      /// every element to be an AppointmentWithIndex, which holds for the list
      /// GetAllRestoredAppointments builds.
      /// </summary>
      public override int Compare(seltaRenInterface.Data.IAppointment a, seltaRenInterface.Data.IAppointment b)
      {
        return (a as AppointmentWithIndex).index - (b as AppointmentWithIndex).index;
      }
    }

    /// <summary>
    /// Setup order matters: folder, then database file, then open connection, then tables. Any
    /// failure along the way is rethrown to the caller, so no instance comes back without an open
    /// connection.
    /// </summary>
    public DataControl()
    {
        // With an empty AppPath, Path.Combine(String.Empty, "seltaRen") gives just "seltaRen", a
        // folder relative to the process's current directory.
        if (!String.IsNullOrEmpty(AppPath))
        {
            FolderPath = Path.Combine(AppPath, SoftwareName);
            DatabasePath = Path.Combine(FolderPath, DatabaseName);
        }
        else
        {
            FolderPath = Path.Combine(String.Empty, SoftwareName);
            DatabasePath = Path.Combine(FolderPath, DatabaseName);
        }
      
      // The folder has to exist before SQLiteConnection.CreateFile can place the database file
      // inside it.
      DirectoryInfo di = new DirectoryInfo(FolderPath);
      if (!di.Exists)
      {
        try
        {
          Directory.CreateDirectory(FolderPath);
        }
        catch (Exception e)
        {
          throw e;
        }
      }

      // CreateFile writes an empty database file; its tables are added later by CreateTables over
      // the open connection.
      FileInfo FI = new FileInfo(DatabasePath);
      if (!FI.Exists)
      {
        try
        {
          SQLiteConnection.CreateFile(DatabasePath);
        }
        catch (Exception e)
        {
          throw e;
        }
      }
      
      try
      {
        // The factory returns a provider-neutral DbConnection, and the rest of the class only
        // works through the Db* base types.
        DbProviderFactory factory = SQLiteFactory.Instance;
        dbcon = factory.CreateConnection();

        dbcon.ConnectionString = String.Format("DATA SOURCE={0}", DatabasePath);
        // The connection must be open before CreateTables, which runs its statements on dbcon.
        dbcon.Open();
        CreateTables();
      }
      catch (Exception e)
      {
        throw e;
      }

    }

    /// <summary>
    /// Adds an unnamed parameter. SQLite binds '?' placeholders by position, so callers must add
    /// values in the same order as the placeholders appear in CommandText.
    /// </summary>
    private static void AddParameter(DbCommand cmd, object value)
    {
      DbParameter param = cmd.CreateParameter();
      param.Value = value;
      cmd.Parameters.Add(param);
    }

    /// <summary>
    /// Runs on every construction. IF NOT EXISTS leaves existing tables and their rows untouched,
    /// so reopening a database keeps its data.
    /// </summary>
    private void CreateTables()
    {
      try
      {
        string query = null;
        // Main task table. Position and parentid link a task to its parent, and tag refers to a
        // key in the tag table.
        query = String.Format("CREATE TABLE IF NOT EXISTS " + "{0}"
            + "(" + "[id]"+"INT"+" PRIMARY KEY"
            + ",[duedate]"+"DATETIME"
            + ",[priority]"+"INT"
            + ",[isdone]"+"BOOLEAN"
            + ",[finishtime]"+"DATETIME"
            + ",[title]"+"NVARCHAR"
            + ",[description]"+"NVARCHAR"
            + ",[parentid]"+"INT"
            + ",[position]"+"INT"
            + ",[tag]" + "INT"
            + ",[hashcode]" + "NVARCHAR" 
            +")", TaskTable);

        DbCommand cmd = dbcon.CreateCommand();
        cmd.Connection = dbcon;
        cmd.CommandText = query;
        cmd.ExecuteNonQuery();

        // Same columns as the task table plus curIndex, the group a restored task belongs to, and
        // taglabel, a copy of the tag's label at the time the task was stored.
        query = String.Format("CREATE TABLE IF NOT EXISTS " + "{0}"
          + "(" + "[id]" + "INT" + " PRIMARY KEY"
          + ",[curIndex]" + "INT"
          + ",[duedate]" + "DATETIME"
          + ",[priority]" + "INT"
          + ",[isdone]" + "BOOLEAN"
          + ",[finishtime]" + "DATETIME"
          + ",[title]" + "NVARCHAR"
          + ",[description]" + "NVARCHAR"
          + ",[parentid]" + "INT"
          + ",[position]" + "INT"
          + ",[tag]" + "INT"
          + ",[hashcode]" + "NVARCHAR"
          + ",[taglabel]" + "NVARCHAR"
          + ")", RestoredTaskTable);

        cmd = dbcon.CreateCommand();
        cmd.Connection = dbcon;
        cmd.CommandText = query;
        cmd.ExecuteNonQuery();

        // Appointment table. Warning and repeat hold the integer values of the WarningType and
        // RepeatType enums.
        query = String.Format("CREATE TABLE IF NOT EXISTS " + "{0}"
            + "(" + "[id]"+"INT"+" PRIMARY KEY"
            + ",[starttime]"+"DATETIME"
            + ",[endtime]"+"DATETIME"
            + ",[description]"+"NVARCHAR"
            + ",[location]"+"NVARCHAR"
            + ",[title]"+"NVARCHAR"
            + ",[warning]"+"INT"
            + ",[repeat]"+"INT"
            + ",[tag]" + "INT"
            + ",[hashcode]" + "NVARCHAR"
            + ",[account]" + "NVARCHAR"
            + ")", AppointmentTable);
        cmd = dbcon.CreateCommand();
        cmd.CommandText = query;
        cmd.ExecuteNonQuery();

        // Restored appointments get the same extra curIndex and taglabel columns as restored
        // tasks, but no account column.
        query = String.Format("CREATE TABLE IF NOT EXISTS " + "{0}"
          + "(" + "[id]" + "INT" + " PRIMARY KEY"
          + ",[curIndex]"+"INT"
          + ",[starttime]" + "DATETIME"
          + ",[endtime]" + "DATETIME"
          + ",[description]" + "NVARCHAR"
          + ",[location]" + "NVARCHAR"
          + ",[title]" + "NVARCHAR"
          + ",[warning]" + "INT"
          + ",[repeat]" + "INT"
          + ",[tag]" + "INT"
          + ",[hashcode]" + "NVARCHAR"
          + ",[taglabel]" + "NVARCHAR"
          + ")", RestoredAppointmentTable);
        cmd = dbcon.CreateCommand();
        cmd.CommandText = query;
        cmd.ExecuteNonQuery();

        // The key is the primary key, so there is at most one row per key, which lets GetMetaData
        // and SetMetaData look at only the first row found.
        query = String.Format("CREATE TABLE IF NOT EXISTS " + "{0}"
            + "(" + "[key]"+"NVARCHAR PRIMARY KEY"
            + ", [value]"+"NVARCHAR"
            + ")", Metadata);
        cmd = dbcon.CreateCommand();
        cmd.CommandText = query;
        cmd.ExecuteNonQuery();

        // Tag ids are the primary key, so inserting an id that already exists fails instead of
        // adding a second label.
        query = String.Format("CREATE TABLE IF NOT EXISTS " + "{0}"
            + "(" + "[key]" + "INT PRIMARY KEY"
            + ", [value]" + "NVARCHAR"
            + ")", TagTable);
        cmd = dbcon.CreateCommand();
        cmd.CommandText = query;
        cmd.ExecuteNonQuery();

        // One row per account name, with the display flag stored as text.
        query = String.Format("CREATE TABLE IF NOT EXISTS " + "{0}"
            + "(" + "[acc]" + "NVARCHAR PRIMARY KEY"
            + ", [value]" + "NVARCHAR"
            + ")", SharedAccount);
        cmd = dbcon.CreateCommand();
        cmd.CommandText = query;
        cmd.ExecuteNonQuery();

        // On a new database this inserts the default tag row. On later runs the insert hits the
        // primary key and AddTagType swallows the error, so an existing label stays; if the row
        // was deleted since, it is added again.
        this.AddTagType(seltaRenInterface.seltaRenConstant.DefaultTagID, "default");
      }
      catch (Exception e)
      {
        throw e;
      }
    }

    // Task and Appointment.
    public List<seltaRenInterface.Data.ITask> GetAllTasks()
    {
        // Reads every task row into new Data.Task objects, putting defaults in place of NULL
        // columns. If an exception is thrown, reading stops and the rows read so far are returned,
        // so the list may be empty but is never null.
        List<seltaRenInterface.Data.ITask> tasklist = new List<seltaRenInterface.Data.ITask>();
        try
        {
            string query = null;
            query = String.Format("SELECT * FROM " + "{0}", TaskTable);
            DbCommand cmd = dbcon.CreateCommand();
            cmd.CommandText = query;

            DbDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                seltaRenInterface.Data.ITask current_task = new Data.Task();
                // NULL defaults used below: empty strings, NORMAL priority, not done,
                // DateTime.MinValue for times, int.MinValue as "no value" for position, parent and
                // id, and DefaultTagID for tag.
                if (reader["title"] == System.DBNull.Value)
                {
                    current_task.Title = String.Empty;
                }
                else
                {
                    current_task.Title = (string)reader["title"];
                }

                if (reader["priority"] == System.DBNull.Value)
                {
                    current_task.Priority = seltaRenInterface.PriorityType.NORMAL;
                }
                else
                {
                    // The stored integer is unboxed straight into the enum; a number with no named
                    // enum member still comes through as that number.
                    current_task.Priority = (seltaRenInterface.PriorityType)reader["priority"];
                }

                if (reader["position"] == System.DBNull.Value)
                {
                    current_task.Position = int.MinValue;
                }
                else
                {
                    current_task.Position = (int)reader["position"];
                }

                if (reader["parentid"] == System.DBNull.Value)
                {
                    current_task.ParentID = int.MinValue;
                }
                else
                {
                    current_task.ParentID = (int)reader["parentid"];
                }

                if (reader["isdone"] == System.DBNull.Value)
                {
                    current_task.IsDone = false;
                }
                else
                {
                    current_task.IsDone = (bool)reader["isdone"];
                }

                if (reader["id"] == System.DBNull.Value)
                {
                    current_task.ID = int.MinValue;
                }
                else
                {
                    current_task.ID = (int)reader["id"];
                }

                if (reader["finishtime"] == System.DBNull.Value)
                {
                    current_task.FinishTime = DateTime.MinValue;
                }
                else
                {
                    current_task.FinishTime = (DateTime)reader["finishtime"];
                }

                if (reader["duedate"] == System.DBNull.Value)
                {
                    current_task.DueDate = DateTime.MinValue;
                }
                else
                {
                    current_task.DueDate = (DateTime)reader["duedate"];
                }

                if (reader["description"] == System.DBNull.Value)
                {
                    current_task.Description = String.Empty;
                }
                else
                {
                    current_task.Description = (string)reader["description"];
                }

                if (reader["tag"] == System.DBNull.Value)
                {
                    current_task.Tag = seltaRenInterface.seltaRenConstant.DefaultTagID;
                }
                else
                {
                    current_task.Tag = (int)reader["tag"];
                }

                if (reader["hashcode"] == System.DBNull.Value)
                {
                    current_task.HashCode = String.Empty;
                }
                else
                {
                    current_task.HashCode = (string)reader["hashcode"];
                }

                // Tasks are returned as a flat list; no parent/child links are built here, even
                // though parentid is read.
                tasklist.Add(current_task);
            }
        }
        catch (Exception)
        {
        }
        return tasklist;
    }

    private seltaRenInterface.Data.ITask LoadTask(DataRow row)
    {
      seltaRenInterface.Data.ITask task = new Data.Task();
      DataTable tb = row.Table;
      
      for (int i = 0; i < tb.Columns.Count; i++)
      {
        string caption = tb.Columns[i].Caption;

        switch (caption)
        {
          case "id":
            {
              task.ID = (int)row[i];
            }
            break;
          case "duedate":
            {
              task.DueDate = (DateTime)row[i];
            }
            break;
          case "priority":
            {
              task.Priority = (seltaRenInterface.PriorityType)row[i];
            }
            break;
          case "isdone":
            {
              task.IsDone = (bool)row[i];
            }
            break;
          case "finishtime":
            {
              task.FinishTime = (DateTime)row[i];
            }
            break;
          case "title":
            {
              task.Title = (string)row[i];
            }
            break;
          case "description":
            {
              task.Description = (string)row[i];
            }
            break;
          case "parentid":
            {
              task.ParentID = (int)row[i];
            }
            break;
          case "position":
            {
              task.Position = (int)row[i];
            }
            break;
          case "tag":
            {
              task.Tag = (int)row[i];
            }
            break;
          case "hashcode":
            {
              task.HashCode = (string)row[i];
            }
            break;
        }
      }

      return task;
    }

    public List<seltaRenInterface.Data.IAppointment> GetAllAppointments()
    {
      // Reads every appointment row. Unlike the other columns, id is cast without a NULL check, so
      // a NULL id throws, stops the loop and returns the appointments read so far. The exception
      // text is written to the console.
      List<seltaRenInterface.Data.IAppointment> applist = new List<seltaRenInterface.Data.IAppointment>();
      try
      {
        string query = null;
        query = String.Format("SELECT * FROM " + "{0}", AppointmentTable);
        DbCommand cmd = dbcon.CreateCommand();
        cmd.CommandText = query;

        DbDataReader reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            seltaRenInterface.Data.IAppointment current_app = new Data.Appointment();
          current_app.ID = (int)reader["id"];
          if (reader["starttime"] == System.DBNull.Value)
          {
            current_app.StartTime = DateTime.MinValue;
          }
          else
          {
            current_app.StartTime = (DateTime)reader["starttime"];
          }

          if (reader["endtime"] == System.DBNull.Value)
          {
            current_app.EndTime = DateTime.MinValue;
          }
          else
          {
            current_app.EndTime = (DateTime)reader["endtime"];
          }

          if (reader["location"] == System.DBNull.Value)
          {
            current_app.Location = String.Empty;
          }
          else
          {
            current_app.Location = (string)reader["location"];
          }

          if (reader["title"] == System.DBNull.Value)
          {
            current_app.Title = String.Empty;
          }
          else
          {
            current_app.Title = (string)reader["title"];
          }

          if (reader["description"] == System.DBNull.Value)
          {
            current_app.Description = String.Empty;
          }
          else
          {
            current_app.Description = (string)reader["description"];
          }

          if (reader["warning"] == System.DBNull.Value)
          {
            current_app.Warning = seltaRenInterface.WarningType.NONE;
          }
          else
          {
            current_app.Warning = (seltaRenInterface.WarningType)reader["warning"];
          }

          if (reader["repeat"] == System.DBNull.Value)
          {
            current_app.Repeat = seltaRenInterface.RepeatType.ONCE;
          }
          else
          {
            current_app.Repeat = (seltaRenInterface.RepeatType)reader["repeat"];
          }

          if (reader["tag"] == System.DBNull.Value)
          {
              current_app.Tag = seltaRenInterface.seltaRenConstant.DefaultTagID;
          }
          else
          {
            current_app.Tag = (int)reader["tag"];
          }

          if (reader["hashcode"] == System.DBNull.Value)
          {
            current_app.HashCode = String.Empty;
          }
          else
          {
            current_app.HashCode = (string)reader["hashcode"];
          }

          // Appointments saved without an account read back as "default".
          if (reader["account"] == System.DBNull.Value)
          {
              current_app.Account = "default";
          }
          else
          {
              current_app.Account = (string)reader["account"];
          }

          applist.Add(current_app);
        }
      }
      catch (Exception e)
      {
          Console.WriteLine(e.ToString());
      }
      return applist;
    }

    public List<seltaRenInterface.Data.IAppointment> GetAppointmentsByDay(DateTime day)
    {
      // Returns the appointments whose end time falls within the calendar day of day; the time of
      // day in the argument is ignored.
      List<seltaRenInterface.Data.IAppointment> applist = new List<seltaRenInterface.Data.IAppointment>();
      try
      {
        // D4 and D2 pad with zeros: month 3, day 5 gives "-03-05 00:00:00" after the four-digit
        // year, and the upper bound ends at "23:59:59".
        string minday = String.Format("{0:D4}-{1:D2}-{2:D2} 00:00:00", day.Year, day.Month, day.Day);
        string maxday = String.Format("{0:D4}-{1:D2}-{2:D2} 23:59:59", day.Year, day.Month, day.Day);
        
        string query = null;
        // Only endtime is filtered. An appointment that starts on this day but ends on the next is
        // not returned, and one that started on an earlier day but ends on this day is.
        query = String.Format("SELECT * FROM " + "{0}" + " WHERE endtime <= datetime('{1}') AND endtime >= datetime('{2}') ", AppointmentTable, maxday, minday);
        DbCommand cmd = dbcon.CreateCommand();
        cmd.CommandText = query;

        DbDataReader reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            seltaRenInterface.Data.IAppointment current_app = new Data.Appointment();
          // Here id, starttime, endtime, warning and repeat are cast without NULL checks, and
          // account is not read. A NULL in any of those columns throws, and the catch below
          // returns the partial list without printing anything.
          current_app.ID = (int)reader["id"];
          current_app.StartTime = (DateTime)reader["starttime"];
          current_app.EndTime = (DateTime)reader["endtime"];

          if (reader["description"] == System.DBNull.Value)
          {
            current_app.Description = String.Empty;
          }
          else
          {
            current_app.Description = (string)reader["description"];
          }

          if (reader["location"] == System.DBNull.Value)
          {
            current_app.Location = String.Empty;
          }
          else
          {
            current_app.Location = (string)reader["location"];
          }

          if (reader["title"] == System.DBNull.Value)
          {
            current_app.Title = String.Empty;
          }
          else
          {
            current_app.Title = (string)reader["title"];
          }

          current_app.Warning = (seltaRenInterface.WarningType)reader["warning"];
          current_app.Repeat = (seltaRenInterface.RepeatType)reader["repeat"];

          if (reader["tag"] == System.DBNull.Value)
          {
              current_app.Tag = seltaRenInterface.seltaRenConstant.DefaultTagID;
          }
          else
          {
            current_app.Tag = (int)reader["tag"];
          }

          if (reader["hashcode"] == System.DBNull.Value)
          {
            current_app.HashCode = String.Empty;
          }
          else
          {
            current_app.HashCode = (string)reader["hashcode"];
          }

          applist.Add(current_app);
        }
      }
      catch (Exception)
      {
      }
      return applist;
    }

    public List<seltaRenInterface.Data.IAppointment> GetAppointmentsByMonth(DateTime month)
    {
      // Same query as GetAppointmentsByDay, with bounds for a whole month.
      List<seltaRenInterface.Data.IAppointment> applist = new List<seltaRenInterface.Data.IAppointment>();
      try
      {
        // The two bound strings come from Utility helpers and are each wrapped in SQLite's
        // datetime() in the query; the filter again uses only endtime.
        string minday = UtilitySpace.Utility.CreateMonthFirstDay(month.Year, month.Month);
        string maxday = UtilitySpace.Utility.CreateMonthLastDay(month.Year, month.Month);
        string query = null;
        query = String.Format("SELECT * FROM " + "{0}" + " WHERE endtime <= datetime('{1}') AND endtime >= datetime('{2}')", AppointmentTable, maxday, minday);
        DbCommand cmd = dbcon.CreateCommand();
        cmd.CommandText = query;

        DbDataReader reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            seltaRenInterface.Data.IAppointment current_app = new Data.Appointment();
          current_app.ID = (int)reader["id"];
          current_app.StartTime = (DateTime)reader["starttime"];
          current_app.EndTime = (DateTime)reader["endtime"];

          if (reader["description"] == System.DBNull.Value)
          {
            current_app.Description = String.Empty;
          }
          else
          {
            current_app.Description = (string)reader["description"];
          }

          if (reader["location"] == System.DBNull.Value)
          {
            current_app.Location = String.Empty;
          }
          else
          {
            current_app.Location = (string)reader["location"];
          }

          if (reader["title"] == System.DBNull.Value)
          {
            current_app.Title = String.Empty;
          }
          else
          {
            current_app.Title = (string)reader["title"];
          }

          current_app.Warning = (seltaRenInterface.WarningType)reader["warning"];
          current_app.Repeat = (seltaRenInterface.RepeatType)reader["repeat"];

          if (reader["tag"] == System.DBNull.Value)
          {
              current_app.Tag = seltaRenInterface.seltaRenConstant.DefaultTagID;
          }
          else
          {
            current_app.Tag = (int)reader["tag"];
          }

          if (reader["hashcode"] == System.DBNull.Value)
          {
            current_app.HashCode = String.Empty;
          }
          else
          {
            current_app.HashCode = (string)reader["hashcode"];
          }

          applist.Add(current_app);
        }
      }
      catch (Exception)
      {
      }
      return applist;
    }

    public void AddTask(seltaRenInterface.Data.ITask task)
    {
      // Inserts one task row with the id taken from the task, so ids are chosen by the caller. An
      // id that already exists breaks the primary key, and the insert is dropped without notice.
      try
      {
        string query = null;
        uint ParamCount = 11;
        
        // The eleven '?' placeholders bind by position, so the column list, ParamCount and the
        // Parameters[0..10] assignments below must stay in the same order.
        query = String.Format("INSERT INTO " + "{0}" + " (id,duedate,priority,isdone,finishtime,title,description,parentid,position,tag,hashcode)" + " VALUES(?,?,?,?,?,?,?,?,?,?,?)", TaskTable);

        DbCommand cmd = dbcon.CreateCommand();
        cmd.CommandText = query;

        for (uint i = 0; i < ParamCount; i++)
        {
          cmd.Parameters.Add(cmd.CreateParameter());
        }

        cmd.Parameters[0].Value = task.ID;
        // Dates are passed as DateTime objects for the provider to format, while UpdateTask passes
        // them as strings from GetDateTimeString through datetime().
        cmd.Parameters[1].Value = task.DueDate;
        cmd.Parameters[2].Value = (int)task.Priority;
        cmd.Parameters[3].Value = task.IsDone;
        cmd.Parameters[4].Value = task.FinishTime;
        cmd.Parameters[5].Value = task.Title;
        cmd.Parameters[6].Value = task.Description;
        cmd.Parameters[7].Value = task.ParentID;
        cmd.Parameters[8].Value = task.Position;
        cmd.Parameters[9].Value = task.Tag;
        cmd.Parameters[10].Value = task.HashCode;
        cmd.ExecuteNonQuery();
      }
      catch (Exception)
      {
      }
    }

    public void RemoveTask(seltaRenInterface.Data.ITask task)
    {
      try
      {
        // The id is formatted into the SQL text as a number. Only the matching row is deleted;
        // tasks whose parentid points to it keep their rows.
        DbCommand cmd = dbcon.CreateCommand();
        string query = null;
        query = String.Format("DELETE FROM " + "{0}" +" WHERE id=" + "{1}", TaskTable, task.ID);
        cmd.CommandText = query;

        cmd.ExecuteNonQuery();
      }
      catch (Exception)
      {
      }
    }

    public void CleanAllTask()
    {
      return;
    }

    public List<string> GetAllRecycleTaskHashCode()
    {
      return null;
    }

    public void UpdateTask(seltaRenInterface.Data.ITask task)
    {
      // Overwrites every stored column of the row whose id matches task.ID. If no row has that id,
      // nothing changes and no row is inserted.
      try
      {
        DbCommand cmd = dbcon.CreateCommand();
        string query = null;
        int IsDone;
        // A done task is stored as -1 and an open one as 0; GetAllTasks reads the column back
        // through a bool cast.
        if (task.IsDone)
        {
          IsDone = -1;
        }
        else
        {
          IsDone = 0;
        }
        // The times are bound as strings and passed through SQLite's datetime(), which rewrites
        // them in SQLite's own date-time text form before they are stored.
        query = String.Format
          ("UPDATE {0} SET duedate=datetime(?),priority=?,"
          + "isdone=?,finishtime=datetime(?),title=?,description=?"
          + ",parentid=?,position=?,tag=?,hashcode=? WHERE id=?",
          TaskTable);
          
        cmd.CommandText = query;
        AddParameter(cmd, UtilitySpace.Utility.GetDateTimeString(task.DueDate));
        AddParameter(cmd, (int)task.Priority);
        AddParameter(cmd, IsDone);
        AddParameter(cmd, UtilitySpace.Utility.GetDateTimeString(task.FinishTime));
        AddParameter(cmd, task.Title);
        AddParameter(cmd, task.Description);
        AddParameter(cmd, task.ParentID);
        AddParameter(cmd, task.Position);
        AddParameter(cmd, task.Tag);
        AddParameter(cmd, task.HashCode);
        // The id goes last because it binds to the WHERE placeholder, which follows the ten SET
        // placeholders.
        AddParameter(cmd, task.ID);
          
        cmd.ExecuteNonQuery();
      }
      catch (Exception)
      {
      }
    }

    public void AddAppointment(seltaRenInterface.Data.IAppointment app)
    {
      // Same pattern as AddTask: caller-chosen id, positional parameters, and a duplicate id
      // dropped without notice. It also stores the account.
      try
      {
        string query = null;
        uint ParamCount = 11;
        
        query = String.Format("INSERT INTO " + "{0}" + " (id,starttime,endtime,description,location,title,warning,repeat,tag,hashcode,account)" + " VALUES(?,?,?,?,?,?,?,?,?,?,?)", AppointmentTable);

        DbCommand cmd = dbcon.CreateCommand();
        cmd.CommandText = query;

        for (uint i = 0; i < ParamCount; i++)
        {
          cmd.Parameters.Add(cmd.CreateParameter());
        }

        // Parameters[0..10] must follow the column order in the INSERT text above.
        cmd.Parameters[0].Value = app.ID;
        cmd.Parameters[1].Value = app.StartTime;
        cmd.Parameters[2].Value = app.EndTime;
        cmd.Parameters[3].Value = app.Description;
        cmd.Parameters[4].Value = app.Location;
        cmd.Parameters[5].Value = app.Title;
        cmd.Parameters[6].Value = (int)app.Warning;
        cmd.Parameters[7].Value = (int)app.Repeat;
        cmd.Parameters[8].Value = app.Tag;
        cmd.Parameters[9].Value = app.HashCode;
        cmd.Parameters[10].Value = app.Account;
        cmd.ExecuteNonQuery();
      }
      catch (Exception)
      {
      }
    }

    public void RemoveAppointment(seltaRenInterface.Data.IAppointment app)
    {
      try
      {
        // Deletes only the appointment row with the matching id; an id that doesn't exist deletes
        // nothing.
        DbCommand cmd = dbcon.CreateCommand();
        string query = null;
        query = String.Format("DELETE FROM " + "{0}" + " WHERE id=" + "{1}", AppointmentTable, app.ID);
        cmd.CommandText = query;

        cmd.ExecuteNonQuery();
      }
      catch (Exception)
      {
      }
    }

    public void CleanAllAppointment()
    {
      return;
    }

    public List<string> GetAllRecycleAppointmentHashCode()
    {
      return null;
    }

    public void UpdateAppointment(seltaRenInterface.Data.IAppointment app)
    {
      // Overwrites all columns, account included, of the appointment whose id matches app.ID; a
      // missing id changes nothing.
      try
      {
        DbCommand cmd = dbcon.CreateCommand();
        string query = null;

        query = String.Format
          ("UPDATE {0} SET starttime=datetime(?),endtime=datetime(?),description=?,location=?," +
          "title=?,warning=?,repeat=?,tag=?,hashcode=?,account=? WHERE id=?",
          AppointmentTable);

        // Eleven parameters in placeholder order: two times, seven columns, then the id for the
        // WHERE clause.
        cmd.CommandText = query;
        AddParameter(cmd, UtilitySpace.Utility.GetDateTimeString(app.StartTime));
        AddParameter(cmd, UtilitySpace.Utility.GetDateTimeString(app.EndTime));
        AddParameter(cmd, app.Description);
        AddParameter(cmd, app.Location);
        AddParameter(cmd, app.Title);
        AddParameter(cmd, (int)app.Warning);
        AddParameter(cmd, (int)app.Repeat);
        AddParameter(cmd, app.Tag);
        AddParameter(cmd, app.HashCode);
        AddParameter(cmd, app.Account);
        AddParameter(cmd, app.ID);
        cmd.ExecuteNonQuery();
      }
      catch (Exception)
      {
      }
    }

    public void GetMetaData(string key, out string value)
    {
      // value is set to empty first, so a missing key, a NULL value or a failed query all come
      // back as String.Empty.
      value = String.Empty;
      try
      {
        DbCommand cmd = dbcon.CreateCommand();
        string query = null;
        query = String.Format(
          "SELECT * FROM " + "{0}" + " WHERE key=?", Metadata);
        cmd.CommandText = query;
        AddParameter(cmd, key);

        DbDataReader reader = cmd.ExecuteReader();
        // The loop body always breaks after the first row; because key is the primary key, there
        // is at most one row anyway.
        while (reader.Read())
        {
          if (reader["value"] == System.DBNull.Value)
          {
            break;
          }
          
          value = (string)reader["value"];
          break;
        }
      }
      catch (Exception)
      {
        value = String.Empty;
      }
    }

    public void SetMetaData(string key, string value)
    {
      // Upserts in two steps: first look for the key, then either insert a new row or update the
      // existing one. The steps run as separate statements, not in a transaction.
      bool IfFind = false;
      try
      {
        DbCommand cmd = dbcon.CreateCommand();
        string query = null;
        query = String.Format(
          "SELECT * FROM " + "{0}" + " WHERE key=?", Metadata);
        cmd.CommandText = query;
        AddParameter(cmd, key);

        DbDataReader reader = cmd.ExecuteReader();
        // If the lookup itself throws, IfFind stays false and an insert is tried; if the key does
        // exist, that insert fails on the primary key and is swallowed, leaving the old value.
        IfFind = false;
        while (reader.Read())
        {
          IfFind = true;
          break;
        }
      }
      catch (Exception)
      {
      }
      
      if (!IfFind)
      {
        try
        {
          DbCommand cmd = dbcon.CreateCommand();
          string query = null;
          query = String.Format(
            "INSERT INTO " + "{0}" + " (key,value)" + " VALUES(?,?)", Metadata);

          cmd.CommandText = query;
          AddParameter(cmd, key);
          AddParameter(cmd, value);
          cmd.ExecuteNonQuery();
        }
        catch (Exception)
        {
        }
      }
      else
      {
        try
        {
          DbCommand cmd = dbcon.CreateCommand();
          string query = null;
          query = String.Format(
            "UPDATE {0} SET value=? WHERE key=?", Metadata);

          cmd.CommandText = query;
          // Value is added before key because the UPDATE text has the value placeholder first.
          AddParameter(cmd, value);
          AddParameter(cmd, key);
          cmd.ExecuteNonQuery();
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Closes the connection when the object is collected. If the constructor threw before dbcon
    /// was set, there is nothing to close.
    /// </summary>
    ~DataControl()
    {
      try
      {
        if (dbcon != null && dbcon.State != ConnectionState.Closed)
        {
          dbcon.Close();
        }
      }
      catch (ObjectDisposedException)
      {
        // At process exit the connection may be finalized first; it is then closed already.
      }
    }

    public void AddTaskSet(List<seltaRenInterface.Data.ITask> taskSet)
    {
      // Adds each task through AddTask as its own statement, with no transaction. AddTask catches
      // its own errors, so one failed item (a duplicate id, for example) is skipped and the rest
      // are still added. This catch only sees errors from the loop itself, such as a null list.
      try
      {
        foreach (seltaRenInterface.Data.ITask task in taskSet)
        {
          this.AddTask(task);
        }
      }
      catch
      {
      }
    }

    public void UpdateTaskSet(List<seltaRenInterface.Data.ITask> tasklist)
    {
      // Calls UpdateTask once per item; ids not in the table are passed over without error.
      try
      {
        foreach (seltaRenInterface.Data.ITask task in tasklist)
        {
          this.UpdateTask(task);
        }
      }
      catch
      {
      }
    }

    public void RemoveTaskSet(List<seltaRenInterface.Data.ITask> tasklist)
    {
      // Calls RemoveTask per item, which deletes only rows whose id matches; child rows are not
      // followed.
      try
      {
        foreach (seltaRenInterface.Data.ITask task in tasklist)
        {
          this.RemoveTask(task);
        }
      }
      catch
      {
      }
    }

    public void AddAppointmentSet(List<seltaRenInterface.Data.IAppointment> appointmentlist)
    {
      // Each appointment is inserted separately through AddAppointment; duplicates are skipped and
      // the rest still go in.
      try
      {
        foreach (seltaRenInterface.Data.IAppointment app in appointmentlist)
        {
          this.AddAppointment(app);
        }
      }
      catch
      {
      }
    }

    public void ClearAllTasksAndAppointments()
    {
      // Empties the task table, then the appointment table. If the first delete throws, the second
      // is not run. Restored tables, tags, metadata and account flags are left alone.
      try
      {
        DbCommand cmd = dbcon.CreateCommand();
        string query = null;
        query = String.Format("DELETE FROM {0}", TaskTable);
        cmd.CommandText = query;
        cmd.ExecuteNonQuery();

        DbCommand cmd2 = dbcon.CreateCommand();
        string query2 = null;
        query2 = String.Format("DELETE FROM {0}", AppointmentTable);
        cmd2.CommandText = query2;
        cmd2.ExecuteNonQuery();
      }
      catch
      {
      }
    }

    // Tag add/del/change
    #region TagControl
    public int AddTagType(int id, String label)
    {
        // The id is formatted into the SQL text and the label is bound. An id already in the table
        // fails on the primary key and is swallowed, so the existing label is kept rather than
        // replaced.
        try
        {
            string query = null;
            query = String.Format("INSERT INTO " + "{0}" + " (key,value)" + " VALUES({1},?)", TagTable, id);
            DbCommand cmd = dbcon.CreateCommand();
            cmd.CommandText = query;
            AddParameter(cmd, label);
            cmd.ExecuteNonQuery();
        }
        catch
        {
        }
        // Returns 0 whether or not the insert succeeded.
        return 0;
    }
    
    public void RemoveTagType(int id)
    {
        // Deletes the tag, then moves any task or appointment using it to DefaultTagID. The
        // restored tables keep their tag values, and the three statements are not wrapped in a
        // transaction.
        try
        {
            DbCommand cmd = dbcon.CreateCommand();
            string query = null;
            query = String.Format("DELETE FROM " + "{0}" + " WHERE key=" + "{1}", TagTable, id);
            cmd.CommandText = query;
            cmd.ExecuteNonQuery();

            // If id is DefaultTagID itself, the default row is deleted and these two updates
            // change nothing, since tag already equals the default; the default row comes back the
            // next time CreateTables runs.
            query = String.Format("UPDATE {0} SET tag={1} WHERE tag={2}", TaskTable, seltaRenInterface.seltaRenConstant.DefaultTagID, id);
            cmd = dbcon.CreateCommand();
            cmd.CommandText = query;
            cmd.ExecuteNonQuery();

            query = String.Format("UPDATE {0} SET tag={1} WHERE tag={2}", AppointmentTable, seltaRenInterface.seltaRenConstant.DefaultTagID, id);
            cmd = dbcon.CreateCommand();
            cmd.CommandText = query;
            cmd.ExecuteNonQuery();
        }
        catch
        {
        }
    }

    public void UpdateTagType(int id, String new_label)
    {
        // Only changes the label of an existing id; an id not in the table updates zero rows and
        // adds nothing.
        try
        {
            DbCommand cmd = dbcon.CreateCommand();
            string query = null;
            query = String.Format("UPDATE {0} SET value = ? WHERE key={1}", TagTable, id);
            cmd.CommandText = query;
            AddParameter(cmd, new_label);
            cmd.ExecuteNonQuery();
        }
        catch
        {
        }
    }

    public Dictionary<int, string> GetTagDict()
    {
        // Builds id-to-label pairs from the tag table, with NULL labels read as empty strings. On
        // a failure, such as a NULL key that can't be cast, it returns the pairs read so far.
        Dictionary<int, String> current_tag = new Dictionary<int, string>();
        try
        {
          string query = null;
          query = String.Format("SELECT * FROM " + "{0}", TagTable);
          DbCommand cmd = dbcon.CreateCommand();
          cmd.CommandText = query;

          DbDataReader reader = cmd.ExecuteReader();
          while (reader.Read())
          {
              int key = (int)reader["key"];
              String value;
            if (reader["value"] == System.DBNull.Value)
            {
              value = String.Empty;
            }
            else
            {
              value = (string)reader["value"];
            }

            // Dictionary.Add would throw on a repeated key, but key is the table's primary key, so
            // each id appears once.
            current_tag.Add(key, value);
          }

        }
        catch (Exception)
        {
        }

        return current_tag;
    }

    public void AddTagDict(Dictionary<int, string> TagMapping)
    {
        // Goes through AddTagType, so ids already in the table keep their old labels. Replacing
        // labels wholesale takes ClearAllTagMappings first.
        try
        {
            foreach (int tag_key in TagMapping.Keys)
            {
                this.AddTagType(tag_key, TagMapping[tag_key]);
            }
        }
        catch
        {
        }
    }

    public void ClearAllTagMappings()
    {
        // Removes every label, the default one included. Task and appointment tag values are not
        // touched, and CreateTables puts the default row back on the next construction.
        try
        {
            DbCommand cmd = dbcon.CreateCommand();
            string query = null;
            query = String.Format("DELETE FROM {0}", TagTable);
            cmd.CommandText = query;
            cmd.ExecuteNonQuery();
        }
        catch
        {
        }
    }
    #endregion


    public Dictionary<string, bool> GetSharedAccountDisplay()
    {
        // Maps each stored account name to its display flag. Any failure, including a NULL in
        // either column, makes the method return null rather than an empty or partial dictionary.
        try
        {
          DbCommand cmd = dbcon.CreateCommand();
          string query = null;
          query = String.Format("SELECT * FROM {0}", SharedAccount);
          cmd.CommandText = query;
          DbDataReader tpReader = cmd.ExecuteReader();
          Dictionary<string, bool> acc2Disp = new Dictionary<string,bool>();
          while (tpReader.Read())
          {
              bool display = true;
              // The flag is stored as bool.ToString(), and bool.TryParse ignores case: "False"
              // reads as false, while text that doesn't parse, such as "no", falls back to true.
              acc2Disp.Add((string)tpReader["acc"], bool.TryParse((string)tpReader["value"], out display) ? display : true);
          }
          return acc2Disp;
        }
        catch
        { }
        return null;
    }

    public void SetAccountDisplay(Dictionary<string, bool> accountDisplay)
    {
          // Replaces the whole table: it deletes all rows, then inserts one row per pair. There is
          // no catch and no transaction, so an exception reaches the caller and can leave the
          // table empty or only partly filled.
          DbCommand cmd = dbcon.CreateCommand();
          string query = null;
          query = String.Format("DELETE FROM {0}", SharedAccount);
          cmd.CommandText = query;
          cmd.ExecuteNonQuery();

          foreach (KeyValuePair<string, bool> epair in accountDisplay)
          {
            // A new command is made for each pair, so parameters from the previous pair are not
            // carried over.
            query = String.Format("INSERT INTO {0}", SharedAccount);
            query += " (acc,value)";
            query += " VALUES(?,?)";
            cmd = dbcon.CreateCommand();
            cmd.CommandText = query;
            AddParameter(cmd, epair.Key);
            // The flag is saved as "True" or "False", which GetSharedAccountDisplay parses back.
            AddParameter(cmd, epair.Value.ToString());
            cmd.ExecuteNonQuery();
          }
    }
    #region Restore&Recovery

    public List<seltaRenInterface.Data.ITask> GetAllRestoredTasks(out int maxID)
    {
        // Reads all restored task rows, then groups them by curIndex and rebuilds one tree per
        // group. Only the roots are returned; other tasks can be reached through their parents.
        // maxID gets the largest id over all rows read, or 0 if no row has a larger one.
        List<TaskWithIndex> tasklistWithIndex = new List<TaskWithIndex>();
        List<seltaRenInterface.Data.ITask> tasklist = new List<seltaRenInterface.Data.ITask>();
        maxID = 0;
        try
        {
            string query = null;
            query = String.Format("SELECT * FROM " + "{0}", RestoredTaskTable);
            DbCommand cmd = dbcon.CreateCommand();
            cmd.CommandText = query;

            DbDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                TaskWithIndex current_task = new TaskWithIndex();
                if (reader["title"] == System.DBNull.Value)
                {
                    current_task.Title = String.Empty;
                }
                else
                {
                    current_task.Title = (string)reader["title"];
                }

                if (reader["priority"] == System.DBNull.Value)
                {
                    current_task.Priority = seltaRenInterface.PriorityType.NORMAL;
                }
                else
                {
                    current_task.Priority = (seltaRenInterface.PriorityType)reader["priority"];
                }

                if (reader["position"] == System.DBNull.Value)
                {
                    current_task.Position = int.MinValue;
                }
                else
                {
                    current_task.Position = (int)reader["position"];
                }

                if (reader["parentid"] == System.DBNull.Value)
                {
                    current_task.ParentID = int.MinValue;
                }
                else
                {
                    current_task.ParentID = (int)reader["parentid"];
                }

                if (reader["isdone"] == System.DBNull.Value)
                {
                    current_task.IsDone = false;
                }
                else
                {
                    current_task.IsDone = (bool)reader["isdone"];
                }

                if (reader["id"] == System.DBNull.Value)
                {
                    current_task.ID = int.MinValue;
                }
                else
                {
                    current_task.ID = (int)reader["id"];
                }

                if (reader["finishtime"] == System.DBNull.Value)
                {
                    current_task.FinishTime = DateTime.MinValue;
                }
                else
                {
                    current_task.FinishTime = (DateTime)reader["finishtime"];
                }

                if (reader["duedate"] == System.DBNull.Value)
                {
                    current_task.DueDate = DateTime.MinValue;
                }
                else
                {
                    current_task.DueDate = (DateTime)reader["duedate"];
                }

                if (reader["description"] == System.DBNull.Value)
                {
                    current_task.Description = String.Empty;
                }
                else
                {
                    current_task.Description = (string)reader["description"];
                }

                if (reader["tag"] == System.DBNull.Value)
                {
                    current_task.Tag = seltaRenInterface.seltaRenConstant.DefaultTagID;
                }
                else
                {
                    current_task.Tag = (int)reader["tag"];
                }

                if (reader["hashcode"] == System.DBNull.Value)
                {
                    current_task.HashCode = String.Empty;
                }
                else
                {
                    current_task.HashCode = (string)reader["hashcode"];
                }

                if (reader["taglabel"] == System.DBNull.Value)
                {
                    // Rows with no stored label read back as "default".
                    current_task.TagLabel = "default";
                }
                else
                {
                    current_task.TagLabel = (string)reader["taglabel"];
                }

                if (reader["curIndex"] == System.DBNull.Value)
                {
                    // A NULL curIndex puts the task in group -1.
                    current_task.index = -1;
                }
                else
                {
                    current_task.index = (int)reader["curIndex"];
                }

                // maxID counts every row, children included, which lets callers pick an id above
                // all stored ones.
                if (maxID < current_task.ID) maxID = current_task.ID;
                tasklistWithIndex.Add(current_task);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.ToString());
        }

        // After sorting, rows with equal index are next to each other. List.Sort does not keep the
        // original order of equal elements, so order within a group is not fixed; the tree is
        // rebuilt from ids, not from this order.
        tasklistWithIndex.Sort(new ComparerTaskWithIndex());
        List<seltaRenInterface.Data.ITask> currentTree = null;
        // Starts at -2 so it differs from the -1 used for NULL curIndex, and the first item opens
        // a new group.
        int currentIndex = -2;
        foreach (TaskWithIndex item in tasklistWithIndex)
        {
            // A change of index closes the current group. For example, sorted indexes 0, 0, 1 give
            // two groups of two and one tasks, and therefore two roots in the result.
            if (item.index != currentIndex)
            {
                if (currentTree != null)
                {
                    tasklist.Add(BuildRestoredTree(currentTree));
                }
                currentTree = new List<seltaRenInterface.Data.ITask>();
                currentIndex = item.index;
            }
            currentTree.Add(item);
        }
        // The last group has no following index change to close it, so it is built here.
        if (currentTree != null)
        {
            tasklist.Add(BuildRestoredTree(currentTree));
        }

        return tasklist;
    }

    private seltaRenInterface.Data.ITask BuildRestoredTree(List<seltaRenInterface.Data.ITask> tree)  // return root
    {
        // Indexes the group by id so parents can be found in one lookup. Ids are unique within the
        // table's primary key, so Add does not meet duplicates.
        Dictionary<int, seltaRenInterface.Data.ITask> maps = new Dictionary<int, seltaRenInterface.Data.ITask>();
        foreach (seltaRenInterface.Data.ITask node in tree)
        {
            maps.Add(node.ID, node);
        }

        seltaRenInterface.Data.ITask root = null;

        foreach (seltaRenInterface.Data.ITask node in tree)
        {
            // A node whose parent is in the group is attached to it through AddSonByPos. A node
            // whose ParentID is not in the group, such as int.MinValue from a NULL parentid, is
            // taken as the root; if several qualify, the last one seen wins.
            if (maps.ContainsKey(node.ParentID))
            {
                maps[node.ParentID].AddSonByPos(node);
            }
            else
            {
                root = node;
            }
        }

        // If every node found a parent inside the group (the links form a loop), the first node of
        // the group is returned as root; an empty group returns null.
        if ((root == null) && (tree.Count > 0)) root = tree[0];
        return root;
    }

    public List<seltaRenInterface.Data.IAppointment> GetAllRestoredAppointments(out int maxID)
    {
        // Reads all restored appointments as a flat list ordered by curIndex; maxID gets the
        // largest id read, or 0.
        List<seltaRenInterface.Data.IAppointment> applist = new List<seltaRenInterface.Data.IAppointment>();
        maxID = 0;
        try
        {
            string query = null;
            query = String.Format("SELECT * FROM " + "{0}", RestoredAppointmentTable);
            DbCommand cmd = dbcon.CreateCommand();
            cmd.CommandText = query;

            DbDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                AppointmentWithIndex current_app = new AppointmentWithIndex();
                current_app.ID = (int)reader["id"];
                if (reader["starttime"] == System.DBNull.Value)
                {
                    current_app.StartTime = DateTime.MinValue;
                }
                else
                {
                    current_app.StartTime = (DateTime)reader["starttime"];
                }

                if (reader["endtime"] == System.DBNull.Value)
                {
                    current_app.EndTime = DateTime.MinValue;
                }
                else
                {
                    current_app.EndTime = (DateTime)reader["endtime"];
                }

                if (reader["location"] == System.DBNull.Value)
                {
                    current_app.Location = String.Empty;
                }
                else
                {
                    current_app.Location = (string)reader["location"];
                }

                if (reader["title"] == System.DBNull.Value)
                {
                    current_app.Title = String.Empty;
                }
                else
                {
                    current_app.Title = (string)reader["title"];
                }

                if (reader["description"] == System.DBNull.Value)
                {
                    current_app.Description = String.Empty;
                }
                else
                {
                    current_app.Description = (string)reader["description"];
                }

                if (reader["warning"] == System.DBNull.Value)
                {
                    current_app.Warning = seltaRenInterface.WarningType.NONE;
                }
                else
                {
                    current_app.Warning = (seltaRenInterface.WarningType)reader["warning"];
                }

                if (reader["repeat"] == System.DBNull.Value)
                {
                    current_app.Repeat = seltaRenInterface.RepeatType.ONCE;
                }
                else
                {
                    current_app.Repeat = (seltaRenInterface.RepeatType)reader["repeat"];
                }

                if (reader["tag"] == System.DBNull.Value)
                {
                    current_app.Tag = seltaRenInterface.seltaRenConstant.DefaultTagID;
                }
                else
                {
                    current_app.Tag = (int)reader["tag"];
                }

                if (reader["hashcode"] == System.DBNull.Value)
                {
                    current_app.HashCode = String.Empty;
                }
                else
                {
                    current_app.HashCode = (string)reader["hashcode"];
                }

                if (reader["taglabel"] == System.DBNull.Value)
                {
                    current_app.TagLabel = "default";
                }
                else
                {
                    current_app.TagLabel = (string)reader["taglabel"];
                }

                if (reader["curIndex"] == System.DBNull.Value)
                {
                    // A NULL curIndex reads as 0 here, not as the -1 used for restored tasks.
                    current_app.index = 0;
                }
                else
                {
                    current_app.index = (int)reader["curIndex"];
                }

                if (maxID < current_app.ID) maxID = current_app.ID;
                applist.Add(current_app);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.ToString());
        }

        // Sorts by curIndex through the comparer's casts; the order of appointments sharing an
        // index is not fixed by List.Sort.
        applist.Sort(new ComparerAppointmentWithIndex());
        return applist;
    }

    public void AddRestoredTask(seltaRenInterface.Data.ITask task, int index)
    {
        // Stores one task with its group index. When a whole task tree is stored, all its nodes
        // need the same index and their original ParentIDs so GetAllRestoredTasks can rebuild it.
        // Failures are printed to the console.
        try
        {
            string query = null;
            uint ParamCount = 13;

            query = String.Format("INSERT INTO " + "{0}" + " (id,curIndex,duedate,priority,isdone,finishtime,title,description,parentid,position,tag,hashcode,taglabel)" + " VALUES(?,?,?,?,?,?,?,?,?,?,?,?,?)", RestoredTaskTable);

            DbCommand cmd = dbcon.CreateCommand();
            cmd.CommandText = query;

            for (uint i = 0; i < ParamCount; i++)
            {
                cmd.Parameters.Add(cmd.CreateParameter());
            }

            cmd.Parameters[0].Value = task.ID;
            // index is stored in curIndex, the value GetAllRestoredTasks groups and sorts by.
            cmd.Parameters[1].Value = index;
            cmd.Parameters[2].Value = task.DueDate;
            cmd.Parameters[3].Value = (int)task.Priority;
            cmd.Parameters[4].Value = task.IsDone;
            cmd.Parameters[5].Value = task.FinishTime;
            cmd.Parameters[6].Value = task.Title;
            cmd.Parameters[7].Value = task.Description;
            cmd.Parameters[8].Value = task.ParentID;
            cmd.Parameters[9].Value = task.Position;
            cmd.Parameters[10].Value = task.Tag;
            cmd.Parameters[11].Value = task.HashCode;
            // The label is copied as it is now, so the restored task keeps it even if the tag
            // table later changes.
            cmd.Parameters[12].Value = task.TagLabel;
            cmd.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }
    }

    public void RemoveRestoredTask(seltaRenInterface.Data.ITask task)
    {
        try
        {
            // Deletes only the row with this id. When a root is removed, its children stay in the
            // same group, and on the next read one of them whose parent is now gone becomes the
            // root.
            DbCommand cmd = dbcon.CreateCommand();
            string query = null;
            query = String.Format("DELETE FROM " + "{0}" + " WHERE id=" + "{1}", RestoredTaskTable, task.ID);
            cmd.CommandText = query;

            cmd.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }
    }

    public void AddRestoredAppointment(seltaRenInterface.Data.IAppointment app, int index)
    {
        // Twelve positional parameters in the column order above; the index goes into curIndex for
        // ordering on read.
        try
        {
            string query = null;
            uint ParamCount = 12;

            query = String.Format("INSERT INTO " + "{0}" + " (id,curIndex,starttime,endtime,description,location,title,warning,repeat,tag,hashcode,taglabel)" + " VALUES(?,?,?,?,?,?,?,?,?,?,?,?)", RestoredAppointmentTable);

            DbCommand cmd = dbcon.CreateCommand();
            cmd.CommandText = query;

            for (uint i = 0; i < ParamCount; i++)
            {
                cmd.Parameters.Add(cmd.CreateParameter());
            }

            cmd.Parameters[0].Value = app.ID;
            cmd.Parameters[1].Value = index;
            cmd.Parameters[2].Value = app.StartTime;
            cmd.Parameters[3].Value = app.EndTime;
            cmd.Parameters[4].Value = app.Description;
            cmd.Parameters[5].Value = app.Location;
            cmd.Parameters[6].Value = app.Title;
            cmd.Parameters[7].Value = (int)app.Warning;
            cmd.Parameters[8].Value = (int)app.Repeat;
            cmd.Parameters[9].Value = app.Tag;
            cmd.Parameters[10].Value = app.HashCode;
            cmd.Parameters[11].Value = app.TagLabel;
            cmd.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }
    }

    public void RemoveRestoredAppointment(seltaRenInterface.Data.IAppointment app)
    {
        try
        {
            // Deletes only the restored appointment with this id; other rows sharing its index
            // stay.
            DbCommand cmd = dbcon.CreateCommand();
            string query = null;
            query = String.Format("DELETE FROM " + "{0}" + " WHERE id=" + "{1}", RestoredAppointmentTable, app.ID);
            cmd.CommandText = query;

            cmd.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }
    }

    public void CleanAllRestoredTasks()
    {
        // Empties the restored task table; the main task table is not touched.
        try
        {
            DbCommand cmd = dbcon.CreateCommand();
            string query = null;
            query = String.Format("DELETE FROM {0}", RestoredTaskTable);
            cmd.CommandText = query;
            cmd.ExecuteNonQuery();
        }
        catch
        {
        }
    }

    public void CleanAllRestoredAppointments()
    {
        // Empties the restored appointment table; the main appointment table is not touched.
        try
        {
            DbCommand cmd = dbcon.CreateCommand();
            string query = null;
            query = String.Format("DELETE FROM {0}", RestoredAppointmentTable);
            cmd.CommandText = query;
            cmd.ExecuteNonQuery();
        }
        catch
        {
        }
    }
    #endregion
  }
}
