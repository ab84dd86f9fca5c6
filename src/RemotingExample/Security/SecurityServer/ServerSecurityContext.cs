using System;
using RemotingExample.Security;
using System.Collections;
using System.Security.Principal;
using System.Runtime.Remoting.Messaging;


namespace RemotingExample.Security
{
	public sealed class ServerSecurityContext: ISecurityContext, IDisposable
	{
		IPrincipal				user;
		Hashtable				items;
		string					sessionID;
		DateTime				lastActivity;
		string					login;
		string					roles;
		AuthenticationStates	authState;

		public ServerSecurityContext(string login,string roles)
		{
			this.login=login;
			items=new Hashtable();
			// Logout uses this GUID string as the key to remove the session from the container.
			sessionID = Guid.NewGuid().ToString();
			Roles=roles;

			// create the generic user principal and store it in the cpontext
			IIdentity identity = new GenericIdentity(login);
			// Split keeps spaces and empty entries, so "admin, user" gives the roles "admin" and "
			// user", and an empty string gives one empty role. A null roles string throws here.
			string [] rolesArray=roles.Split(new Char [] {','});
			IPrincipal gPrincipal = new GenericPrincipal(identity,rolesArray);
			user=gPrincipal;

			// also store the context in the callContext
			Current=this;
		}

		// the authenticated login name of the current user
		public string Login
		{
			get {return login;}
		}

		// the authentication state of this conext object
		public AuthenticationStates AuthState
		{
			get {return authState;}
		}

		// no one, except the linker can set this state
		internal void SetAuthState(AuthenticationStates state)
		{
			authState=state;
		}

		// the roles for the current user separated by a comma
		internal string Roles
		{
			get {return roles;}
			set {roles=value;}
		}

		// A static property used to retrive the current context
		// The callcontext class is used for this purpose
		public static ServerSecurityContext Current
		{
			get 
			{
				// Reading Current also refreshes lastActivity, so every lookup counts as activity.
				// It returns null when no context was stored for this call.
				ServerSecurityContext current = (ServerSecurityContext)CallContext.GetData("SecurityServerContext");
				if (current!=null)
					current.lastActivity=DateTime.Now;
				return current;
			}
			set
			{
				// Storing a context marks it as active at the moment it is set.
				if (value!=null)
					value.lastActivity=DateTime.Now;
				CallContext.SetData("SecurityServerContext",value);
			}
		}

		// the date/time when this context was last used
		public DateTime LastActivity
		{
			get {return lastActivity;}
		}

		// A GUID that idntifies this security context uniquely
		public string SessionID
		{
			get {return sessionID;}
		}

		// IPrincipal storing user identity and role
		public IPrincipal Principal
		{
			get {return user;}
		}

		// A hashtable that can be used to store all data items
		public Hashtable Items
		{
			get {return items;}
		}

		public void Logout()
		{
			// remove the context
			SecurityContextContainer.GetInstance().Remove(SessionID);
			Dispose();
		}

		public void Dispose()
		{
			Dispose(true);

			// Take yourself off of the Finalization queue 
			// to prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if(disposing)
			{
			}
		}

		// This destructor will run only if the Dispose method
		// does not get called.
		~ServerSecurityContext() 
		{
			Dispose(false);
		}
	}
}
