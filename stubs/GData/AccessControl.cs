// Stand-in for the Google Data client library (Google.GData.AccessControl) and the calendar server
// it spoke to; neither is available any more. It holds only the members GoogleSync calls.
namespace Google.GData.AccessControl
{
    public class AclScope
    {
        public const string SCOPE_USER = "user";

        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class AclRole
    {
        public static readonly AclRole ACL_CALENDAR_READ = new AclRole("read");

        public AclRole(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
    }

    /// <summary>
    /// Grants the account in Scope the Role on a calendar.
    /// </summary>
    public class AclEntry
    {
        public AclScope Scope { get; set; }
        public AclRole Role { get; set; }
    }
}
