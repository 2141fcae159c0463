namespace LiferInterface.Data
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Storage contract used by the logic layer; tasks and appointments are passed as whole
    /// objects, not by ID.
    /// </summary>
    public interface IDataControl
    {
        /// <summary>
        /// 获取全部的待办事项
        /// </summary>
        List<ITask> GetAllTasks();

        /// <summary>
        /// 获取全部的日程
        /// </summary>
        List<IAppointment> GetAllAppointments();

        /// <summary>
        /// 获取某日的日程
        /// </summary>
        List<IAppointment> GetAppointmentsByDay(DateTime day);

        /// <summary>
        /// 获取某月的日程
        /// </summary>
        /// <param name="month">只有日期中的年和月用于查找</param>
        List<IAppointment> GetAppointmentsByMonth(DateTime month);

        /// <summary>
        /// 添加待办任务
        /// </summary>
        void AddTask(ITask task);

        /// <summary>
        /// 删除待办任务
        /// </summary>
        void RemoveTask(ITask task);

        /// <summary>
        /// 更新待办任务
        /// </summary>
        void UpdateTask(ITask task);

        /// <summary>
        /// 添加日程任务
        /// </summary>
        void AddAppointment(IAppointment app);

        /// <summary>
        /// 删除日程任务
        /// </summary>
        void RemoveAppointment(IAppointment app);

        /// <summary>
        /// 更新日程任务
        /// </summary>
        void UpdateAppointment(IAppointment app);

        /// <summary>
        /// 查询metadata表
        /// </summary>
        void GetMetaData(string key, out string value);

        /// <summary>
        /// 设置metadata表
        /// </summary>
        void SetMetaData(string key, string value);

        /// <summary>
        /// 从服务器上获取数据
        /// </summary>
        void SyncFromServer(string userAccount, string userPassword);

        /// <summary>
        /// 与服务器同步
        /// </summary>
        void SyncToServer(string userAccount, string userPassword);

        /// <summary>
        /// 添加一系列代办任务
        /// </summary>
        void AddTaskSet(List<ITask> tasklist);

        /// <summary>
        /// 更新一系列代办任务
        /// </summary>
        void UpdateTaskSet(List<ITask> tasklist);

        /// <summary>
        /// 删除一系列代办任务
        /// </summary>
        void RemoveTaskSet(List<ITask> tasklist);

        /// <summary>
        /// 添加一系列日程任务
        /// </summary>
        void AddAppointmentSet(List<IAppointment> appointmentlist);

        /// <summary>
        /// 清除对应用户所有的代办任务和日程任务
        /// </summary>
        void ClearAllTasksAndAppointments();
    }
}
