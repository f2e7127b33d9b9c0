<%@ Page Language="C#" Inherits="IXTEREN.Navigation.JDPageWeb" %>
<%@ Import Namespace="IXTEREN.Navigation" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        LblUsuario.Text = WebUtil.RetornarLoginUsuario(this);
    }

    protected void Sair_Click(object sender, EventArgs e)
    {
        JDNavegWeb.logout();
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <p>Usuário: <asp:Label ID="LblUsuario" runat="server" /></p>
        <asp:SiteMapDataSource ID="MapaDoSite" runat="server" />
        <asp:Menu ID="Menu" runat="server" DataSourceID="MapaDoSite" />
        <jd:JDLinkButton ID="BtnSair" runat="server" Text="Sair" CausesValidation="false" OnClick="Sair_Click" />
    </form>
</body>
</html>
