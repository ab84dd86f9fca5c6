<%@ Page Language="C#" AutoEventWireup="false" Inherits="RemotingExample.WebCl.Login" %>
<html>
<head><title>Login</title></head>
<body>
	<form id="Form1" method="post" runat="server">
		Login: <asp:TextBox id="tbName" runat="server" />
		<asp:RequiredFieldValidator id="rvdName" runat="server" ControlToValidate="tbName" ErrorMessage="Login is required." /><br />
		Password: <asp:TextBox id="tbPassword" runat="server" TextMode="Password" />
		<asp:RequiredFieldValidator id="rvdPassword" runat="server" ControlToValidate="tbPassword" ErrorMessage="Password is required." /><br />
		<asp:Button id="btnSubmit" runat="server" Text="Login" /><br />
		<asp:Label id="lblMessage" runat="server" ForeColor="Red" />
	</form>
</body>
</html>
