/*
 * Declares the day-state enum and the logic-layer contract a front end works through. It reads the
 * task tree from a root and looks up days and appointments by date. Tasks and appointments are
 * changed by integer ID rather than by passing data objects. Appointment times can be checked
 * against existing ones before adding or editing, and account, password and metadata strings are
 * stored and read back as plain strings. Listeners learn of changes through four events whose
 * argument classes live in the Logic namespace.
 */
namespace LiferInterface
{
    /// <summary>
    /// GetDayState returns one of these per day; the last value stands for a day that has both a
    /// due date and an appointment.
    /// </summary>
    public enum DayState { NORMAL, DUEDATE, APPOINTMENT, DUEDATE_AND_APPOINTMENT };
}

namespace LiferInterface.Logic
{
    using System;
    using System.Collections.Generic;
    using LiferInterface.Data;

    public interface ILogicControl
    {
        event EventHandler<UIUpdateEvent> OnUIUpdate;
        event EventHandler<HourUpdateEvent> OnHourUpdate;
        event EventHandler<WarningEvent> OnWarning;
        /// <summary>
        /// TaskUpdateEvent has subclasses that carry data, so a handler may need to test the
        /// argument's runtime type before reading any fields.
        /// </summary>
        event EventHandler<TaskUpdateEvent> OnTaskUpdate;

        /// <summary>
        /// Returns the top task; the rest of the tree is reached by walking GetSons from it, and
        /// each child carries its ParentID and Position.
        /// </summary>
        ITask GetTaskRoot();
        ITask GetTaskByID(int ID);
        DayState GetDayState(DateTime day);
        List<IAppointment> GetAppointmentsByDay(DateTime day);
        /// <summary>
        /// Returns the created task; parentID and position choose where it is placed among that
        /// parent's children.
        /// </summary>
        ITask AddTask(DateTime dueDate, PriorityType priority, string title, string description, int parentID, int position);
        void RemoveTask(int taskID);
        void EditTask(int taskID, DateTime dueDate, PriorityType priority, string title, string description);
        void SetDoneTask(int taskID, bool isDone);
        void MovePosition(int taskID, int destPos);
        void AddAppointment(DateTime startTime, DateTime endTime, string title, string description,
            string location, RepeatType repeat, WarningType warning);
        void RemoveAppointment(int appID);
        void EditAppointment(int appID, DateTime startTime, DateTime endTime, string title, string description,
            string location, RepeatType repeat, WarningType warning);
        /// <summary>
        /// 检查输入的日程时间对应先前日程是否冲突
        /// </summary>
        /// <param name="startTime">日程开始时间</param>
        /// <param name="endTime">日程结束时间</param>
        /// <param name="message">日程返回结果信息</param>
        /// <returns>True：无冲突，False：有冲突，参见message</returns>
        bool IsAppointmentValid(DateTime startTime, DateTime endTime, out string message);
        /// <summary>
        /// 检查输入的日程时间是否有效(非重叠)，排除自身后重新计算
        /// </summary>
        /// <param name="appID">日程ID</param>
        /// <param name="startTime">日程开始时间</param>
        /// <param name="endTime">日程结束时间</param>
        /// <param name="message">日程返回结果信息</param>
        bool IsEditAppointmentValid(int appID, DateTime startTime, DateTime endTime, out string message);
        /// <summary>
        /// 获取用户的账号
        /// </summary>
        /// <returns>用户账号</returns>
        string GetUserAccount();
        /// <summary>
        /// 获取用户的密码
        /// </summary>
        /// <returns>用户密码</returns>
        string GetUserPassword();
        /// <summary>
        /// 保存用户账号
        /// </summary>
        /// <param name="userAccount">用户账号</param>
        void SaveUserAccount(string userAccount);
        /// <summary>
        /// 保存用户密码
        /// </summary>
        /// <param name="userPassword">用户密码</param>
        void SaveUserPassword(string userPassword);
        /// <summary>
        /// 向服务器发送同步请求
        /// </summary>
        void SyncToServer(object data);
        /// <summary>
        /// 从服务器获得同步请求
        /// </summary>
        void SyncFromServer(object data);
        /// <summary>
        /// 设置信息
        /// </summary>
        void SetMetaData(string key, string value);
        /// <summary>
        /// 查询metadata表
        /// </summary>
        /// <param name="key">查询的key</param>
        /// <returns>value字符串</returns>
        string GetMetaData(string key);
        /// <summary>
        /// 获得日期的截止任务提示词
        /// </summary>
        string GetDueDateToolTip(DateTime day);
    }
}
