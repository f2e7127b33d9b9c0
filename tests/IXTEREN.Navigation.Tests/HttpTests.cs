/*
 * Runs WebUtil.HttpPost and ApiIxterenHeaderHandler against a one-shot HttpListener on loopback.
 * The listener echoes back, as the task's result, the method, the X-Api-Key header, the content
 * type and the body it received. Each test then compares what the client returned and what the
 * server saw.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using IXTEREN.Navigation.Handlers;
using TELVOVIO.WEB;
using Xunit;

namespace IXTEREN.Navigation.Tests
{
    public class HttpTests
    {
        public HttpTests()
        {
            Configuracao.Carregar();
        }

        /// <summary>
        /// Answers one request on 127.0.0.1 with the method, the X-Api-Key header and the body it received
        /// </summary>
        private static Task<string> Ouvir(out string pUrl)
        {
            // Port 0 lets the system choose a free port; the TcpListener is stopped at once so the
            // HttpListener can take it.
            var porta = new TcpListener(IPAddress.Loopback, 0);
            porta.Start();
            pUrl = "http://127.0.0.1:" + ((IPEndPoint)porta.LocalEndpoint).Port + "/";
            porta.Stop();
            var ouvinte = new HttpListener();
            ouvinte.Prefixes.Add(pUrl);
            ouvinte.Start();
            return Task.Run(() =>
            {
                // Blocks for exactly one request; a second request would find no listener.
                var contexto = ouvinte.GetContext();
                string recebido = contexto.Request.HttpMethod + " " + contexto.Request.Headers["X-Api-Key"] + " " + contexto.Request.ContentType + " " +
                                  new StreamReader(contexto.Request.InputStream).ReadToEnd();
                // The spaces and newline around the text check that callers trim the body.
                byte[] resposta = System.Text.Encoding.ASCII.GetBytes("  resposta  \n");
                contexto.Response.KeepAlive = false; // else Mono's Stop answers again on the kept connection
                contexto.Response.ContentLength64 = resposta.Length;
                contexto.Response.OutputStream.Write(resposta, 0, resposta.Length);
                contexto.Response.Close();
                ouvinte.Stop();
                return recebido;
            });
        }

        [Fact]
        public void HttpPostEnviaOFormularioComOCabecalhoEDevolveOCorpoAparado()
        {
            var recebido = Ouvir(out string url);

            // The header is passed as one "Name: value" string, and the returned body must arrive
            // already trimmed.
            Assert.Equal("resposta", WebUtil.HttpPost(url, "a=1&b=2", "X-Api-Key: segredo"));
            // Result waits for the server task, so the assert sees the request as it arrived.
            Assert.Equal("POST segredo application/x-www-form-urlencoded a=1&b=2", recebido.Result);
        }

        [Fact]
        public void ApiIxterenHeaderHandlerPoeAChaveEmCadaPedido()
        {
            var recebido = Ouvir(out string url);

            // Only the handler adds the key; the client itself sets no headers.
            using (var cliente = new HttpClient(ApiIxterenHeaderHandler.Create("chave-api")))
                Assert.Equal("resposta", cliente.GetStringAsync(url).Result.Trim());
            Assert.StartsWith("GET chave-api", recebido.Result);
        }
    }
}
