// Stand-in for Prime31's Facebook plug-in (Facebook, FacebookCombo, FacebookAndroid, FacebookManager, P31Error): never logged in.
using System;

namespace Prime31
{
    public class P31Error
    {
        public string message;
    }

    public enum FacebookSessionLoginBehavior
    {
        SSOWithFallback
    }

    public static class FacebookCombo
    {
        public static void init()
        {
        }
    }

    public static class FacebookAndroid
    {
        public static void setSessionLoginBehavior(FacebookSessionLoginBehavior loginBehavior)
        {
        }
    }

    public static class FacebookManager
    {
        /// <summary>
        /// Never raised here; Prime31 raises it when a login fails.
        /// </summary>
        public static event Action<P31Error> loginFailedEvent;
    }

    public class Facebook
    {
        public static readonly Facebook instance = new Facebook();

        /// <summary>Not logged in: the completion handler gets an error message and no data, one frame later.</summary>
        public void postMessageWithLink(string message, string link, string linkName, Action<string, object> completionHandler)
        {
            if (completionHandler != null)
                Prime31Callbacks.Later(() => completionHandler("An active access token must be used to query information about the current user.", null));
        }
    }
}
