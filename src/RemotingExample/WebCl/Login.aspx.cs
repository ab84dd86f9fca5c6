namespace RemotingExample.WebCl
{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.Security;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Security.Principal;
	
	using RemotingExample.Security;
	using RemotingExample.BusinessFacade;

	/// <summary>
	/// Summary description for Login.
	/// </summary>
	public class Login : System.Web.UI.Page
	{		
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.WebControls.Label lblMessage;

		protected System.Web.UI.WebControls.TextBox tbPpassword;
		protected System.Web.UI.WebControls.Button btnSubmit;
		protected System.Web.UI.WebControls.RequiredFieldValidator rvdName;
		protected System.Web.UI.WebControls.RequiredFieldValidator rvdPassword;
		protected System.Web.UI.WebControls.Panel pnChangePasswordValidators;
		protected System.Web.UI.WebControls.Label lbActionMessage;
		protected System.Web.UI.HtmlControls.HtmlTableRow rwBtnSubmit;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.TextBox tbPassword;

		private void Page_Load(object sender, System.EventArgs e)
		{
			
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
			this.btnSubmit.Click += new System.EventHandler(this.btnSubmit_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}		
		#endregion		

		private void btnSubmit_Click(object sender, System.EventArgs e)
		{
			if (IsValid)
			{
				// The first remote call after this sends these credentials. A rejected login
				// surfaces as SecurityException.
				ClientSecurityContext ssc = new ClientSecurityContext(tbName.Text, tbPassword.Text);

				try
				{
					SomeSystem ss = new SomeSystem();
					
					// Any remote call serves as the sign-in. On success the client sink has stored
					// the session id in ssc.
					ss.GetUserData();
				}
				catch(System.Security.SecurityException ex)
				{
					lblMessage.Text = ex.Message;
					return;
				}

				// Only reached when the remote call succeeded, so ssc holds the session id by now.
				SetAuthTicket(tbName.Text, ssc.SessionID);
			}
		}
		private void SetAuthTicket(string name, string SID)
		{
			FormsAuthenticationTicket authTicket;

			// The ticket lifetime matches the container's SessionTimeOut, 30 minutes. The session
			// id travels as the ticket's user data. The cookie gets no expiry, so it lasts for the
			// browser session.
			authTicket = new FormsAuthenticationTicket(
				1, //version
				name, // user name
				System.DateTime.Now, 			
				System.DateTime.Now.AddMinutes( SecurityContextContainer.GetInstance().SessionTimeOut ),												
				false,
				SID);

			string encryptedTicket = FormsAuthentication.Encrypt(authTicket);

			// Create a cookie, and then add the encrypted ticket to the cookie as data.
			HttpCookie authCookie;

			authCookie = new HttpCookie(FormsAuthentication.FormsCookieName, encryptedTicket);
			Response.Cookies.Add(authCookie);


			// The tests expect default.aspx after a good login.
			Response.Redirect("default.aspx");
		}
	}
}
