/*
 * Holds one calendar appointment as a plain record implementing IAppointment, with every field a
 * settable auto-property and no validation. The parameterless constructor fills placeholder
 * values, while the full constructor copies its arguments. Neither constructor generates a hash
 * code, so HashCode stays null unless the caller supplies one.
 */
using System;
using seltaRenInterface;
using seltaRenInterface.Data;

namespace Data
{
    public class Appointment: IAppointment
    {
        public Appointment() 
        {
            // The chained assignment reads DateTime.Now once, so start and end are identical and
            // the default appointment has zero length.
            EndTime = StartTime = DateTime.Now;
            ID = -1;
            Title = "no title";
            Description = "";
            Location = "";
            Warning = WarningType.NONE;
            Repeat = RepeatType.ONCE;
            // Tag, TagLabel and Account are not set here, so Tag stays 0 and both strings stay
            // null, unlike after the full constructor.
            HashCode = null;
        }
        
        public Appointment(int id, 
                           DateTime starttime, 
                           DateTime endtime,
                           string title,
                           string description,
                           string location,
                           WarningType warn,
                           RepeatType repeat,
                           int tag=seltaRenConstant.DefaultTagID,
                           string tag_label = "default",
                           string hash_code = null) 
        {
            ID = id;
            StartTime = starttime;
            EndTime = endtime;
            Title = title;
            Description = description;
            Location = location;
            Warning = warn;
            Repeat = repeat;
            Tag = tag;
            TagLabel = tag_label;
            // There is no parameter for Account, so it is "default" after this constructor.
            Account = "default";
            // A null hash_code leaves HashCode at its default of null; unlike Task, no hash is
            // generated here.
            if (hash_code != null) 
            {
                HashCode = hash_code;
            }
        }

        public int ID 
        {
            get;
            set;
        }
        public DateTime StartTime
        {
            get;
            set;
        }
        public DateTime EndTime 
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
        public string Location 
        {
            get;
            set;
        }
        public RepeatType Repeat 
        {
            get;
            set;
        }
        public WarningType Warning 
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
        public string Account
        {
            get;
            set;
        }
    }
}
