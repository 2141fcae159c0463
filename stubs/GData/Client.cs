// Stand-in for the Google Data client library (Google.GData.Client) and the calendar server it
// spoke to; neither is available any more. It holds only the members GoogleSync calls.
using System;

namespace Google.GData.Client
{
    /// <summary>
    /// Thrown when the account is empty or its password differs from the one registered.
    /// </summary>
    public class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when a feed is read by an account it was not shared with.
    /// </summary>
    public class GDataRequestException : Exception
    {
        public GDataRequestException(string message) : base(message)
        {
        }
    }

    public class FeedQuery
    {
        public Uri Uri { get; set; }
    }

    public class AtomTextConstruct
    {
        public string Text { get; set; }
    }

    public class AtomContent
    {
        public string Content { get; set; }
    }
}
