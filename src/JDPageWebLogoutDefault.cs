/*
 * Page that, after the base load, redirects to `AC.UI.LOGOUT.aspx`.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace IXTEREN.Navigation
{
    public class JDPageWebLogoutDefault : JDPageWeb
    {
        /// <summary>
        /// True when `SAIRBASEPILHA` converts to true or when any `URLRETORNOTOKEN` value is
        /// present.
        /// </summary>
        private bool SaidaPorToken
        {
            get
            {
                return (Session["AppWeb.SAIRBASEPILHA"] != null
                        && Convert.ToBoolean(Session["AppWeb.SAIRBASEPILHA"])) ||
                        Session["AppWeb.URLRETORNOTOKEN"] != null;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            JDNavegWeb.Redirecionar("AC.UI.LOGOUT.aspx");
        }
    }
}
