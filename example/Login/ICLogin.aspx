<%@ Page Language="C#" Inherits="IXTEREN.Navigation.JDPageWebLogin" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        CarregarPagina();
    }

    protected void Entrar_Click(object sender, EventArgs e)
    {
        ProcessarConfirmacao();
    }

    public override void ProcessoPosConfirmacao()
    {
        Entrar(Usuario.Text, Senha.Text);
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <jd:TextBox ID="Usuario" runat="server" Caption="Usuário" Obrigatorio="true" />
        <jd:TextBox ID="Senha" runat="server" Caption="Senha" TextMode="Password" />
        <jd:JDButton ID="BtnEntrar" runat="server" Text="Entrar" OnClick="Entrar_Click" />
    </form>
</body>
</html>
