<%@ Page Language="C#" AutoEventWireup="false" Inherits="RemotingExample.WebCl.WebForm1" %>
<html>
<head><title>Remoting security example</title></head>
<body>
	<form id="Form1" method="post" runat="server">
		<asp:Label id="lbStatus" runat="server" /><br />
		<asp:Label id="lbDisplay" runat="server" ForeColor="White" /><br />
		Admin's message: <asp:TextBox id="tbText" runat="server" />
		<asp:Button id="btnAdminWork" runat="server" Text="Admin work" />
		<asp:Button id="btnPrintInfo" runat="server" Text="Print info" />
		<asp:Button id="btnLogout" runat="server" Text="Logout" /><br />
		Key: <asp:TextBox id="tbKey" runat="server" />
		<asp:RequiredFieldValidator id="rfvKey" runat="server" ControlToValidate="tbKey" EnableClientScript="false" ErrorMessage="Key is required." />
		Value: <asp:TextBox id="tbValue" runat="server" />
		<asp:RequiredFieldValidator id="rfvValue" runat="server" ControlToValidate="tbValue" EnableClientScript="false" ErrorMessage="Value is required." />
		<asp:Button id="Button1" runat="server" Text="Add to context items" /><br />
		<asp:DataGrid id="dgSession" runat="server" />
	</form>
</body>
</html>
