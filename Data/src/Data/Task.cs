/*
 * Represents a task that holds child tasks in SonList, an ordered list owned by the parent. Both
 * constructors create an empty SonList and ensure HashCode is non-empty by calling
 * Utility.GenerateHashCode when no hash is given. AddSonByPos inserts a child by its Position, and
 * SetDoneSon and SetUndoneSon move a child across the boundary between undone and done children.
 * RebuildPosition restores undone-before-done order and then renumbers every child's Position to
 * its list index. The other list-editing methods leave Position untouched.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UtilitySpace;
using seltaRenInterface;
using seltaRenInterface.Data;

namespace Data
{
    public class Task : ITask
    {
        public Task()
        {
            SonList = new List<ITask>();
            // In a freshly constructed object HashCode is always null here, so a hash is always
            // generated.
            if (String.IsNullOrEmpty(HashCode))
            {
                HashCode = Utility.GenerateHashCode();
            }
        }

        public Task(int id,
                    DateTime duedate,
                    DateTime enddate,
                    bool isdone,
                    PriorityType priority,
                    string title,
                    string description,
                    int parent,
                    int position,
                    int tag = seltaRenConstant.DefaultTagID,
                    string tag_label = "default",
                    string hash_code=null) 
        {
            this.ID = id;
            this.DueDate = duedate;
            this.Priority = priority;
            this.IsDone = isdone;
            this.FinishTime = enddate;
            this.Title = title;
            this.Description = description;
            this.ParentID = parent;
            this.Position = position;  
            this.Tag = tag;
            this.TagLabel = tag_label;
            // Both an empty and a null hash_code get a fresh hash.
            if (!String.IsNullOrEmpty(hash_code))
            {
                this.HashCode = hash_code;
            }
            else
            {
                this.HashCode = Utility.GenerateHashCode();
            }
            SonList = new List<ITask>();
        }
        
        public int ID
        {
            get;
            set;
        }
        public DateTime DueDate
        {
            get;
            set;
        }
        public PriorityType Priority
        {
            get;
            set;
        }
        
        public bool IsDone
        {
            get;
            set;
        }
        public DateTime FinishTime
        {
            get;
            set;
        }
        public string Title
        {
            get;
            set;
        }
        
        public string Description
        {
            get;
            set;
        }
        public int Tag
        {
            get;
            set;
        }
        public string TagLabel
        {
            get;
            set;
        }
        public string HashCode
        {
            get;
            set;
        }
        public int ParentID
        {
            get;
            set;
        }
        public int Position
        {
            get;
            set;
        }
        public List<ITask> SonList
        {
            get;
            set;
        }

        /// <summary>
        /// This returns the live list, not a copy, so changes a caller makes to it affect this
        /// task.
        /// </summary>
        public List<ITask> GetSons() 
        {
            return SonList;
        }

        public void AddSonByPos(ITask son)
        {
            int i = 0;
            // The linear scan stops at the first child whose Position is not smaller, ignoring
            // done state. For example, a son with Position 2 among positions 1, 2, 3 is inserted
            // at index 1, before the existing 2.
            for (; i < SonList.Count && son.Position > SonList[i].Position; i ++) { }
            SonList.Insert(i, son);
        }
        public void InsertSon(ITask son, int pos) 
        {
            // pos must lie in 0..Count, or List.Insert throws ArgumentOutOfRangeException.
            SonList.Insert(pos, son);
        }
        public void RemoveSon(ITask son)
        {
            SonList.Remove(son);
        }
        public void MoveSonPosition(ITask son, int destPos) 
        {
            // Removing first shifts later items, so destPos indexes the list without the son. A
            // son not yet in the list is simply inserted.
            SonList.Remove(son);
            SonList.Insert(destPos, son);
        }

        public void SetDoneSon(ITask son) 
        {
            // The son goes to the end, behind any other done children.
            son.IsDone = true;
            SonList.Remove(son);
            SonList.Add(son);
        }
        public int SetUndoneSon(ITask son) 
        {
            son.IsDone = false;
            SonList.Remove(son);
            int i = SonList.Count;
            // This walks back from the end past the trailing run of done children, so the son
            // lands just before them. For example, with [undone, done, done] it is inserted at
            // index 1, and 1 is returned.
            for (; i > 0 &&  SonList[i - 1].IsDone; i--) { }
            SonList.Insert(i, son);
            return i;
        }


        public void RebuildPosition() 
        {
            // Each pass swaps any done child that sits directly before an undone one, repeating
            // until a pass makes no swap. Because only adjacent done/undone pairs are swapped, the
            // relative order within the undone children and within the done children is kept.
            bool swapped = true;
            while (swapped)
            {
                swapped = false;
                for (int i = 0; i + 1 < SonList.Count; i++)
                {
                    if (SonList[i].IsDone && !SonList[i + 1].IsDone)
                    {
                        ITask temp = SonList[i];
                        SonList[i] = SonList[i + 1];
                        SonList[i + 1] = temp;
                        swapped = true;
                    }
                }
            }
            // Positions are rewritten as 0..Count-1 so they match the partitioned order.
            for (int i = 0; i < SonList.Count; i++)
            {
                SonList[i].Position = i;
            }
        }
    }
}
