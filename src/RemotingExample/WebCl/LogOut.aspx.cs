namespace RemotingExample.WebCl
{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.Security;
	using System.Web.SessionState;
	using System.Net.Sockets;

	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using RemotingExample.Security;
	using RemotingExample.BusinessFacade;

	/// <summary>
	/// Summary description for LogOut.
	/// </summary>
	public class LogOut : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			FormsAuthentication.SignOut();		

			// Current is set only when Application_AuthenticateRequest matched the ticket to a
			// stored context.
			if (ClientSecurityContext.Current != null)
			{
				try
				{
					SomeSystem ss = new SomeSystem();
					// An unreachable server is ignored so the local context is still removed and
					// disposed.
					ss.Logout(ClientSecurityContext.Current.SessionID);	
				}
				catch(SocketException)
				{

				}
				// remove client SecurityContext from repository
				SecurityContextContainer scc = SecurityContextContainer.GetInstance();
				scc.Remove(ClientSecurityContext.Current.SessionID);

				ClientSecurityContext.Current.Dispose();
			}

			// The user goes back to the page they came from, or else to the home page.
			if (this.Page.Request.UrlReferrer != null)
				Response.Redirect(this.Page.Request.UrlReferrer.ToString());
			else
				Response.Redirect("default.aspx");//redirect to homepage
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
