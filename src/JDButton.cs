/*
 * Button that routes its click through the client function FazPostBack. While the button is
 * enabled, rendering sets onclick to pass FazPostBack the control, a callback that performs the
 * standard postback, the CausesValidation flag as true or false, and the validation group quoted,
 * or null. It also registers a single startup call to RegistrarAjaxPostBack.
 */
using System;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace IXTEREN.Navigation {
    [ToolboxData("<{0}:JDButton runat=\"server\"> </{0}:JDButton>")]
    [AspNetHostingPermission(SecurityAction.Demand, Level = AspNetHostingPermissionLevel.Minimal)]
    [AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal)]
    public class JDButton: Button {
        protected override void OnPreRender(EventArgs e) {
            base.OnPreRender(e);
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "IniAjax", "RegistrarAjaxPostBack();", true);
        }

        protected override void Render(HtmlTextWriter writer) {
            if(this.Enabled) {
                PostBackOptions po = this.GetPostBackOptions();
                // Example: validation group G1 becomes 'G1' in the script and an empty group
                // becomes null. The onclick returns whatever FazPostBack returns.
                this.Attributes["onclick"] = "return FazPostBack(this, function(){ " +
                      this.Page.ClientScript.GetPostBackEventReference(this, null) + "; }, " + this.CausesValidation.ToString().ToLower() + ", " + (string.IsNullOrEmpty(po.ValidationGroup) ? "null" : ("'" + po.ValidationGroup + "'")) + ");";
            }
            base.Render(writer);
        }
    }
}
