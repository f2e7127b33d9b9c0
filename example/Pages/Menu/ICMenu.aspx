<%@ Page Language="C#" Inherits="IXTEREN.Navigation.JDPageWeb" MasterPageFile="~/Site.master" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="IXTEREN.Navigation" %>
<%@ Import Namespace="IXTEREN.Util" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        LblUsuario.Text = WebUtil.RetornarLoginUsuario(this);
        LblEstacao.Text = WebUtil.IpCliente + " - " + WebUtil.RetornarNomeEstacao(WebUtil.IpCliente);
        bool segundaTela = Request.QueryString["tela"] == "segunda";
        PnlMenu.Visible = !segundaTela;
        BtnVoltar.Visible = segundaTela;
    }

    private static DataSet Lista(params string[] pItens)
    {
        var ds = new DataSet();
        var dt = ds.Tables.Add();
        dt.Columns.Add("CODIGO");
        dt.Columns.Add("DESCRICAO");
        for (int i = 0; i < pItens.Length; i++)
            dt.Rows.Add((i + 1).ToString(), pItens[i]);
        return ds;
    }

    public override void MontarAmbienteInicial()
    {
        WebUtil.AtribuirDataSetLista(Lista("Ativo", "Inativo"), "CODIGO", "DESCRICAO", Situacao.DropDownList, true, true);
        Rotinas.ExibeCodigo = true;
        Rotinas.ListaOrigem.DataSource = Lista("Cadastro", "Consulta", "Relatório");
        Rotinas.ListaOrigem.DataValueField = "CODIGO";
        Rotinas.ListaOrigem.DataTextField = "DESCRICAO";
        Rotinas.ListaOrigem.DataBind();
    }

    public override bool Criticar()
    {
        if (Valor.Text != "" && Convert.ToDouble(Valor.Text) <= 0)
            throw new JDErro("O valor deve ser maior que zero", "Valor");
        return true;
    }

    public override void ProcessoPosConfirmacao()
    {
        var lidos = new System.Text.StringBuilder();
        DataTable dt = WebUtil.getDataSetPaginaVariavel(this).Tables[0];
        foreach (DataColumn coluna in dt.Columns)
            lidos.Append(coluna.ColumnName + "=" + dt.Rows[0][coluna] + "; ");
        foreach (ListItem item in Rotinas.ListaDestino.Items)
            lidos.Append("Destino=" + item.Value + "; ");
        LblLido.Text = Server.HtmlEncode(lidos.ToString());
    }

    protected void Confirmar_Click(object sender, EventArgs e) { ProcessarConfirmacao(); }

    protected void Baixar_Click(object sender, EventArgs e)
    {
        WebUtil.AbrirArquivoEmTelaNova(this, System.Text.Encoding.UTF8.GetBytes("Arquivo de exemplo"), "exemplo.txt", ".txt");
    }

    protected void SegundaTela_Click(object sender, EventArgs e) { JDNavegWeb.AbrirTela("~/Pages/Menu/ICMenu?tela=segunda", true, "Segunda tela aberta"); }

    protected void Voltar_Click(object sender, EventArgs e) { JDNavegWeb.Voltar("De volta ao menu"); }

    protected void AppMenu_Click(object sender, EventArgs e) { RedirectToAppMenu(); }

    protected void Sair_Click(object sender, EventArgs e) { JDNavegWeb.logout(); }
</script>
<asp:Content ContentPlaceHolderID="Conteudo" runat="server">
    <p>Usuário: <asp:Label ID="LblUsuario" runat="server" /></p>
    <p>Estação: <asp:Label ID="LblEstacao" runat="server" /></p>
    <asp:Panel ID="PnlMenu" runat="server">
        <jd:TextBox ID="Data" runat="server" Caption="Data" Tipo="Data" Obrigatorio="true" ValidationGroup="Tela" />
        <jd:TextBox ID="Valor" runat="server" Caption="Valor" Tipo="Float" ValidationGroup="Tela" HabilitarValidacaoCliente="false" />
        <jd:ComboBox ID="Situacao" runat="server" Caption="Situação" ValidationGroup="Tela" />
        <jd:Faixa ID="Quantidade" runat="server" Caption="Quantidade" Tipo="Integer" ValidationGroup="Tela" />
        <jd:JDDualList ID="Rotinas" runat="server" DescListaOrigem="Rotinas" DescListaDestino="Escolhidas" />
        <jd:JDButton ID="BtnConfirmar" runat="server" Text="Confirmar" ValidationGroup="Tela" OnClick="Confirmar_Click" />
        <p><asp:Label ID="LblLido" runat="server" /></p>
        <jd:JDLinkButton ID="BtnBaixar" runat="server" Text="Baixar arquivo" CausesValidation="false" OnClick="Baixar_Click" />
        <jd:JDLinkButton ID="BtnSegundaTela" runat="server" Text="Segunda tela" CausesValidation="false" OnClick="SegundaTela_Click" />
        <jd:JDLinkButton ID="BtnAppMenu" runat="server" Text="Menu externo" CausesValidation="false" OnClick="AppMenu_Click" />
    </asp:Panel>
    <jd:JDLinkButton ID="BtnVoltar" runat="server" Text="Voltar" CausesValidation="false" OnClick="Voltar_Click" />
    <jd:JDLinkButton ID="BtnSair" runat="server" Text="Sair" CausesValidation="false" OnClick="Sair_Click" />
</asp:Content>
