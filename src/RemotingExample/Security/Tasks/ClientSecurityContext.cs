/*
 * Holds one client's login, password, authentication state, principal, session ID and an item
 * table, and stores itself in the remoting call context so the channel sink can reach it through
 * Current. Creating one makes it current at once, in the NotAuthenticated state. The internal
 * setters are for the sink, which fills in state, principal and session ID after sign-in. Reading
 * or setting Current refreshes LastActivity, and disposing blanks the password.
 */
using System;
using System.Security.Principal;
using System.Runtime.Remoting.Messaging;
using System.Collections;

namespace RemotingExample.Security
{
    public sealed class ClientSecurityContext : ISecurityContext, IDisposable
    {
        private IPrincipal user = null;
        private Hashtable items = null;
        private string sessionID = null;
        private DateTime lastActivity;
        private string password = null;
        private string login = null;
        private AuthenticationStates authState;

        public ClientSecurityContext(String login, String password)
        {
            this.password = password;
            this.login = login;
            // Registration happens in the constructor, so remote calls made afterwards on this
            // call context pick up these credentials.
            ClientSecurityContext.Current = this;
            this.authState = AuthenticationStates.NotAuthenticated;
            items = new Hashtable();
        }

        internal String Password
        {
            get
            {
                return this.password;
            }
        }

        public String Login
        {
            get
            {
                return this.login;
            }
        }

        public AuthenticationStates AuthState
        {
            get
            {
                return this.authState;
            }
        }

        internal void SetAuthState(AuthenticationStates state)
        {
            this.authState = state;
        }

        internal void SetPrincipal(IPrincipal user)
        {
            this.user = user;
        }

        /// <summary>
        /// Stored under one fixed key, so there is one context per call context and setting a new
        /// one replaces the old one.
        /// </summary>
        public static ClientSecurityContext Current
        {
            get
            {
                ClientSecurityContext ctx = (ClientSecurityContext)CallContext.GetData("ClientSecurityContext");
                // Each read counts as activity, so LastActivity moves forward every time the sink
                // looks the context up.
                if (ctx != null)
                    ctx.lastActivity = DateTime.Now;
                return ctx;
            }

            set
            {
                if (value != null)
                    value.lastActivity = DateTime.Now;
                // Storing null makes the getter return null, so requests go out without security
                // headers.
                CallContext.SetData("ClientSecurityContext", value);
            }
        }

        public DateTime LastActivity
        {
            get
            {
                return this.lastActivity;
            }
        }

        public String SessionID
        {
            get
            {
                return this.sessionID;
            }
        }

        internal void SetSessionID(String sessionID)
        {
            this.sessionID = sessionID;
        }

        public Hashtable Items
        {
            get {return this.items;}
        }

        public IPrincipal User
        {
            get
            {
                return this.user;
            }
        }
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path clears the password; the finalizer passes false and does
        /// nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearPassword();
            }
        }

        ~ClientSecurityContext()
        {
            Dispose(false);
        }

        public void ClearPassword()
        {
            // Sets an empty string rather than null.
            this.password = "";
        }
        #endregion
    }
}
