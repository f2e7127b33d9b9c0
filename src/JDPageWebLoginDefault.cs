/*
 * Base page that, after the normal page load, looks in the request parameters for an
 * external-access token. It continues only when `tokentp` equals "bpotoken" (ignoring case) and
 * `Token.ValidarToken` accepts the token; the user name taken from the token's layout is then
 * passed to the subclass's `ValidaEntrada`. Any exception from validation or from `ValidaEntrada`
 * clears the session and the custom authentication, then surfaces as `InvalidOperationException`.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using IXTEREN.Token;
using IXTEREN.Token.Infraestrutura;
using NLog;

namespace IXTEREN.Navigation
{
    public abstract class JDPageWebLoginDefault : JDPageWeb
    {
        /// <summary>
        /// Instance logger, visible to subclasses so their `ValidaEntrada` can log to the same
        /// class logger.
        /// </summary>
        protected ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Hook that receives the user name read from a validated token; it runs inside the try
        /// block, so its exceptions also trigger the session teardown.
        /// </summary>
        protected abstract void ValidaEntrada(string pUsuario);

        protected override void OnLoad(EventArgs e)
        {
            // The base load runs first, so any setup it does is already in place when the token is
            // examined.
            base.OnLoad(e);

            ProcessarAcessoExterno();
        }

        private void ProcessarAcessoExterno()
        {
            _logger.Info("Iniciando processamento de token de acesso externo");

            NameValueCollection auxParam = System.Web.HttpContext.Current.Request.Params;
            if (auxParam["tokentp"] == null)
            {
                _logger.Warn("Parâmetro 'tokentp' não encontrado na requisição. Encerrando processamento de token de acesso externo.");
                return;
            }

            string auxTpToken = Convert.ToString(auxParam["tokentp"]);
            if (string.IsNullOrEmpty(auxTpToken) || auxTpToken.ToLower() != "bpotoken")
            {
                _logger.Warn("Parâmetro 'tokentp' inválido. Encerrando processamento de token de acesso externo.");
                return;
            }

            string auxToken = Convert.ToString(auxParam["token"]);
            LayoutToken auxLayout = new LayoutToken();

            // Query-string decoding turns '+' into a space, so spaces are turned back into '+'
            // before validation; a missing token stays null.
            auxToken = auxToken?.Replace(' ', '+');

            try
            {
                // A false result just ends processing with no logout, unlike an exception.
                if (Token.Token.ValidarToken(auxToken, ref auxLayout, true))
                {
                    _logger.Info("Token de acesso externo validado com sucesso. Iniciando login do usuário '{Usuario}'", auxLayout.Usuario);

                    ValidaEntrada(auxLayout.Usuario);
                }
            }
            catch (Exception _ex) when (!(_ex is System.Threading.ThreadAbortException))
            {
                _logger.Error(_ex, "Token inválido - {Message}", _ex.Message);

                // Clearing both keys before RemoveAll and Abandon means later code in this request
                // sees no authenticated user even before the session ends.
                Session["AppWeb.UsuarioAutenticado"] = null;
                Session["UsuarioLogado"] = null;
                JDCustomAuthentication.SignOut();
                Session.RemoveAll();
                Session.Abandon();
                throw new InvalidOperationException("Token inválido");
            }
        }
    }
}
