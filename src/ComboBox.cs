/*
 * Wraps a DropDownList in a borderless HTML table. It passes selection, text, validation and
 * postback settings through to that inner list, and re-raises the list's SelectedIndexChanged and
 * TextChanged as this control's own events. The inner list is built lazily in CreateChildControls,
 * so the DropDownList property and the setters that call EnsureChildControls create it before use.
 * Render puts captions and rq, which come from the base class, in a first cell. It then places the
 * list beside that cell or in a new row below it, depending on ShowCaption.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Security.Cryptography;
using System.Net.NetworkInformation;

namespace IXTEREN.Navigation
{
    /// <summary>
    /// Instância do componente combo no Visual Studio
    /// </summary>
    [ToolboxData("<{0}:ComboBox runat=\"server\"> </{0}:ComboBox>"), ValidationProperty("SelectedItem")]
    [AspNetHostingPermission(SecurityAction.Demand, Level = AspNetHostingPermissionLevel.Minimal), AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal)]
    public class ComboBox : JDCompositeControl
    {
        /// <summary>
        /// Acontecimento quando houver a seleção de um item na lista
        /// </summary>
        [Category("Action")]
        public event EventHandler SelectedIndexChanged
        {
            add
            {
                // Handlers are kept in the Events list under the EventSelectedIndexChanged key,
                // and OnSelectedIndexChanged reads them back with the same key.
                Events.AddHandler(EventSelectedIndexChanged, value);
            }
            remove
            {
                Events.RemoveHandler(EventSelectedIndexChanged, value);
            }
        }
        /// <summary>
        /// Acontecimento quando houver a alteração do texto
        /// </summary>
        [Category("Action")]
        public event EventHandler TextChanged
        {
            add
            {
                Events.AddHandler(EventTextChanged, value);
            }
            remove
            {
                Events.RemoveHandler(EventTextChanged, value);
            }
        }
        /// <summary>
        /// These static keys identify the two events inside each instance's Events list; as
        /// distinct objects they keep the selection and text handlers apart.
        /// </summary>
        private static readonly object EventSelectedIndexChanged = new object();
        private static readonly object EventTextChanged = new object();
        /// <summary>
        /// Método chamado após a mudança de indice da seleção
        /// </summary>
        /// <param name="e">Argumentos modificados</param>
        protected void OnSelectedIndexChanged(EventArgs e)
        {
            // Reads the combined delegate stored under the key; the lookup gives null when nobody
            // subscribed, which the check below handles.
            EventHandler handler = (EventHandler)Events[EventSelectedIndexChanged];

            if (handler != null)
            {
                handler(this, e);
            }
        }
        /// <summary>
        /// Wired to the inner list in CreateChildControls; it re-raises the change with this
        /// ComboBox as sender and empty arguments, so subscribers never receive the DropDownList or
        /// its original arguments.
        /// </summary>
        void Combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnSelectedIndexChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Método chamado após a mudança do texto
        /// </summary>
        /// <param name="e">Argumentos modificados</param>
        protected void OnTextChanged(EventArgs e)
        {
            EventHandler handler = (EventHandler)Events[EventTextChanged];

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Does the same forwarding as Combo_SelectedIndexChanged, for the inner list's
        /// TextChanged.
        /// </summary>
        void edit_TextChanged(object sender, EventArgs e)
        {
            OnTextChanged(EventArgs.Empty);
        }

        DropDownList dropdownList;
        /// <summary>
        /// Instância do componente DropDownList
        /// </summary>
        [Description("Instância do componente TextBox Visual Studio")]
        public DropDownList DropDownList
        {
            get
            {
                // Creates the child controls on first access, so callers can reach the list before
                // the page builds the control tree.
                EnsureChildControls();
                return dropdownList;
            }
        }
        /// <summary>
        /// definição do parâmetro ValidationGroup
        /// </summary>
        [DefaultValue("")]
        [Themeable(false)]
        public virtual string ValidationGroup
        {
            get
            {
                EnsureChildControls();
                return DropDownList.ValidationGroup;
            }
            set
            {
                EnsureChildControls();
                DropDownList.ValidationGroup = value;
                // rq comes from the base class and may still be null at this point; the group is
                // copied to it only when it exists.
                if (this.rq != null)
                {
                    this.rq.ValidationGroup = value;
                }
            }
        }
        /// <summary>
        /// definição do parâmetro Text
        /// </summary>
        [Browsable(false)]
        [Themeable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("")]
        public virtual string Text
        {
            get
            {
                // Goes through the DropDownList property rather than the field, so the list is
                // created first; the other pass-through properties below work the same way.
                return DropDownList.Text;
            }
            set
            {
                DropDownList.Text = value;

            }
        }
        /// <summary>
        /// definição do parâmetro CausesValidation
        /// </summary>
        [DefaultValue(false)]
        [Themeable(false)]
        public virtual bool CausesValidation
        {
            get
            {
                return DropDownList.CausesValidation;
            }
            set
            {
                DropDownList.CausesValidation = value;
            }
        }
        /// <summary>
        /// definição do parâmetro AutoPostBack
        /// </summary>
        [DefaultValue(false)]
        [Themeable(false)]
        public virtual bool AutoPostBack
        {
            get
            {
                return DropDownList.AutoPostBack;
            }
            set
            {
                DropDownList.AutoPostBack = value;

            }
        }
        /// <summary>
        /// Definição do parâmetro SelectedItem
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("")]
        public ListItem SelectedItem
        {
            get
            {
                // Can be null when the inner list has no selection; the class-level
                // ValidationProperty attribute points validators at this property.
                return DropDownList.SelectedItem;
            }
        }
        /// <summary>
        /// Definição do parâmetro SelectedValue
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("")]
        [Themeable(false)]
        public string SelectedValue
        {
            get
            {
                return DropDownList.SelectedValue;
            }
            set
            {
                DropDownList.SelectedValue = value;
            }
        }
        /// <summary>
        /// Definição da proiedade Width(Largura) do campo
        /// </summary> 
        public override Unit Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                // The base value is stored before EnsureChildControls because, if that call
                // creates the list, CreateChildControls copies this.Width into it; the next line
                // sets it again for a list that already existed.
                base.Width = value;
                EnsureChildControls();
                dropdownList.Width = value;
            }
        }

        /// <summary>
        /// Criação dos controle que vão formar o campo
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            dropdownList = new DropDownList();
            dropdownList.Width = this.Width;
            // A fixed ID gives the list the same UniqueID on every request, so its posted value is
            // matched back to it on postback.
            dropdownList.ID = "CAMPO";
            // Adds a client-side onkeydown handler that calls SkipTab with the key event, so that
            // function must be available to the page's script.
            dropdownList.Attributes.Add("onkeydown", "SkipTab(event);");
            // These two subscriptions connect the list's server events to the pass-through
            // handlers above; without them the ComboBox events would never fire.
            dropdownList.TextChanged += new EventHandler(edit_TextChanged);
            dropdownList.SelectedIndexChanged += new EventHandler(Combo_SelectedIndexChanged);
            Controls.Add(dropdownList);
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void Render(HtmlTextWriter writer)
        {
            // Queued attributes apply to the next tag that is opened, which is the outer table
            // here; its id is this control's ClientID.
            writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
            // The disabled state is marked on the whole table and also copied to each caption
            // control below.
            if (!this.Enabled)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            // MarcarVisivelLabels runs before the Visible checks, and each of lb, lk and lbb is
            // rendered only if it is visible after that call.
            if (ShowCaption)
            {
                MarcarVisivelLabels();
                lb.Enabled = this.Enabled;
                lk.Enabled = this.Enabled;
                lbb.Enabled = this.Enabled;

                if (lb.Visible)
                {
                    lb.RenderControl(writer);
                }
                if (lk.Visible)
                {
                    lk.RenderControl(writer);
                }
                if (lbb.Visible)
                {
                    lbb.RenderControl(writer);
                }
            }
            // rq is rendered in the first cell only while Enabled is true; it must exist by now,
            // because Render reads it without a null check.
            if (rq.Enabled)
            {
                rq.RenderControl(writer);
            }
            writer.RenderEndTag();
            // With captions shown, the first row is closed and the list goes into a new row whose
            // cell spans two columns; without captions, the list sits in a second cell beside the
            // first.
            if (ShowCaption)
            {
                writer.RenderEndTag();
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                writer.AddAttribute(HtmlTextWriterAttribute.Colspan, "2");
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
            }
            else
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
            }
            dropdownList.RenderControl(writer);
            // These three closes end the list's cell, the current row and the table; both branches
            // above leave exactly one cell open, so the count matches in either case.
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.RenderEndTag();
        }

    }

}
