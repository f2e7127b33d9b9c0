/*
 * Starts the example site twice through example/start.sh, each time on a free loopback port, and
 * gives the tests Navegador, an HTTP client that stands in for a browser. SiteCollection makes
 * xUnit build one Sites for the whole "Site" collection and dispose of it at the end. Disposing
 * stops the server processes and deletes the temporary copy. Each Navegador request replaces
 * Resposta, Html and CookiesRecebidos, so every read reflects the last request only. PostBack
 * builds its form from the hidden inputs of the current Html, so a page must be opened before the
 * first postback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Xunit;

namespace IXTEREN.Navigation.Tests
{
    /// <summary>
    /// Serves the example through example/start.sh, with UrlMenu pointing at itself, and a copy
    /// of it with MULTISESSOES off and no UrlMenu, once for the run.
    /// </summary>
    public class Sites : IDisposable
    {
        /// <summary>
        /// Looks in the test output folder and up to seven folders above it, and takes the first
        /// that holds example/start.sh. First throws if none does.
        /// </summary>
        public static readonly string Raiz = Enumerable.Range(0, 8)
            .Select(n => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, string.Concat(Enumerable.Repeat("../", n)))))
            .First(d => File.Exists(Path.Combine(d, "example/start.sh")));

        /// <summary>
        /// Kept so that Dispose can stop every server started.
        /// </summary>
        private readonly List<Process> processos = new List<Process>();

        public string Url { get; }
        public string UrlSessaoUnica { get; }
        public string PastaSessaoUnica { get; }

        public Sites()
        {
            Url = Iniciar(Path.Combine(Raiz, "example"), true);
            // A GUID without hyphens makes the temporary folder name unique for each run.
            PastaSessaoUnica = Path.Combine(Path.GetTempPath(), "ixteren-sessao-unica-" + Guid.NewGuid().ToString("N"));
            Copiar(Path.Combine(Raiz, "example"), PastaSessaoUnica);
            string config = Path.Combine(PastaSessaoUnica, "Web.config");
            // The replacement matches only this exact attribute text.
            File.WriteAllText(config, File.ReadAllText(config).Replace("key=\"MULTISESSOES\" value=\"S\"", "key=\"MULTISESSOES\" value=\"N\""));
            UrlSessaoUnica = Iniciar(PastaSessaoUnica, false);
        }

        private static void Copiar(string origem, string destino)
        {
            // Folders are created before files are copied so every file has its target folder.
            // Paths containing /.run are skipped. Each path is mapped to its new place by
            // replacing the source path with the destination.
            foreach (string pasta in Directory.GetDirectories(origem, "*", SearchOption.AllDirectories).Where(p => !p.Contains("/.run")))
                Directory.CreateDirectory(pasta.Replace(origem, destino));
            foreach (string arquivo in Directory.GetFiles(origem, "*", SearchOption.AllDirectories).Where(p => !p.Contains("/.run")))
                File.Copy(arquivo, arquivo.Replace(origem, destino));
        }

        private static int PortaLivre()
        {
            // Port 0 lets the system pick a free port, which is read and then released before the
            // site is started on it.
            var ouvinte = new TcpListener(IPAddress.Loopback, 0);
            ouvinte.Start();
            int porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
            ouvinte.Stop();
            return porta;
        }

        private string Iniciar(string site, bool comMenuExterno)
        {
            int porta = PortaLivre();
            string url = "http://127.0.0.1:" + porta + "/";
            // The script gets the port and the site folder as arguments, quoted in case a path has
            // spaces.
            var inicio = new ProcessStartInfo("bash", $"\"{Path.Combine(Raiz, "example/start.sh")}\" {porta} \"{site}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            if (comMenuExterno)
                inicio.EnvironmentVariables["LANLALOR__UrlMenu"] = url;
            processos.Add(Process.Start(inicio));

            using (var cliente = new HttpClient())
            {
                // Polls the login page once a second for up to three minutes. While the server is
                // not listening, .Result throws an AggregateException, which is ignored so polling
                // goes on. Any status other than 200 also keeps polling.
                for (var limite = DateTime.Now.AddMinutes(3); DateTime.Now < limite; Thread.Sleep(1000))
                {
                    try
                    {
                        if (cliente.GetAsync(url + "Login/ICLogin?Autenticar=N").Result.StatusCode == HttpStatusCode.OK)
                            return url;
                    }
                    catch (AggregateException)
                    {
                    }
                }
            }
            throw new TimeoutException("o site de exemplo não respondeu em " + url);
        }

        public void Dispose()
        {
            foreach (var processo in processos)
            {
                // Sends SIGTERM through kill, then waits up to 30 seconds for the server to exit.
                Process.Start("kill", "-TERM " + processo.Id).WaitForExit();
                processo.WaitForExit(30000);
            }
            Directory.Delete(PastaSessaoUnica, true);
        }
    }

    /// <summary>
    /// Links the "Site" name to Sites, so every class marked [Collection("Site")] gets the same
    /// instance in its constructor, and those classes do not run in parallel with one another.
    /// </summary>
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<Sites>
    {
    }

    /// <summary>
    /// A browser's part for the live tests: its own cookies, no automatic redirects, the pages'
    /// hidden fields posted back with a postback.
    /// </summary>
    public class Navegador
    {
        /// <summary>
        /// Automatic redirects and cookie handling are off, so tests can inspect each 302
        /// themselves and the Cookie header comes only from Cookies.
        /// </summary>
        private readonly HttpClient cliente = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });
        private readonly string baseUrl;

        /// <summary>
        /// Maps cookie names to values and is sent with every request. Tests may edit it directly.
        /// </summary>
        public Dictionary<string, string> Cookies { get; } = new Dictionary<string, string>();
        /// <summary>
        /// The raw Set-Cookie headers of the last response.
        /// </summary>
        public List<string> CookiesRecebidos { get; } = new List<string>();
        public HttpResponseMessage Resposta { get; private set; }
        public string Html { get; private set; }

        public Navegador(string pBaseUrl)
        {
            baseUrl = pBaseUrl;
        }

        /// <summary>
        /// Passes for a browser that ASP.NET serves client script to
        /// </summary>
        public Navegador ComoChrome()
        {
            // Added to the client's default headers, so every later request carries it.
            // TryAddWithoutValidation does not parse the string.
            cliente.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36");
            return this;
        }

        public Navegador Abrir(string pUrl, params string[] pCabecalhos)
        {
            // A relative path is resolved against the base URL. A root-relative path such as
            // /lib/JDDownload.aspx replaces the whole path.
            return Enviar(new HttpRequestMessage(HttpMethod.Get, new Uri(new Uri(baseUrl), pUrl)), pCabecalhos);
        }

        /// <summary>
        /// Posts the current page back to its URL with all its hidden fields, the given fields and
        /// __EVENTTARGET
        /// </summary>
        public Navegador PostBack(string pAlvo, params string[] pCampos)
        {
            // Only inputs whose markup contains type="hidden" literally are taken. Any
            // __EVENTTARGET on the page is dropped and replaced by pAlvo. ToDictionary throws if
            // two hidden inputs share a name.
            var campos = Regex.Matches(Html, "<input[^>]*type=\"hidden\"[^>]*>").Cast<Match>()
                .Select(m => new KeyValuePair<string, string>(Atributo(m.Value, "name"), Atributo(m.Value, "value")))
                .Where(c => c.Key != "__EVENTTARGET")
                .ToDictionary(c => c.Key, c => c.Value);
            campos["__EVENTTARGET"] = pAlvo;
            // Each entry is split at its first '=', so a value may itself contain '='. Entries
            // override hidden fields with the same name.
            foreach (string campo in pCampos)
                campos[campo.Substring(0, campo.IndexOf('='))] = campo.Substring(campo.IndexOf('=') + 1);

            // Posts to the URI of the last request and sends that URI as the Referer, as a browser
            // postback does.
            var pedido = new HttpRequestMessage(HttpMethod.Post, Resposta.RequestMessage.RequestUri)
            {
                Content = new FormUrlEncodedContent(campos)
            };
            return Enviar(pedido, "Referer: " + Resposta.RequestMessage.RequestUri);
        }

        public Navegador SeguirRedirecionamento()
        {
            // The Location may be relative. Abrir resolves it against the base URL.
            return Abrir(Resposta.Headers.Location.ToString());
        }

        public Navegador SeguirRedirecionamentos()
        {
            // Loops only on 302 Found; any other status ends the loop.
            while (Resposta.StatusCode == HttpStatusCode.Found)
                SeguirRedirecionamento();
            return this;
        }

        public string Endereco
        {
            // The path and query of the last request, for example where a chain of redirects
            // ended.
            get { return Resposta.RequestMessage.RequestUri.PathAndQuery; }
        }

        public string Local
        {
            // Null when the last response had no Location header.
            get { return Resposta.Headers.Location?.ToString(); }
        }

        private static string Atributo(string pTag, string pNome)
        {
            // Reads the first double-quoted attribute with that name, HTML-decoded, or an empty
            // string when there is none.
            var m = Regex.Match(pTag, pNome + "=\"([^\"]*)\"");
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : string.Empty;
        }

        private Navegador Enviar(HttpRequestMessage pPedido, params string[] pCabecalhos)
        {
            foreach (string cabecalho in pCabecalhos)
                pPedido.Headers.TryAddWithoutValidation(cabecalho.Substring(0, cabecalho.IndexOf(':')), cabecalho.Substring(cabecalho.IndexOf(':') + 1).Trim());
            // Built by hand because the handler's own cookie handling is off. No header is sent
            // while Cookies is empty.
            if (Cookies.Count > 0)
                pPedido.Headers.Add("Cookie", string.Join("; ", Cookies.Select(c => c.Key + "=" + c.Value)));

            Resposta = cliente.SendAsync(pPedido).Result;
            Html = Resposta.Content.ReadAsStringAsync().Result;
            // Cleared on every request, so it holds only this response's cookies.
            CookiesRecebidos.Clear();
            if (Resposta.Headers.TryGetValues("Set-Cookie", out var recebidos))
            {
                foreach (string recebido in recebidos)
                {
                    CookiesRecebidos.Add(recebido);
                    // The name=value pair is the text before the first ';'.
                    string par = recebido.Split(';')[0];
                    string nome = par.Substring(0, par.IndexOf('='));
                    var expira = Regex.Match(recebido, "expires=([^;]*)", RegexOptions.IgnoreCase);
                    // A cookie whose expires date, parsed with the invariant culture, is already
                    // past is removed. Any other cookie is stored or overwritten.
                    if (expira.Success && DateTime.Parse(expira.Groups[1].Value, CultureInfo.InvariantCulture) < DateTime.Now)
                        Cookies.Remove(nome);
                    else
                        Cookies[nome] = par.Substring(par.IndexOf('=') + 1);
                }
            }
            return this;
        }
    }
}
