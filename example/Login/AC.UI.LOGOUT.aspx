<%@ Page Language="C#" Inherits="IXTEREN.Navigation.JDPageWebLogout" %>
<!DOCTYPE html>
<html>
<head runat="server"></head>
<body><form id="form1" runat="server"><asp:ScriptManager ID="ScriptManager1" runat="server" /></form></body>
</html>
