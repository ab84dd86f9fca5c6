<%@ Application Inherits="RemotingExample.WebCl.Global" %>
