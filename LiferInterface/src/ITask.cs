namespace LiferInterface
{
    /// <summary>
    /// Stored with each task, so the order of members must stay fixed.
    /// </summary>
    public enum PriorityType { LOW, NORMAL, HIGH };
}

namespace LiferInterface.Data
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A task is also a tree node: ParentID and Position place it among its siblings, and GetSons
    /// returns its children.
    /// </summary>
    public interface ITask
    {
        /// <summary>
        /// 获取或设置代办任务的id
        /// </summary>
        int ID { get; set; }
        /// <summary>
        /// 获取或设置代办任务的截止日期
        /// </summary>
        DateTime DueDate { get; set; }
        /// <summary>
        /// 获取或设置代办任务的优先级
        /// </summary>
        PriorityType Priority { get; set; }
        /// <summary>
        /// 获取或设置代办任务是否已经完成
        /// </summary>
        bool IsDone { get; set; }
        /// <summary>
        /// 获取或设置代办任务完成的时间
        /// </summary>
        DateTime FinishTime { get; set; }
        /// <summary>
        /// 获取或设置代办任务的标题
        /// </summary>
        string Title { get; set; }
        /// <summary>
        /// 获取或设置代办任务的详细描述
        /// </summary>
        string Description { get; set; }
        /// <summary>
        /// 获取或设置代办任务的所属的父代办任务的ID
        /// </summary>
        int ParentID { get; set; }
        /// <summary>
        /// 获取或设置代办任务在父代办任务中的位置
        /// </summary>
        int Position { get; set; }
        /// <summary>
        /// 获取子代办任务
        /// </summary>
        List<ITask> GetSons();
        /// <summary>
        /// 在代办任务末尾添加子代办任务
        /// </summary>
        void AddSonByPos(ITask son);
        /// <summary>
        /// 在代办任务中插入子代办任务
        /// </summary>
        void InsertSon(ITask son, int pos);
        /// <summary>
        /// 从代办任务中删除子代办任务
        /// </summary>
        void RemoveSon(ITask son);
        /// <summary>
        /// 移动子代办任务的位置
        /// </summary>
        void MoveSonPosition(ITask son, int destPos);
        /// <summary>
        /// 设置子代办任务为已完成
        /// </summary>
        void SetDoneSon(ITask son);
        /// <summary>
        /// 设置子代办任务为未完成
        /// </summary>
        int SetUndoneSon(ITask son);
        /// <summary>
        /// 重建子代办任务的位置
        /// </summary>
        void RebuildPosition();
    }
}
