/*
 * Wires the web client's application events to remoting and forms authentication. At start it
 * loads the remoting configuration from the site's Web.config. On each authenticated request it
 * maps the forms ticket's user data to a stored client security context and installs it as the
 * current context and user. On a security exception it sends the browser to the logout page.
 */
namespace RemotingExample.WebCl
{
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Web;
	using System.Web.Security;
	using System.Web.SessionState;
	using System.Runtime.Remoting;
	using RemotingExample.Security;

	/// <summary>
	/// Summary description for Global.
	/// </summary>
	public class Global : HttpApplication
	{
		private System.ComponentModel.IContainer components = null;

		public Global()
		{
			InitializeComponent();
		}
		#region Event Handlers

		protected void Application_Start(Object sender, EventArgs e)
		{
			// MapPath of the application path gives the site's physical root, so this reads the
			// root Web.config once per application start, before any request handler runs.
			string path = Path.Combine(Context.Server.MapPath(Context.Request.ApplicationPath), "Web.config");
			RemotingConfiguration.Configure(path);
			
		}

		protected void Session_Start(Object sender, EventArgs e)
		{

		}
		protected void Application_BeginRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{
			if (Context.Request.IsAuthenticated)
			{
				ClientSecurityContext ssc = null;

				string cookieName = FormsAuthentication.FormsCookieName;

				HttpCookie authCookie = Context.Request.Cookies[cookieName];

				FormsAuthenticationTicket authTicket = null;

				try
				{
					// If decryption fails, or there is no cookie and reading Value throws, the
					// request ends here with no context installed.
					authTicket = FormsAuthentication.Decrypt(authCookie.Value);
				}
				catch(Exception)
				{
					return;
				}

				if (authTicket == null) return;
			
				// UserData carries the session ID that Login wrote into the ticket, which is the
				// key into the shared SecurityContextContainer.
				string id = authTicket.UserData;

				ssc = (ClientSecurityContext) SecurityContextContainer.GetInstance()[id];
			
				if(ssc != null)
				{
					ClientSecurityContext.Current = ssc;
					Context.User = ssc.User;
				}
				else				
				{
					// No stored context for this ID, for example after LogOut removed it, so the
					// forms login is dropped and the browser is sent to logout.
					FormsAuthentication.SignOut();
					Response.Redirect("logout.aspx");
				}
			}							
		}

		protected void Application_Error(Object sender, EventArgs e)
		{
			Exception lastError = Server.GetLastError();
			// Only security exceptions are redirected; any other error keeps the default error
			// handling.
			if (lastError is System.Security.SecurityException)
			{
				Server.ClearError();				
				Response.Redirect("logout.aspx", true);
			}
		}

		protected void Session_End(Object sender, EventArgs e)
		{

		}

		protected void Application_End(Object sender, EventArgs e)
		{

		}

		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
