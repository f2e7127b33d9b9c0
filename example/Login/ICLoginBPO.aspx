<%@ Page Language="C#" Inherits="IXTEREN.Navigation.JDPageWebLoginDefault" %>
<script runat="server">
    protected override void ValidaEntrada(string pUsuario)
    {
        IXTEREN.Navigation.JDNavegWeb.Entrar(pUsuario);
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"></head>
<body><form id="form1" runat="server"><asp:ScriptManager ID="ScriptManager1" runat="server" /></form></body>
</html>
