<%@ Application Language="C#" %>
<%@ Import Namespace="System.Web.Routing" %>
<%@ Import Namespace="IXTEREN.Util" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        Application[NomeVariavelAmbiental.NomeSistema] = "Sistema de Exemplo";
        Application[NomeVariavelAmbiental.NomeTecnicoSistema] = "EXEMPLO";

        RouteTable.Routes.MapPageRoute("ICLogin", "Login/ICLogin", "~/Login/ICLogin.aspx");
        RouteTable.Routes.MapPageRoute("ICLoginBPO", "Login/ICLoginBPO", "~/Login/ICLoginBPO.aspx");
        RouteTable.Routes.MapPageRoute("ICMenu", "Pages/Menu/ICMenu", "~/Pages/Menu/ICMenu.aspx");
    }
</script>
