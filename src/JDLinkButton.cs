/*
 * Link button that posts back through the client function FazPostBack. While the button is
 * enabled, rendering sets onclick to pass FazPostBack the control, a callback holding the standard
 * postback call, the CausesValidation flag and the validation group (or null). It also sets href
 * to a no-op and registers one startup call to RegistrarAjaxPostBack per page.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace IXTEREN.Navigation
{
    public class JDLinkButton: LinkButton
    {
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Registration is keyed by this type and "IniAjax", so many buttons on a page still
            // add the startup call only once.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "IniAjax", "RegistrarAjaxPostBack();", true);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (this.Enabled)
            {
                PostBackOptions po = this.GetPostBackOptions();
                this.Attributes["onclick"] = "return FazPostBack(this, function(){ " +
                    this.Page.ClientScript.GetPostBackEventReference(this, null) + "; }, " + this.CausesValidation.ToString().ToLower() + ", " + (string.IsNullOrEmpty(po.ValidationGroup) ? "null" : ("'" + po.ValidationGroup + "'")) + ");";
                this.Attributes["href"] = "javascript:void(0);";
            }

            base.Render(writer);
        }
    }
}
