/*
 * Checks how the example site names and renews its ASP.NET session cookie when pages carry a
 * JDSession query value, using the Sites fixture servers and one Navegador per test. Recebido
 * looks only at the Set-Cookie headers of the last response, because Navegador clears that list on
 * every request. The tests cover a cookie per JDSession, two sessions under one login, an expired
 * session sending the request back to the menu, a JDSession carried over from the Referer, the
 * single-session site, and which session ids are valid.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace IXTEREN.Navigation.Tests
{
    [Collection("Site")]
    public class SessaoTests
    {
        /// <summary>
        /// The default ASP.NET session cookie name. Under a JDSession value it gets a prefix, as in
        /// abc_ASP.NET_SessionId.
        /// </summary>
        private const string Sessao = "ASP.NET_SessionId";
        private readonly Sites sites;

        public SessaoTests(Sites pSites)
        {
            sites = pSites;
            Configuracao.Carregar();
        }

        private static string Recebido(Navegador pNav, string pNome)
        {
            // Returns null when the last response set no cookie with that name. Including '=' in
            // the prefix keeps a longer name that starts the same way from matching.
            return pNav.CookiesRecebidos.FirstOrDefault(c => c.StartsWith(pNome + "="));
        }

        [Fact]
        public void CadaJDSessionTemSeuCookieComTempoRenovadoASemEleOCookieSimples()
        {
            var nav = LoginTests.Entrar(sites.Url, "ana");
            // On the multi-session site the value has a time part and a value part, and the value
            // part is a 36-character hyphenated GUID.
            Assert.Matches("^ASP.NET_SessionId=time=[^&;]+&value=[0-9a-f-]{36};", Recebido(nav, Sessao));

            nav.Abrir("Pages/Menu/ICMenu?JDSession=abc");
            string primeiro = Recebido(nav, "abc_" + Sessao);
            Assert.Matches("^abc_ASP.NET_SessionId=time=[^&;]+&value=[0-9a-f-]{36};", primeiro);

            // Waits past one second so the renewed time part can differ from the first one.
            Thread.Sleep(1100);
            nav.Abrir("Pages/Menu/ICMenu?JDSession=abc");
            string segundo = Recebido(nav, "abc_" + Sessao);
            // The time part, before the '&', is renewed on each request, while the value part up
            // to the ';' stays the same.
            Assert.NotEqual(primeiro.Split('&')[0], segundo.Split('&')[0]);
            Assert.Equal(primeiro.Split('&')[1].Split(';')[0], segundo.Split('&')[1].Split(';')[0]);
        }

        [Fact]
        public void DoisJDSessionSaoDuasSessoesComOMesmoLogin()
        {
            var nav = LoginTests.Entrar(sites.Url, "ana");
            nav.Abrir("Pages/Menu/ICMenu?JDSession=abc").PostBack("ctl00$Conteudo$BtnSegundaTela");
            Assert.StartsWith("/Pages/Menu/ICMenu?tela=segunda", nav.Local);

            nav.Abrir("Pages/Menu/ICMenu?JDSession=xyz");
            Assert.Contains("LblUsuario\">ana<", nav.Html);
            // Session xyz has the same user as abc but not abc's pending message.
            Assert.DoesNotContain("Segunda tela aberta", nav.Html);
            Assert.NotEqual(nav.Cookies["abc_" + Sessao], nav.Cookies["xyz_" + Sessao]);

            // The message left in session abc still shows when abc's screen is reopened.
            Assert.Contains("JDAlert(\"Segunda tela aberta\")", nav.Abrir("Pages/Menu/ICMenu?tela=segunda&JDSession=abc").Html);
        }

        [Fact]
        public void SemSessaoNoTempoOLoginVenceEOPedidoVaiAoMenuComOJDSession()
        {
            var nav = LoginTests.Entrar(sites.Url, "ana");
            // A session cookie whose time part lies far in the past, with a fresh GUID as its
            // value.
            string antigo = "time=01/01/2020 00:00:00&value=" + Guid.NewGuid();
            nav.Cookies[Sessao] = antigo;

            // The Referer tells the site which JDSession the request came from.
            nav.Abrir("Pages/Menu/ICMenu", "Referer: " + sites.Url + "Pages/Menu/ICMenu?JDSession=abc");

            Assert.Equal("/Pages/Menu/ICMenu?JDSession=abc", nav.Local);
            // Navegador drops cookies that a response sets with a past expiry, so the
            // authentication cookie is gone after this response.
            Assert.False(nav.Cookies.ContainsKey(JDNavegWeb.CookieName));
            Assert.DoesNotContain(nav.CookiesRecebidos, c => c.Contains(antigo));
        }

        [Fact]
        public void PaginaAbertaDeUmaComJDSessionRecebeOJDSession()
        {
            var nav = new Navegador(sites.Url);
            string origem = "Referer: " + sites.Url + "Pages/Menu/ICMenu?JDSession=abc";

            // An HTML request is redirected with the Referer's JDSession appended, while a JSON
            // request gets no redirect (Local is null).
            Assert.Equal("/Login/ICLogin?Autenticar=N&JDSession=abc", nav.Abrir("Login/ICLogin?Autenticar=N", "Accept: text/html", origem).Local);
            Assert.Null(nav.Abrir("Login/ICLogin?Autenticar=N", "Accept: application/json", origem).Local);
        }

        [Fact]
        public void SessaoUnicaUsaUmCookieSimplesEFechaAJanelaDeOutraPagina()
        {
            var nav = LoginTests.Entrar(sites.UrlSessaoUnica, "ana");
            // On the single-session site the value is only the GUID, with no time part.
            Assert.Matches("^ASP.NET_SessionId=[0-9a-f-]{36};", Recebido(nav, Sessao));

            nav.SeguirRedirecionamento();
            var outraJanela = new Navegador(sites.UrlSessaoUnica);
            // Copying the cookies into a second navigator stands for another window of the same
            // browser.
            foreach (var cookie in nav.Cookies)
                outraJanela.Cookies[cookie.Key] = cookie.Value;
            Assert.DoesNotContain("oMe.close()", outraJanela.Abrir("Pages/Menu/ICMenu?tela=segunda").Html);

            // An empty event target posts the current page back with no control named.
            nav.PostBack("");

            Assert.Equal("/Pages/Menu/ICMenu", nav.Local);
            Assert.Contains("oMe.close()", nav.SeguirRedirecionamento().Html);
        }

        [Fact]
        public void ValidateAceitaSoOGuidMinusculoComHifens()
        {
            var gerente = new JDSessionIDManager();
            // Validate accepts only the lowercase hyphenated GUID form that CreateSessionID
            // returns, and refuses uppercase, braces, no hyphens, other text and null.
            string id = gerente.CreateSessionID(null);

            Assert.True(gerente.Validate(id));
            Assert.False(gerente.Validate(id.ToUpper()));
            Assert.False(gerente.Validate("{" + id + "}"));
            Assert.False(gerente.Validate(id.Replace("-", "")));
            Assert.False(gerente.Validate("abc"));
            Assert.False(gerente.Validate(null));
        }
    }
}
