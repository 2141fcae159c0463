namespace Logic
{
    /// <summary>
    /// Reports the end of a sync, share or get-events run: success, a message and its details.
    /// </summary>
    public delegate void SyncCallBack(bool isSuccess, string message, string details);

    /// <summary>
    /// Handed to SyncToServer and SyncFromServer, which run on a thread of their own.
    /// </summary>
    public class SyncParams
    {
        public string User { get; set; }
        public string Password { get; set; }
        public SyncCallBack SyncCallBack { get; set; }

        public SyncParams(string user, string password, SyncCallBack syncCallBack)
        {
            User = user;
            Password = password;
            SyncCallBack = syncCallBack;
        }
    }

    /// <summary>
    /// Handed to Share: ShareAccount is the account given access to this calendar.
    /// </summary>
    public class ShareParams : SyncParams
    {
        public string ShareAccount { get; set; }

        public ShareParams(string user, string password, string shareAccount, SyncCallBack syncCallBack)
            : base(user, password, syncCallBack)
        {
            ShareAccount = shareAccount;
        }
    }

    /// <summary>
    /// Handed to GetEventsFrom: Url is the address of the public source.
    /// </summary>
    public class GetEventParams
    {
        public string Url { get; set; }
        public SyncCallBack SyncCallBack { get; set; }

        public GetEventParams(string url, SyncCallBack syncCallBack)
        {
            Url = url;
            SyncCallBack = syncCallBack;
        }
    }
}
