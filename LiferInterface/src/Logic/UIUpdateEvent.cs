/*
 * These are the argument types for ILogicControl's four events. Only TaskSetDoneUpdateEvent
 * carries data: a task ID, its done flag and a source and destination position, set once through
 * the constructor and exposed read-only.
 */
namespace LiferInterface.Logic
{
    public class UIUpdateEvent : System.EventArgs
    { }

    public class HourUpdateEvent : System.EventArgs
    { }

    public class WarningEvent : System.EventArgs
    { }

    public class TaskUpdateEvent : System.EventArgs
    { }

    public class TaskSetDoneUpdateEvent : TaskUpdateEvent
    {
        private int id;
        private bool isDone;
        private int srcPos;
        private int dstPos;

        /// <summary>
        /// Leaves every field at its default: zero IDs and positions, and false for done.
        /// </summary>
        public TaskSetDoneUpdateEvent()
        { }

        public TaskSetDoneUpdateEvent(int id, bool isDone, int srcPos, int dstPos)
        {
            this.id = id;
            this.isDone = isDone;
            this.srcPos = srcPos;
            this.dstPos = dstPos;
        }

        public int ID { get { return id; } }
        public bool IsDone { get { return isDone; } }
        public int SrcPos { get { return srcPos; } }
        public int DstPos { get { return dstPos; } }
    }

    /// <summary>
    /// Carries no data; listeners tell it apart only by its type.
    /// </summary>
    public class TaskSyncUpdateEvent : TaskUpdateEvent
    { }
}
