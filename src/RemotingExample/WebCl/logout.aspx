<%@ Page Language="C#" AutoEventWireup="false" Inherits="RemotingExample.WebCl.LogOut" %>
