<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.Resources.CodeDefManagementTree" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<%@ Register TagPrefix="wx" TagName="CodeDefBlank" Src="CodeDefBlank.ascx" %>
<html>
<head><title><%= HeaderTitle %></title></head>
<body>
<h1><%= HeaderTitle %></h1>
<wx:NavigationBar id="nbCodeDefManager" runat="server" />
<wx:GroupBox id="GroupBox1" runat="server"><wx:Tree id="trCodeDefManagementTree" runat="server" /></wx:GroupBox>
<wx:Splitter id="Splitter1" runat="server" />
<wx:GroupBox id="GroupBox2" runat="server">
<wx:UserControlContainer id="uccCodes" runat="server"><wx:CodeDefBlank id="ucBlank" runat="server" /></wx:UserControlContainer>
</wx:GroupBox>
</body>
</html>
