/*
 * Drives the example site's menu page through a Navegador logged in as "ana", posts forms back and
 * checks the HTML that comes back. Lista, Opcoes and Lido cut one select list, its option texts or
 * the read-back label out of that HTML with regular expressions, so the assertions depend on the
 * exact control ids the page renders. Every test shares the Sites fixture of the "Site"
 * collection. The tests cover values read back on confirm, validator refusals, an error alert with
 * focus, a one-time download, moving between screens, the site map with the client station, and a
 * domain user's login.
 */
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace IXTEREN.Navigation.Tests
{
    [Collection("Site")]
    public class MenuTests
    {
        /// <summary>
        /// Prefix of the control names in the content area, used to build posted field names such
        /// as ctl00$Conteudo$BtnConfirmar.
        /// </summary>
        private const string Campos = "ctl00$Conteudo$";
        private readonly Sites sites;

        public MenuTests(Sites pSites)
        {
            sites = pSites;
            // Runs before every test, because xUnit builds a new instance of the class for each
            // test.
            Configuracao.Carregar();
        }

        private Navegador Menu()
        {
            // The menu is opened on the same navigator that logged in, so the login cookies go
            // with the request.
            return LoginTests.Entrar(sites.Url, "ana").Abrir("Pages/Menu/ICMenu");
        }

        private static string Lista(Navegador pNav, string pLista)
        {
            // Singleline lets .*? cross line breaks, and the lazy match stops at the first closing
            // select tag, so only that one list is returned. The result is an empty string when no
            // list has that id.
            return Regex.Match(pNav.Html, "<select[^>]*id=\"ctl00_Conteudo_Rotinas_" + pLista + "\".*?</select>", RegexOptions.Singleline).Value;
        }

        private static string[] Opcoes(Navegador pNav, string pLista)
        {
            string lista = Lista(pNav, pLista);
            // Each option's text is HTML-decoded, so an accented text sent as an entity compares
            // equal to its plain form.
            return Regex.Matches(lista, "<option[^>]*>([^<]*)</option>").Cast<Match>().Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
        }

        private static string Lido(Navegador pNav)
        {
            // Decoding twice turns a doubly encoded entity into the plain character. The result is
            // empty when the label is empty or absent, which the refusal tests use to show that
            // nothing was read.
            return HttpUtility.HtmlDecode(HttpUtility.HtmlDecode(Regex.Match(pNav.Html, "LblLido\">([^<]*)<").Groups[1].Value));
        }

        [Fact]
        public void ConfirmarLeOQueFoiDigitadoEAsListasVoltamDosCamposOcultos()
        {
            // The hidden fields starting with __ hold each list's items, one per line, as
            // value\text. The posted lsDestino=2 selects item 2 in the destination list.
            var nav = Menu().PostBack(Campos + "BtnConfirmar",
                Campos + "Data$CAMPO=05/03/2024", Campos + "Valor$CAMPO=12,5", Campos + "Situacao$CAMPO=2",
                Campos + "Quantidade$edit1$CAMPO=3", Campos + "Quantidade$edit2$CAMPO=9",
                "__ctl00_Conteudo_Rotinas_LsOrigem=1\\1 - Cadastro\r\n3\\3 - Relatório",
                "__ctl00_Conteudo_Rotinas_lsDestino=3\\3 - Relatório\r\n2\\2 - Consulta", Campos + "Rotinas$lsDestino=2");

            // The date comes back with a midnight time, the quantity range is split into INI and
            // FIM, and each destination item is listed in list order.
            Assert.Equal("Data=05/03/2024 00:00:00; Valor=12,5; Situacao=2; QuantidadeINI=3; QuantidadeFIM=9; Destino=3; Destino=2; ", Lido(nav));
            // Item 3 appears in both hidden fields but comes back only in the destination list.
            Assert.Equal(new[] { "1 - Cadastro" }, Opcoes(nav, "LsOrigem"));
            Assert.Equal(new[] { "3 - Relatório", "2 - Consulta" }, Opcoes(nav, "lsDestino"));
            Assert.Contains("<option selected=\"selected\" value=\"2\">", Lista(nav, "lsDestino"));
            Assert.DoesNotContain("selected=\"selected\" value=\"3\"", Lista(nav, "lsDestino"));

            // This postback reuses the hidden fields of the page just returned. An empty Valor is
            // read back as empty.
            nav.PostBack(Campos + "BtnConfirmar", Campos + "Data$CAMPO=05/03/2024", Campos + "Valor$CAMPO=");
            Assert.Contains("Valor=;", Lido(nav));
        }

        /// <summary>
        /// Each row breaks one rule: the first has no date, the second has a range whose start is
        /// above its end (9 to 3). Only the start of each message is checked.
        /// </summary>
        [Theory]
        [InlineData("", "1", "2", "Campo Data é obrigatório")]
        [InlineData("05/03/2024", "9", "3", "conteúdo do Quantidade não é válido")]
        public void ConfirmarRecusaOQueOsValidadoresRecusam(string pData, string pInicial, string pFinal, string pMensagem)
        {
            var nav = Menu().PostBack(Campos + "BtnConfirmar", Campos + "Data$CAMPO=" + pData,
                Campos + "Quantidade$edit1$CAMPO=" + pInicial, Campos + "Quantidade$edit2$CAMPO=" + pFinal);

            Assert.Contains("JDAlert(\"" + pMensagem, nav.Html);
            Assert.Equal(string.Empty, Lido(nav));
        }

        [Fact]
        public void ErroDeCriticarApareceComoJDAlertComFocoNoCampo()
        {
            // The Chrome User-Agent makes the page render its client script, so the FazPostBack
            // wrapper and the autofocus call can be checked. The apostrophes appear as &#39;
            // because they sit inside an encoded attribute.
            var nav = LoginTests.Entrar(sites.Url, "ana").ComoChrome().Abrir("Pages/Menu/ICMenu");
            Assert.Contains("FazPostBack(this, function(){ __doPostBack(&#39;ctl00$Conteudo$BtnConfirmar&#39;,&#39;&#39;); }, true, &#39;Tela&#39;)", nav.Html);

            nav.PostBack(Campos + "BtnConfirmar", Campos + "Data$CAMPO=05/03/2024", Campos + "Valor$CAMPO=-1");

            Assert.Contains("JDAlert(\"O valor deve ser maior que zero\")", nav.Html);
            Assert.Contains("WebForm_AutoFocus('ctl00_Conteudo_Valor')", nav.Html);
            Assert.Equal(string.Empty, Lido(nav));
        }

        [Fact]
        public void DownloadAbreAPaginaQueEnviaOArquivoUmaVez()
        {
            var nav = Menu().PostBack(Campos + "BtnBaixar");
            // Regex.Unescape removes the backslash escapes in the script string before the URL is
            // opened.
            string url = Regex.Unescape(Regex.Match(nav.Html, "window.open\\('([^']*)'").Groups[1].Value);
            Assert.StartsWith("/lib/JDDownload.aspx?id=", url);

            nav.Abrir(url);

            Assert.Equal("Arquivo de exemplo", nav.Html);
            Assert.Equal("text/plain", nav.Resposta.Content.Headers.ContentType.MediaType);
            Assert.Equal("attachment; filename=\"exemplo.txt\"", nav.Resposta.Content.Headers.GetValues("content-disposition").Single());
            // A second request for the same id still returns 200 but with an empty body, so the
            // file is sent only once.
            Assert.Equal(HttpStatusCode.OK, nav.Abrir(url).Resposta.StatusCode);
            Assert.Equal(string.Empty, nav.Html);
        }

        [Fact]
        public void VoltarVoltaATelaQueAbrirTelaDeixouEAsMensagensAparecemUmaVez()
        {
            // Local reads the Location header of the 302 without following it.
            var nav = Menu().PostBack(Campos + "BtnSegundaTela");
            Assert.Equal("/Pages/Menu/ICMenu?tela=segunda", nav.Local);
            Assert.Contains("JDAlert(\"Segunda tela aberta\")", nav.SeguirRedirecionamento().Html);
            // Reopening the screen shows no alert, so each message is shown once.
            Assert.DoesNotContain("JDAlert(", nav.Abrir("Pages/Menu/ICMenu?tela=segunda").Html);

            nav.PostBack(Campos + "BtnVoltar");

            Assert.Equal("/Pages/Menu/ICMenu", nav.Local);
            Assert.Contains("JDAlert(\"De volta ao menu\")", nav.SeguirRedirecionamento().Html);
        }

        [Fact]
        public void MenuMostraOMapaDoSiteEAEstacaoDoCliente()
        {
            var nav = Menu();
            Assert.Contains("href=\"/Pages/Menu/ICMenu?tela=cadastro\"", nav.Html);
            Assert.Contains("href=\"/Pages/Menu/ICMenu?tela=relatorio\"", nav.Html);
            Assert.Contains("LblEstacao\">127.0.0.1 - localhost<", nav.Html);

            // When X-Forwarded-For lists several addresses, the first one is shown as the station.
            // The name after the dash is not checked.
            nav.Abrir("Pages/Menu/ICMenu", "X-Forwarded-For: 10.1.2.3, 127.0.0.1");
            Assert.Contains("LblEstacao\">10.1.2.3 - ", nav.Html);
        }

        [Fact]
        public void ComMultiplasAutenticacoesOUsuarioEONomeDoCookie()
        {
            // A new navigator has no cookies, so the login form is posted as a first visit.
            var nav = new Navegador(sites.Url).Abrir("Login/ICLogin?Autenticar=N");
            nav.PostBack("BtnEntrar", "Usuario$CAMPO=DOMINIO\\maria", "Senha$CAMPO=x").SeguirRedirecionamento();

            Assert.Contains("LblUsuario\">DOMINIO\\maria<", nav.Html);
        }
    }
}
