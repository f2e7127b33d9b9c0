/*
 * Logout page whose `ProcessoPosConfirmacao` override clears the session and the custom
 * authentication, runs the overridable `Sair` hook, and then opens the external menu URL with
 * token. It falls back to the internal login screen when no menu URL is configured or when the
 * redirect throws.
 */
using System;
using System.Net.Mime;
using System.Web;
using System.Web.UI;
using IXTEREN.Token;
using IXTEREN.Token.Infraestrutura;
using NLog;

namespace IXTEREN.Navigation
{
    public class JDPageWebLogout : JDPageWeb
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ProcessarConfirmacao();
        }

        #region Virtuais e passíveis de implementação

        /// <summary>
        /// Empty by default; it runs after `Session.RemoveAll`, so an override no longer finds
        /// session values.
        /// </summary>
        public virtual void Sair()
        {}

        #endregion

        public override void ProcessoPosConfirmacao()
        {
            Session["AppWeb.UsuarioAutenticado"] = null;
            Session["UsuarioLogado"] = null;
            JDCustomAuthentication.SignOut();
            Session.RemoveAll();
            Session.Abandon();

            Sair();

            // Only the presence of `UrlAppMenu` decides the branch; the page actually opened is
            // `UrlAppMenuComToken`.
            string auxUrl = JDNavegWeb.UrlAppMenu;
            if (string.IsNullOrWhiteSpace(auxUrl))
            {
                _logger.Warn("URL do menu externo não configurada. Redirecionando para a tela de login interna.");
                JDNavegWeb.AbrirTela(JDNavegWeb.UrlLogin, false);
                return;
            }

            try
            {
                _logger.Trace("Redirecionando para o menu externo: {UrlMenu}", auxUrl);
                JDNavegWeb.AbrirTela(JDNavegWeb.UrlAppMenuComToken, false);
            }
            catch (Exception ex) when (!(ex is System.Threading.ThreadAbortException))
            {
                _logger.Error(ex, "Erro ao redirecionar para o menu externo. Redirecionando para a tela de login interna. - {Message}", ex.Message);
                JDNavegWeb.AbrirTela(JDNavegWeb.UrlLogin, false);
            }
        }
    }
}
