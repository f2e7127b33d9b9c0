/*
 * Tests the page controls, the WebUtil helpers, ConvDataType and the SiteMapSeg provider outside a
 * web host. Each test runs under the pt-BR culture, so decimal commas and day/month/year dates are
 * the input formats. The previous culture is restored and HttpContext.Current cleared on Dispose.
 * View state and protected events are reached through reflection on Control.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Xunit;

namespace IXTEREN.Navigation.Tests
{
    public class ControlesTests : IDisposable
    {
        /// <summary>
        /// Captured at construction, before the constructor switches the thread, so Dispose can put
        /// back the runner's culture.
        /// </summary>
        private readonly CultureInfo cultura = Thread.CurrentThread.CurrentCulture;

        public ControlesTests()
        {
            Configuracao.Carregar();
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = cultura;
            // Clears any context a test set, so a following test on this thread does not see its
            // session.
            HttpContext.Current = null;
        }

        /// <summary>
        /// EmAnalise carries a Description and Aprovada does not, to cover both branches of the
        /// enum text lookup.
        /// </summary>
        private enum Situacao
        {
            [Description("Em análise")] EmAnalise = 3,
            Aprovada = 7
        }

        /// <summary>
        /// Records the system passed to the access check and refuses only the routine "REL", so a
        /// node's result shows which part of its role name was read.
        /// </summary>
        private class SiteMapComRotinaRecusada : SiteMapSeg
        {
            public string SistemaRecebido;

            protected override bool PossuiAcessoRotina(string pSistema, string pRotina, string pAcao)
            {
                SistemaRecebido = pSistema;
                return pRotina != "REL";
            }
        }

        private static DataSet Lista()
        {
            var ds = new DataSet();
            DataTable dt = ds.Tables.Add();
            dt.Columns.Add("CODIGO");
            dt.Columns.Add("DESCRICAO");
            dt.Rows.Add("1", "Ativo");
            dt.Rows.Add("2", "Inativo");
            return ds;
        }

        [Fact]
        public void TextBoxFloatFormataComAsCasasEDaOTextoIso()
        {
            // With three decimal places, "1234,5" is shown as "1234,500" while TextISO8601 gives
            // "1234.5".
            var valor = new TextBox { Tipo = DataType.Float, QtdeCasas = 3 };
            valor.Text = "1234,5";
            Assert.Equal("1234,500", valor.Text);
            Assert.Equal("1234.5", valor.TextISO8601);

            // Text that is not a number stays as typed instead of being formatted.
            valor.Text = "abc";
            Assert.Equal("abc", valor.Text);

            // A date with a time of day gives only the date part in ISO form.
            var data = new TextBox { Tipo = DataType.Data, Text = "25/12/2024 10:30" };
            Assert.Equal("2024-12-25", data.TextISO8601);
        }

        [Fact]
        public void TextBoxRecusaOTextoForaDaExpressaoELeCaptionTargetEValidacaoClienteAntesDosFilhos()
        {
            // "ana" has no domain part, so the e-mail check refuses it until a full address is
            // set.
            var email = new TextBox { Tipo = DataType.Email, Text = "ana" };
            Assert.False(email.IsValid());
            email.Text = "ana@exemplo.com";
            Assert.True(email.IsValid());

            Assert.Equal(string.Empty, new TextBox().Caption);
            Assert.Equal(string.Empty, new TextBox().Target);
            // Both control kinds have client validation on by default.
            Assert.True(new TextBox().HabilitarValidacaoCliente);
            Assert.True(new ComboBox().HabilitarValidacaoCliente);
        }

        private static object Chamar(Control pControle, string pMetodo, params object[] pArgumentos)
        {
            // Reaches protected Control members such as TrackViewState, SaveViewState,
            // LoadViewState and OnPreRender by name.
            return typeof(Control).GetMethod(pMetodo, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pControle, pArgumentos);
        }

        /// <summary>
        /// Changes a TextBox on the first request, once its view state is tracked, and renders the
        /// TextBox that a postback builds from that view state
        /// </summary>
        private static string DepoisDoPostBack(Action<TextBox> pPrimeiroPedido)
        {
            var primeiro = new TextBox { Caption = "Data" };
            // Tracking has to start before the change, or the change is not saved to view state.
            Chamar(primeiro, "TrackViewState");
            pPrimeiroPedido(primeiro);

            var postBack = new TextBox { Caption = "Data" };
            // The second control stands for the one a postback rebuilds; it gets only the saved
            // view state, with the same Caption set in markup.
            Chamar(postBack, "LoadViewState", Chamar(primeiro, "SaveViewState"));
            var html = new StringWriter();
            postBack.RenderControl(new HtmlTextWriter(html));
            return html.ToString();
        }

        [Fact]
        public void CaptionEscolhidaNoPrimeiroPedidoVoltaNoPostBack()
        {
            // Hidden caption: the word "Data" must not appear anywhere in the rendered HTML.
            Assert.DoesNotContain("Data", DepoisDoPostBack(c => c.ShowCaption = false));
            // The caption, once a link, must render inside an anchor.
            Assert.Matches("<a[^>]*>Data</a>", DepoisDoPostBack(c => { c.CaptionAsLink = true; c.NavigateUrl = "http://exemplo/"; }));
        }

        [Fact]
        public void JDButtonEJDLinkButtonDisparamOPreRender()
        {
            var pagina = new Page();
            int disparos = 0;
            // One counter for both buttons; 2 means each one raised PreRender once.
            foreach (WebControl botao in new WebControl[] { new JDButton { ID = "B" }, new JDLinkButton { ID = "L" } })
            {
                pagina.Controls.Add(botao);
                botao.PreRender += (s, e) => disparos++;
                Chamar(botao, "OnPreRender", EventArgs.Empty);
            }
            Assert.Equal(2, disparos);
        }

        [Fact]
        public void PaginaVariavelTipaAColunaDoControleAjaxPeloTipoDele()
        {
            var pagina = new Page();
            var tela = new Panel();
            pagina.Controls.Add(tela);
            // The control library's text box typed Data must give a DateTime column, parsed from
            // the pt-BR text "31/01/2000".
            tela.Controls.Add(new IXTERENControles.JDTextBox { ID = "Nascimento", Tipo = IXTERENControles.DataType.Data, Text = "31/01/2000" });
            tela.Controls.Add(new TextBox { ID = "Nome", Text = "Ana" });

            // The page's controls are read into the first table of a DataSet, one column per
            // control ID.
            DataTable dt = WebUtil.getDataSetPaginaVariavel(pagina).Tables[0];

            Assert.Equal(typeof(DateTime), dt.Columns["Nascimento"].DataType);
            Assert.Equal(new DateTime(2000, 1, 31), dt.Rows[0]["Nascimento"]);
            Assert.Equal("Ana", dt.Rows[0]["Nome"]);
        }

        [Fact]
        public void AlimentarTelaPreencheOsControlesPeloNomeDaColuna()
        {
            var pagina = new Page();
            var tela = new Panel();
            pagina.Controls.Add(tela);
            var nome = new TextBox { ID = "Nome" };
            var nascimento = new TextBox { ID = "Nascimento", Tipo = DataType.Data };
            var situacao = new ComboBox { ID = "Situacao" };
            // Fills the combo with the yes/no list, so the value "N" from the row has an item to
            // select.
            WebUtil.addListaSimNao(situacao.DropDownList);
            var ativo = new CheckBox { ID = "Ativo" };
            tela.Controls.Add(nome);
            // Three controls sit in a nested panel, so the fill must search below the first level
            // of the page.
            tela.Controls.Add(new Panel { Controls = { nascimento, situacao, ativo } });

            var ds = new DataSet();
            DataTable dt = ds.Tables.Add();
            dt.Columns.Add("Nome");
            dt.Columns.Add("Nascimento", typeof(DateTime));
            dt.Columns.Add("Situacao");
            dt.Columns.Add("Ativo");
            // A column with no matching control must be passed over without error.
            dt.Columns.Add("SemControle");
            dt.Rows.Add("Ana", new DateTime(2000, 1, 31), "N", "S", "x");

            WebUtil.AlimentarTelaComBaseNoDataSet(pagina, ds);

            Assert.Equal("Ana", nome.Text);
            // The DateTime value comes back as the pt-BR short date, without a time.
            Assert.Equal("31/01/2000", nascimento.Text);
            Assert.Equal("N", situacao.SelectedValue);
            Assert.True(ativo.Checked);
        }

        [Fact]
        public void AtribuirDataSetListaComCodigoMostraCodigoEDescricao()
        {
            var lista = new DropDownList();
            // The two flags are checked against the results: an empty first item, and text "code -
            // description".
            WebUtil.AtribuirDataSetLista(Lista(), "CODIGO", "DESCRICAO", lista, true, true);

            // The empty first item shifts indexes by one, so the item for code 2 is at index 2.
            Assert.Equal(new[] { "", "1 - Ativo", "2 - Inativo" }, Textos(lista));
            Assert.Equal("2", lista.Items[2].Value);

            var semCodigo = new DropDownList();
            // With both flags false, only the descriptions show and no empty item is added.
            WebUtil.AtribuirDataSetLista(Lista(), "CODIGO", "DESCRICAO", semCodigo, false, false);
            Assert.Equal(new[] { "Ativo", "Inativo" }, Textos(semCodigo));
        }

        private static string[] Textos(ListControl pLista)
        {
            var textos = new string[pLista.Items.Count];
            for (int i = 0; i < textos.Length; i++)
                textos[i] = pLista.Items[i].Text;
            return textos;
        }

        [Fact]
        public void EnumToListItemUsaADescricaoOuONomeEOValor()
        {
            ListItem descrito = WebUtil.EnumToListItem(Situacao.EmAnalise);
            Assert.Equal("Em análise", descrito.Text);
            Assert.Equal("3", descrito.Value);
            Assert.Equal("Aprovada", WebUtil.EnumToListItem(Situacao.Aprovada).Text);
        }

        [Fact]
        public void SiteMapSegCortaORecusadoPorRotinaETrocaOSistemaPeloDaSessao()
        {
            var provedor = new SiteMapComRotinaRecusada();
            // Security trimming has to be on for IsAccessibleToUser to consult the roles.
            provedor.Initialize("SiteMapSeg", new NameValueCollection { { "siteMapFile", "~/Web.sitemap" }, { "securityTrimmingEnabled", "true" } });
            var contexto = Contexto.Novo("http://site/Pages/Menu/ICMenu");

            // Role "EXEMPLO_REL_CON" is split into system, routine and action; routine REL is
            // refused by the override.
            Assert.False(provedor.IsAccessibleToUser(contexto, new SiteMapNode(provedor, "r", "/r", "r", "", new[] { "EXEMPLO_REL_CON" }, null, null, null)));
            Assert.True(provedor.IsAccessibleToUser(contexto, new SiteMapNode(provedor, "c", "/c", "c", "", new[] { "EXEMPLO_CAD_CON" }, null, null, null)));
            // Without a session value, the system is the first part of the role name.
            Assert.Equal("EXEMPLO", provedor.SistemaRecebido);
            // A node built without roles is still accessible.
            Assert.True(provedor.IsAccessibleToUser(contexto, new SiteMapNode(provedor, "s", "/s", "s")));

            // A system held in the session replaces the one in the role name.
            contexto.Session["AppWeb.SistemaAtual"] = "OUTRO";
            provedor.IsAccessibleToUser(contexto, new SiteMapNode(provedor, "c", "/c", "c", "", new[] { "EXEMPLO_CAD_CON" }, null, null, null));
            Assert.Equal("OUTRO", provedor.SistemaRecebido);
        }

        [Fact]
        public void RetornarLoginUsuarioTiraODominio()
        {
            // The part up to the backslash is dropped, and a plain login is kept as is.
            Assert.Equal("maria", WebUtil.RetornarLoginUsuario(new GenericPrincipal(new GenericIdentity("DOMINIO\\maria"), null)));
            Assert.Equal("maria", WebUtil.RetornarLoginUsuario(new GenericPrincipal(new GenericIdentity("maria"), null)));
        }

        [Fact]
        public void ConvDataTypeConverteNasDuasTabelasEFormataIso()
        {
            Assert.Equal(typeof(DateTime), ConvDataType.TypeEditPadraoToTypeSistem(DataType.Data));
            // ZeroEsquerda maps to int and Taxa to double, while Hora maps to string.
            Assert.Equal(typeof(int), ConvDataType.TypeEditPadraoToTypeSistem(DataType.ZeroEsquerda));
            Assert.Equal(typeof(double), ConvDataType.TypeEditPadraoToTypeSistem(DataType.Taxa));
            Assert.Equal(typeof(string), ConvDataType.TypeEditPadraoToTypeSistem(DataType.Hora));
            Assert.Equal(typeof(DateTime), ConvDataType.TypeEditAjaxToTypeSistem(IXTERENControles.DataType.Data));
            Assert.Equal(typeof(int), ConvDataType.TypeEditAjaxToTypeSistem(IXTERENControles.DataType.Integer));

            Assert.Equal(DataType.Float, ConvDataType.TypeSistemToTypeEditPadrao(typeof(float)));
            // A type with no entry in the table falls back to Text.
            Assert.Equal(DataType.Text, ConvDataType.TypeSistemToTypeEditPadrao(typeof(decimal)));
            Assert.Equal(IXTERENControles.DataType.Data, ConvDataType.TypeSistemToTypeEditAjax(typeof(DateTime)));

            Assert.Equal("1.5", ConvDataType.FormatDataTypeToISO(DataType.Float, "1,5"));
            Assert.Equal("2024-12-25", ConvDataType.FormatDataTypeToISO(IXTERENControles.DataType.Data, "25/12/2024 23:59"));
            // Text is returned unchanged, comma included; only numeric and date types are
            // rewritten.
            Assert.Equal("1,5", ConvDataType.FormatDataTypeToISO(DataType.Text, "1,5"));
        }
    }
}
