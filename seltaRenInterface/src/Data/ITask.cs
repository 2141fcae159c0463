/*
 * Describes a to-do item that also forms a tree: each task records a ParentID and a Position and
 * keeps its child tasks in SonList, with methods to add, insert, move and remove sons, mark them
 * done or undone, and renumber positions.
 */
using System;
using System.Collections.Generic;

namespace seltaRenInterface.Data
{
    public interface ITask
    {
        int ID
        { get; set; }

        DateTime DueDate
        { get; set; }

        PriorityType Priority
        { get; set; }

        bool IsDone
        { get; set; }

        DateTime FinishTime
        { get; set; }

        String Title
        { get; set; }

        String Description
        { get; set; }

        int Tag
        { get; set; }

        String TagLabel
        { get; set; }

        String HashCode
        { get; set; }

        int ParentID
        { get; set; }

        int Position
        { get; set; }

        List<ITask> SonList
        { get; set; }

        List<ITask> GetSons();
        void AddSonByPos(ITask son);
        void InsertSon(ITask son, int pos);
        void RemoveSon(ITask son);
        void MoveSonPosition(ITask son, int destPos);
        void SetDoneSon(ITask son);
        int SetUndoneSon(ITask son);
        void RebuildPosition();
    }
}
