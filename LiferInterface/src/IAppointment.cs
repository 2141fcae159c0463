namespace LiferInterface
{
    /// <summary>
    /// These values are stored with each appointment, so reordering or inserting members changes
    /// the meaning of saved numbers.
    /// </summary>
    public enum RepeatType { ONCE, DAILY, WEEKLY, MONTHLY };

    /// <summary>
    /// Only these four reminder lead times exist; NONE means no reminder is set.
    /// </summary>
    public enum WarningType { NONE, FIVE_MINUTES, TEN_MINUTES, HALF_HOUR };
}

namespace LiferInterface.Data
{
    using System;

    /// <summary>
    /// Each appointment is a start and end time plus text fields and repeat and reminder settings.
    /// </summary>
    public interface IAppointment
    {
        /// <summary>
        /// 获取或设置日程任务的id
        /// </summary>
        int ID { get; set; }
        /// <summary>
        /// 获取或设置日程任开始的时间
        /// </summary>
        DateTime StartTime { get; set; }
        /// <summary>
        /// 获取或设置日程任结束的时间
        /// </summary>
        DateTime EndTime { get; set; }
        /// <summary>
        /// 获取或设置日程任的标题
        /// </summary>
        string Title { get; set; }
        /// <summary>
        /// 获取或设置日程任的描述
        /// </summary>
        string Description { get; set; }
        /// <summary>
        /// 获取或设置日程任的地点
        /// </summary>
        string Location { get; set; }
        /// <summary>
        /// 获取或设置日程任的重复方式
        /// </summary>
        RepeatType Repeat { get; set; }
        /// <summary>
        /// 获取或设置日程任的警告类型
        /// </summary>
        WarningType Warning { get; set; }
    }
}
