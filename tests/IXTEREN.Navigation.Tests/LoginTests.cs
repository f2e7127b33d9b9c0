/*
 * Drives the example login site through Navegador over HTTP, with Basic credentials or the login
 * form. The tests then check where each response redirects and what the authentication cookie
 * decrypts to. Cookies are built and read with JDCustomAuthentication, so the key written by
 * Configuracao.Carregar must match the site's.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace IXTEREN.Navigation.Tests
{
    /// <summary>
    /// Classes in the "Site" collection share one Sites fixture and run one after another.
    /// </summary>
    [Collection("Site")]
    public class LoginTests
    {
        private readonly Sites sites;

        public LoginTests(Sites pSites)
        {
            sites = pSites;
            Configuracao.Carregar();
        }

        public static string Basic(string pCredencial)
        {
            // Credentials are UTF-8 and Base64 encoded, as in a Basic header.
            return "Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(pCredencial));
        }

        public static Navegador Entrar(string pUrl, string pUsuario)
        {
            // Any password is used; the cookie is expected whatever the password.
            return new Navegador(pUrl).Abrir("Login/ICLogin", Basic(pUsuario + ":senha"));
        }

        /// <summary>
        /// A domain before a backslash is dropped, and only the first colon splits user from
        /// password.
        /// </summary>
        [Theory]
        [InlineData("DOMINIO\\maria:senha", "maria")]
        [InlineData("jose:senha", "jose")]
        [InlineData("jose:se:nha", "jose")]
        public void LoginPeloCabecalhoEmiteOCookieEVaiAoMenu(string pCredencial, string pUsuario)
        {
            var nav = new Navegador(sites.Url).Abrir("Login/ICLogin", Basic(pCredencial));

            Assert.Equal("/Pages/Menu/ICMenu", nav.Local);
            Assert.Equal(pUsuario, JDCustomAuthentication.Decrypt(nav.Cookies[JDNavegWeb.CookieName]).Name);
        }

        [Fact]
        public void LoginPeloCabecalhoObedeceAutenticarExpiredEAvisaDeCabecalhoIlegivel()
        {
            // Autenticar=N shows the page with status 200 and issues no cookie even with valid
            // credentials.
            var nav = new Navegador(sites.Url).Abrir("Login/ICLogin?Autenticar=N", Basic("jose:senha"));
            Assert.Equal(HttpStatusCode.OK, nav.Resposta.StatusCode);
            Assert.False(nav.Cookies.ContainsKey(JDNavegWeb.CookieName));

            Assert.Equal("/Logout/AC.UI.SessaoExpirada.aspx", nav.Abrir("Login/ICLogin?Authentication=Expired").Local);

            // "###" is not Base64, so the page shows an alert and issues no cookie.
            nav.Abrir("Login/ICLogin", "Authorization: Basic ###");
            Assert.Contains("JDAlert(\"Erro no processo de autenticação", nav.Html);
            Assert.False(nav.Cookies.ContainsKey(JDNavegWeb.CookieName));
        }

        [Fact]
        public void PaginaTemOTituloDaAplicacaoOsRecursosEOFormularioRecusaUsuarioVazio()
        {
            var nav = new Navegador(sites.Url).Abrir("Login/ICLogin?Autenticar=N");
            Assert.Matches("<title>\\s*Sistema de Exemplo\\s*</title>", nav.Html);

            // Collects every WebResource.axd and ScriptResource.axd address on the page,
            // HTML-decoded, and fetches each one with a fresh Navegador.
            var recursos = Regex.Matches(nav.Html, "(?:src|href)=\"(/(?:Web|Script)Resource.axd[^\"]*)\"").Cast<Match>()
                .Select(m => new Navegador(sites.Url).Abrir(System.Web.HttpUtility.HtmlDecode(m.Groups[1].Value)).Html);
            string todos = string.Concat(recursos);
            foreach (string trecho in new[] { "function FazPostBack", "function BuildItemList", "jdCampoFoco", "JDSession=", ".fundopadrao" })
                Assert.Contains(trecho, todos);

            // An empty user name must be refused with the required-field alert and no cookie.
            nav.PostBack("BtnEntrar", "Usuario$CAMPO=", "Senha$CAMPO=");
            Assert.Contains("JDAlert(\"Campo Usuário é obrigatório", nav.Html);
            Assert.False(nav.Cookies.ContainsKey(JDNavegWeb.CookieName));

            nav.PostBack("BtnEntrar", "Usuario$CAMPO=ana", "Senha$CAMPO=x");
            Assert.Equal("/Pages/Menu/ICMenu", nav.Local);
            Assert.Equal("ana", JDCustomAuthentication.Decrypt(nav.Cookies[JDNavegWeb.CookieName]).Name);
        }

        /// <summary>
        /// Without a cookie, with one that does not decrypt or with an expired one, the page and
        /// the next request both go to the exit
        /// </summary>
        private void LevaASaidaSemCookieValido(string pPagina)
        {
            // Three cases: no cookie, a value that fails to decrypt, and one that expired a minute
            // ago.
            foreach (string cookie in new[] { null, "ilegivel", JDCustomAuthentication.Encrypt(new JDCustomIdentity("ana", DateTime.Now.AddMinutes(-1))) })
            {
                var nav = new Navegador(sites.Url);
                if (cookie != null)
                    nav.Cookies[JDNavegWeb.CookieName] = cookie;

                Assert.Equal("/Login/ICLogout.aspx", nav.Abrir(pPagina).Local);
                // The second request checks that the first left no valid cookie behind.
                Assert.Equal("/Login/ICLogout.aspx", nav.Abrir(pPagina).Local);
            }
        }

        [Fact]
        public void CookieAusenteIlegivelOuVencidoLevaASaida()
        {
            LevaASaidaSemCookieValido("Pages/Menu/ICMenu");
        }

        [Fact]
        public void CookieValidoAbreOMenuComOUsuarioERenovaOCookie()
        {
            var nav = Entrar(sites.Url, "ana");
            // Replaces the login's cookie with one two minutes from expiry, so a renewed one is
            // distinguishable.
            nav.Cookies[JDNavegWeb.CookieName] = JDCustomAuthentication.Encrypt(new JDCustomIdentity("ana", DateTime.Now.AddMinutes(2)));

            nav.Abrir("Pages/Menu/ICMenu");

            Assert.Contains("LblUsuario\">ana<", nav.Html);
            // The renewed expiry must be at least TimeoutCookie minus one minute away.
            Assert.True(JDCustomAuthentication.Decrypt(nav.Cookies[JDNavegWeb.CookieName]).Expires > DateTime.Now.AddMinutes(JDNavegWeb.TimeoutCookie - 1));
        }

        [Fact]
        public void RaizExigeOCookieERenovaOValido()
        {
            LevaASaidaSemCookieValido("");

            var nav = Entrar(sites.Url, "ana");
            nav.Cookies[JDNavegWeb.CookieName] = JDCustomAuthentication.Encrypt(new JDCustomIdentity("ana", DateTime.Now.AddMinutes(2)));
            nav.Abrir("");

            // A null Local means no redirect: the root page was served.
            Assert.Null(nav.Local);
            Assert.True(JDCustomAuthentication.Decrypt(nav.Cookies[JDNavegWeb.CookieName]).Expires > DateTime.Now.AddMinutes(JDNavegWeb.TimeoutCookie - 1));
        }

        [Fact]
        public void SairGravaAAuditoriaEAcabaNoLoginSemOCookie()
        {
            // Uses the second site, whose log file the test reads at the end.
            var nav = Entrar(sites.UrlSessaoUnica, "rui").SeguirRedirecionamento();
            nav.PostBack("ctl00$Conteudo$BtnSair");
            Assert.Equal("/Login/ICLogout.aspx", nav.Local);

            // Follows the redirect chain from logout to the login page.
            nav.SeguirRedirecionamentos();

            Assert.Equal("/Login/ICLogin", nav.Endereco);
            Assert.False(nav.Cookies.ContainsKey(JDNavegWeb.CookieName));
            // The audit line must hold both the logout message and the user name.
            string log = File.ReadAllText(Path.Combine(sites.PastaSessaoUnica, ".run/site.log"));
            Assert.Matches("Mensagem=\"Logout do site.\".*Usuario=\"rui\"", log);
        }
    }
}
