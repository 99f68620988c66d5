// Stand-in for the sign-in service's session, which is not in the project: LoggedIn comes from the
// environment variable APP_LOGGED_IN ("true" when signed in; unset or anything else is not).
using System;

namespace App.Resources
{
    public sealed class AppSession
    {
        public static AppSession Current { get; } = new AppSession();

        public bool LoggedIn
        {
            get { return bool.TryParse(Environment.GetEnvironmentVariable("APP_LOGGED_IN"), out bool loggedIn) && loggedIn; }
        }
    }
}
