/*
 * Serves the main page after login. It shows the current role and login, calls the remote
 * SomeSystem facade to print user info or do admin work, and lets the user add key/value pairs to
 * the current client security context's Items, which a grid displays. The handlers read
 * ClientSecurityContext.Current, which Global sets on authenticated requests. All feedback goes
 * through one label, shown green for information and red for errors.
 */
namespace RemotingExample.WebCl
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Security;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using RemotingExample.Security;
	using RemotingExample.BusinessFacade;

	/// <summary>
	/// Summary description for WebForm1.
	/// </summary>
	public class WebForm1 : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox tbText;
		protected System.Web.UI.WebControls.Button btnPrintInfo;
		protected System.Web.UI.WebControls.Label lbDisplay;
		protected System.Web.UI.WebControls.Button btnLogout;
		protected System.Web.UI.WebControls.DataGrid dgSession;
		protected System.Web.UI.WebControls.Label lbStatus;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.WebControls.TextBox tbKey;
		protected System.Web.UI.WebControls.TextBox tbValue;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvKey;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvValue;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		protected System.Web.UI.WebControls.Button btnAdminWork;

		/// <summary>
		/// Each load resets the message label and disables both key/value validators, so the other
		/// buttons post back without requiring those boxes.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			lbDisplay.BackColor = Color.Green;			
			lbDisplay.Text = "";

			rfvKey.Enabled = false;
			rfvValue.Enabled = false;

			if(!(IsPostBack))
			{
				// User is the principal that Global copied from the security context, so the role
				// check uses that context.
				if(User.IsInRole("admin")) 
					lbStatus.Text = "Current role : Adminitrator.";						
				else									
					lbStatus.Text = "Current role : User.";

				// Relies on ClientSecurityContext.Current being set, which Global does only when
				// it finds a stored context for the ticket.
				lbStatus.Text += " Login: " + ClientSecurityContext.Current.Login;

				// The grid is bound only on the first load; later binds happen after an item is
				// added.
				BindDgSession();
			}				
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
			this.btnAdminWork.Click += new System.EventHandler(this.btnAdminWork_Click);
			this.btnPrintInfo.Click += new System.EventHandler(this.btnPrintInfo_Click);
			this.btnLogout.Click += new System.EventHandler(this.btnLogout_Click);
			this.Button1.Click += new System.EventHandler(this.Button1_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void btnAdminWork_Click(object sender, System.EventArgs e)
		{			
			SomeSystem ss = new SomeSystem();
			try
			{
				// When the caller lacks the required right, the remote call throws a
				// SecurityException, which shows a red message and skips the success text.
				ss.DoAdminWork(tbText.Text);

			}catch (System.Security.SecurityException  ex){ 
				DisplayError("You don't have permission for this method call" +
							"<br>Server response: " + ex.Message);
				return; 
			}
			DisplayInfo("Admin's work successfully done! Message sent!");			
		}

		private void DisplayError(string text)
		{
			lbDisplay.BackColor = Color.Red;
			lbDisplay.Text = text;
		}

		private void DisplayInfo(string text)
		{
			lbDisplay.BackColor = Color.Green;
			lbDisplay.Text = text;
		}

		private void btnPrintInfo_Click(object sender, System.EventArgs e)
		{
			SomeSystem ss = new SomeSystem();			
			string text = ss.PrintUserInfo();
			// Turns line breaks into HTML breaks so multi-line text shows in the label; for
			// example, "a", NewLine, "b" becomes "a<br>b".
			text = text.Replace(Environment.NewLine, "<br>");
			DisplayInfo( text );
		}

		private void btnLogout_Click(object sender, System.EventArgs e)
		{
			// The logout page signs out, notifies the server and removes the stored context;
			// passing true ends this response.
			Response.Redirect("logout.aspx", true);
		}

		private void Button1_Click(object sender, System.EventArgs e)
		{
			// The validators are enabled and run by hand here because Page_Load disables them on
			// every postback.
			rfvKey.Enabled = true;
			rfvValue.Enabled = true;

			rfvKey.Validate(); rfvValue.Validate();
			if (rfvKey.IsValid && rfvValue.IsValid)
			{
				// A duplicate key is reported instead of added, using Items.Contains to decide.
				if(ClientSecurityContext.Current.Items.Contains(tbKey.Text))
				{
					DisplayError("Key: '"  + tbKey.Text +"' already exists in  RemotingExample.Security.ClientSecurityContext.Current.Items");
				}
				else
				{
					ClientSecurityContext.Current.Items.Add(tbKey.Text,tbValue.Text);

					BindDgSession();
				}
			}

		}

		private void BindDgSession() 
		{
			// The grid reads Items directly, so it shows the context's contents at the time of
			// binding.
			dgSession.DataSource = ClientSecurityContext.Current.Items;
			dgSession.DataBind();
		}
	}
}
