/*
 * Site map provider built on the XML provider. Its access hook, PossuiAcessoRotina, grants every
 * system, routine and action by returning true, and it is virtual so subclasses can override it. A
 * helper splits a key on underscores into system, routine and action, then replaces the system
 * with the session's AppWeb.SistemaAtual when that value is set and not empty.
 */
using System;
using System.Web;
using System.Web.Security;
namespace IXTEREN.Navigation {
    public class SiteMapSeg : XmlSiteMapProvider {
        protected virtual bool PossuiAcessoRotina(string pSistema, string pRotina, string pAcao) {
            return true;
        }

        public override bool IsAccessibleToUser(HttpContext context, SiteMapNode node) {
            if (!SecurityTrimmingEnabled || node.Roles == null || node.Roles.Count == 0)
                return true;

            foreach (string role in node.Roles) {
                string sistema, rotina, acao;
                QuebraRoler(role, out sistema, out rotina, out acao);
                if (PossuiAcessoRotina(sistema, rotina, acao))
                    return true;
            }
            return false;
        }

        private void QuebraRoler(string pKey, out string pSistema, out string pRotina, out string pAcao) {
            pSistema = String.Empty;
            pRotina = String.Empty;
            pAcao = String.Empty;

            // Example: "FIN_PAG_INC" gives FIN, PAG and INC; "FIN" gives FIN and two empty
            // strings. Any parts beyond the third are ignored.
            var partes = pKey.Split('_');

            if (partes.Length > 0)
                pSistema = partes[0];

            if (partes.Length > 1)
                pRotina = partes[1];

            if (partes.Length > 2)
                pAcao = partes[2];

            if (HttpContext.Current == null || HttpContext.Current.Session == null ||
                HttpContext.Current.Session["AppWeb.SistemaAtual"] == null ||
                HttpContext.Current.Session["AppWeb.SistemaAtual"].Equals(string.Empty))
                return;

            pSistema = HttpContext.Current.Session["AppWeb.SistemaAtual"].ToString();
        }
    }
}
