/*
 * Checks sign-in by token from an external menu, logout that ends at the external login, and the
 * token, authentication-cookie and session helpers called directly. The first three tests run
 * against the example site through Navegador. The others call the library in process, and the last
 * two need HttpContext.Current, which Contexto.Novo sets and Dispose clears after every test.
 */
using System;
using System.IO;
using System.Web;
using System.Web.SessionState;
using IXTEREN.Token.Infraestrutura;
using IXTEREN.Util.BLL;
using Xunit;

namespace IXTEREN.Navigation.Tests
{
    [Collection("Site")]
    public class TokenTests : IDisposable
    {
        private readonly Sites sites;

        public TokenTests(Sites pSites)
        {
            sites = pSites;
            Configuracao.Carregar();
        }

        public void Dispose()
        {
            // Clears the context set by Contexto.Novo so that a later test does not see it.
            HttpContext.Current = null;
        }

        private static string TokenDe(string pUsuario, DateTime? pDataHora)
        {
            var token = new Token.Token(pUsuario, pDataHora);
            Assert.True(token.GerarToken());
            // Escaped because base64 text can contain '+', '/' and '=', which have a meaning in a
            // query string.
            return Uri.EscapeDataString(token.TokenBase64);
        }

        [Fact]
        public void MenuExternoEntraComOTokenDoMesmoUsuario()
        {
            var nav = LoginTests.Entrar(sites.Url, "tania").SeguirRedirecionamento();
            // The first site's UrlMenu is its own URL, so the menu button redirects to this site's
            // ICLoginBPO with a token.
            nav.PostBack("ctl00$Conteudo$BtnAppMenu");
            Assert.StartsWith(sites.Url + "Login/ICLoginBPO?tokentp=bpotoken&token=", nav.Local);

            // A new navigator has no cookies, so only the token can log the user in.
            var externo = new Navegador(sites.Url).Abrir(nav.Local);

            Assert.Equal("/Pages/Menu/ICMenu", externo.Local);
            Assert.Contains("LblUsuario\">tania<", externo.SeguirRedirecionamento().Html);
        }

        [Fact]
        public void TokenAdulteradoOuVencidoFalhaESemTokentpNadaAcontece()
        {
            string valido = TokenDe("tania", null);
            // Two bad tokens: a valid one with its first character replaced by 'A', and one dated
            // one minute past the validity window.
            foreach (string token in new[] { "A" + valido.Substring(1), TokenDe("tania", DateTime.Now.AddMinutes(-Token.Token.ValidadeMinutos - 1)) })
            {
                var nav = LoginTests.Entrar(sites.Url, "tania");
                nav.Abrir("Login/ICLoginBPO?tokentp=bpotoken&token=" + token);

                // The accented letter arrives HTML-encoded as &#225;.
                Assert.Contains("Token inv&#225;lido", nav.Html);
                Assert.False(nav.Cookies.ContainsKey(JDNavegWeb.CookieName));
            }

            // Without tokentp there is no redirect and no authentication cookie.
            var semTipo = new Navegador(sites.Url).Abrir("Login/ICLoginBPO?token=" + valido);
            Assert.Null(semTipo.Local);
            Assert.False(semTipo.Cookies.ContainsKey(JDNavegWeb.CookieName));
        }

        [Fact]
        public void SairComUrlMenuTerminaNoLoginExterno()
        {
            var nav = LoginTests.Entrar(sites.Url, "rui").SeguirRedirecionamento();
            // SeguirRedirecionamentos follows every 302, and Endereco then gives the page where
            // the chain ended.
            nav.PostBack("ctl00$Conteudo$BtnSair").SeguirRedirecionamentos();

            Assert.StartsWith("/Login/ICLoginBPO?tokentp=bpotoken&token=", nav.Endereco);
            Assert.False(nav.Cookies.ContainsKey(JDNavegWeb.CookieName));
        }

        [Fact]
        public void TokenIdaEVoltaERecusas()
        {
            var token = new Token.Token("tania", null);
            Assert.True(token.GerarToken());
            // A token for an empty user name is not generated.
            Assert.False(new Token.Token("", null).GerarToken());

            var layout = new LayoutToken();
            Assert.True(Token.Token.ValidarToken(token.TokenBase64, ref layout, true));
            Assert.Equal("tania", layout.Usuario);
            // An empty token returns false instead of throwing.
            Assert.False(Token.Token.ValidarToken("", ref layout, true));

            var vencido = new Token.Token("tania", DateTime.Now.AddMinutes(-Token.Token.ValidadeMinutos - 1));
            vencido.GerarToken();
            // The same expired token passes when the last argument is false and throws when it is
            // true, so that argument turns the expiry check on.
            Assert.True(Token.Token.ValidarToken(vencido.TokenBase64, ref layout, false));
            Assert.ThrowsAny<Exception>(() => Token.Token.ValidarToken(vencido.TokenBase64, ref layout, true));

            char[] adulterado = token.TokenBase64.ToCharArray();
            // Swaps character 5 between 'A' and 'B', so the tampered token always differs from the
            // valid one.
            adulterado[5] = adulterado[5] == 'A' ? 'B' : 'A';
            Assert.ThrowsAny<Exception>(() => Token.Token.ValidarToken(new string(adulterado), ref layout, true));
        }

        [Fact]
        public void CookieDeAutenticacaoIdaEVoltaEVencimento()
        {
            // An identity with a domain-style name that expires in five minutes survives an
            // Encrypt and Decrypt round trip with both its name and its expiry.
            var identidade = new JDCustomIdentity("DOMINIO\\ana|x", DateTime.Now.AddMinutes(5));
            var lida = JDCustomAuthentication.Decrypt(JDCustomAuthentication.Encrypt(identidade));
            Assert.Equal(identidade.Name, lida.Name);
            Assert.Equal(identidade.Expires, lida.Expires);

            // A value that cannot be decrypted gives null.
            Assert.Null(JDCustomAuthentication.Decrypt("ilegivel"));
            Assert.False(JDCustomAuthentication.ExpiredCookie(new HttpCookie("c", JDCustomAuthentication.Encrypt(identidade))));
            // Setting Expires one second in the past and encrypting again makes the cookie count
            // as expired.
            identidade.Expires = DateTime.Now.AddSeconds(-1);
            Assert.True(JDCustomAuthentication.ExpiredCookie(new HttpCookie("c", JDCustomAuthentication.Encrypt(identidade))));
        }

        [Fact]
        public void EntrarSoEmiteOCookieEGuardaORetornoQuandoPedido()
        {
            var contexto = Contexto.Novo("http://site/Login/ICLogin");

            // With the fourth argument false, only the login time is stored: there is no cookie
            // and no screen list.
            JDNavegWeb.Entrar("ana", "", JDNavegWeb.UrlMenu, false, "");
            Assert.DoesNotContain(JDNavegWeb.CookieName, contexto.Response.Cookies.AllKeys);
            Assert.Null(contexto.Session["MPFILATELA.LISTATELA"]);
            Assert.NotNull(contexto.Session["AppWeb.Usuario_DataHoraLogin"]);

            // With it true, the cookie holds the user "ana" and the screen list holds only
            // UrlMenu.
            JDNavegWeb.Entrar("ana", "", JDNavegWeb.UrlMenu, true, "");
            Assert.Equal("ana", JDCustomAuthentication.Decrypt(contexto.Response.Cookies[JDNavegWeb.CookieName].Value).Name);
            Assert.Equal(new[] { JDNavegWeb.UrlMenu }, ((System.Collections.ArrayList)contexto.Session["MPFILATELA.LISTATELA"]).ToArray());
        }

        [Fact]
        public void RedirecionarSiteExternoLevaASessaoNoCookieEVoltaAUrlAnterior()
        {
            var contexto = Contexto.Novo("http://site/Pages/Menu/ICMenu");
            // The expected string is built from this value with the same culture, so the date
            // format matches.
            DateTime login = new DateTime(2026, 12, 18, 9, 30, 0);
            contexto.Session["AppWeb.Usuario_DataHoraLogin"] = login;
            contexto.Session["IDDadosSessao"] = 42;
            JDNavegWeb.UrlAnteriorExternoSessao = "http://externo/volta";

            JDNavegWeb.RedirecionarSiteExterno();

            // The cookie value is HTML-decoded and then decrypted. Entries end with |%| and their
            // name, value and type are separated by |$|, so the 42 comes back typed as Int64.
            string dados = new Crip3DESJD().Descriptografar(HttpUtility.HtmlDecode(contexto.Response.Cookies["DataIntegration"].Value));
            Assert.Equal("CarregarSessaoRetorno|$|True|$|System.Boolean|%|AppWeb.Usuario_DataHoraLogin|$|" + login + "|$|System.DateTime|%|IDDadosSessao|$|42|$|System.Int64|%|", dados);
            Assert.Equal("http://externo/volta", contexto.Response.RedirectLocation);
            // The return URL is used once and then cleared.
            Assert.Equal(string.Empty, JDNavegWeb.UrlAnteriorExternoSessao);
        }
    }

    /// <summary>
    /// An HttpContext with a session, as ASP.NET gives a page, made current.
    /// </summary>
    internal static class Contexto
    {
        public static HttpContext Novo(string pUrl)
        {
            var uri = new Uri(pUrl);
            // The request gets an empty file name, the URL without its query, and the query
            // without its '?'.
            var contexto = new HttpContext(new HttpRequest("", uri.GetLeftPart(UriPartial.Path), uri.Query.TrimStart('?')), new HttpResponse(new StringWriter()));
            // Adds a new, writable, in-process session with a 20-minute timeout.
            SessionStateUtility.AddHttpSessionStateToContext(contexto, new HttpSessionStateContainer("sessao", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = contexto;
            Configuracao.Carregar();
            return contexto;
        }
    }
}
