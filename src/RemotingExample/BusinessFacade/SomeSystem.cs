/*
 * Server-side facade that derives from MarshalByRefObject, so remote callers get a proxy and these
 * methods run in the hosting process. Each method writes a timestamped console line; the user
 * methods read caller details from ServerSecurityContext.Current, which must be set for the call
 * when they run.
 */
using RemotingExample.Security;
using System;
using System.Text;

namespace RemotingExample.BusinessFacade
{
    /// <summary>
    /// Class thats methods can be invokided via remting
    /// </summary>
    public class SomeSystem: MarshalByRefObject
    {
        /// <summary>
        /// Runs on every new instance, so the console shows each activation.
        /// </summary>
        public SomeSystem()
        { 
            Console.WriteLine("System activated");
        }
          
        /// <summary>
        /// Method designed to be invokead via remoting by admin which writes the admin's message to the console
        /// </summary>
        /// <param name="arg">message to write</param>
        public void DoAdminWork(string arg)
        { 
            Console.WriteLine(DateTime.Now.ToString() + " : " + "Recivied admin's message: " + arg);
        }

        public string PrintUserInfo()
        {
            string userInfo = "";

            System.Text.StringBuilder SB = new StringBuilder();

            // Each entry is followed by Environment.NewLine, so the three-line text, logged and
            // returned alike, ends with a line break.
            SB.AppendFormat("User Login: {0}", ServerSecurityContext.Current.Login);
            SB.AppendFormat(Environment.NewLine);

            SB.AppendFormat("User SessionID: {0}", ServerSecurityContext.Current.SessionID);
            SB.AppendFormat(Environment.NewLine);

            SB.AppendFormat("User last activity: {0}", ServerSecurityContext.Current.LastActivity.ToString());
            SB.AppendFormat(Environment.NewLine);

            userInfo = SB.ToString();
            Console.WriteLine(System.DateTime.Now.ToString() + " :" + userInfo);

            return userInfo;
        }

        public string GetUserData()
        {
            Console.WriteLine (System.DateTime.Now.ToString() + " :" + "GetUserData " + ServerSecurityContext.Current.Login);

            return "Name";
        }


        public void Logout(string sid)
        {
            // The sid argument is used only in the log line; the session ended is whichever
            // context Current returns.
            ServerSecurityContext.Current.Logout( );
            Console.WriteLine(System.DateTime.Now.ToString() + " :" + "User logout " + sid);
        }
    }
}
