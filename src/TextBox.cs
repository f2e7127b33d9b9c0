/*
 * A composite ASP.NET control that wraps a standard TextBox together with a range validator, a
 * regular-expression validator, the inherited rq validator and caption labels. Most properties
 * pass straight through to the inner edit or a validator, after EnsureChildControls has built the
 * children. Tipo decides which validators are on and what their bounds are. At render time Tipo
 * also picks the client-side keypress and blur scripts for the edit, and OnPreRender first
 * replaces the bounds with MinValue and MaxValue. The edit's server-side TextChanged is raised
 * again as this control's TextChanged, but only when IsValid passes.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace IXTEREN.Navigation {
    [AspNetHostingPermission(SecurityAction.Demand, Level = AspNetHostingPermissionLevel.Minimal)]
    [AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal)]
    [ToolboxData("<{0}:TextBox runat=\"server\"> </{0}:TextBox>")]
    [ValidationProperty("Text")]
    public class TextBox : JDCompositeControl {
        /// <summary>
        /// Static key under which TextChanged handlers are kept in the inherited Events list;
        /// OnTextChanged looks them up with the same key.
        /// </summary>
        private static readonly object EventTextChanged = new object();
        /// <summary>
        /// Range and RegExp are null until CreateChildControls runs, which is why every member that
        /// touches them calls EnsureChildControls first.
        /// </summary>
        internal RangeValidator Range;
        internal RegularExpressionValidator RegExp;
        /// <summary>
        /// Inner input; its ID "CAMPO" is the ControlToValidate target of both validators created
        /// here.
        /// </summary>
        private System.Web.UI.WebControls.TextBox edit;

        [Description("Instância do componente TextBox Visual Studio")]
        [Bindable(true)]
        public System.Web.UI.WebControls.TextBox Edit {
            get {
                EnsureChildControls();
                return edit;
            }
        }

        [Bindable(true)]
        [Description("Expressão regulara para validação")]
        public string RegExpStr {
            get {
                EnsureChildControls();
                return RegExp.ValidationExpression;
            }
            set {
                EnsureChildControls();
                RegExp.ValidationExpression = value;
            }
        }

        /// <summary>
        /// The properties from here through CausesValidation are stored only on the inner edit, not
        /// on this control.
        /// </summary>
        public TextBoxMode TextMode {
            get {
                EnsureChildControls();
                return Edit.TextMode;
            }
            set {
                EnsureChildControls();
                Edit.TextMode = value;
            }
        }

        /// <summary>
        /// The class goes only to the inner input; Render writes the outer table's attributes by
        /// hand and never emits a class.
        /// </summary>
        public override string CssClass {
            get {
                EnsureChildControls();
                return Edit.CssClass;
            }
            set {
                EnsureChildControls();
                Edit.CssClass = value;
            }
        }

        public int Rows {
            get {
                EnsureChildControls();
                return Edit.Rows;
            }
            set {
                EnsureChildControls();
                Edit.Rows = value;
            }
        }

        public int MaxLength {
            get {
                EnsureChildControls();
                return Edit.MaxLength;
            }
            set {
                EnsureChildControls();
                Edit.MaxLength = value;
            }
        }

        public bool AutoPostBack {
            get {
                EnsureChildControls();
                return Edit.AutoPostBack;
            }
            set {
                EnsureChildControls();
                Edit.AutoPostBack = value;
            }
        }

        public bool Wrap {
            get {
                EnsureChildControls();
                return Edit.Wrap;
            }
            set {
                EnsureChildControls();
                Edit.Wrap = value;
            }
        }

        public bool ReadOnly {
            get {
                EnsureChildControls();
                return Edit.ReadOnly;
            }
            set {
                EnsureChildControls();
                Edit.ReadOnly = value;
            }
        }

        public bool CausesValidation {
            get {
                EnsureChildControls();
                return Edit.CausesValidation;
            }
            set {
                EnsureChildControls();
                Edit.CausesValidation = value;
            }
        }

        [DefaultValue(true)]
        [Description("Habilita a validação do componente via JavaScript")]
        public override bool HabilitarValidacaoCliente {
            // The getter reports only rq's setting, while the setter changes all three validators;
            // for DataType.Data, OnPreRender later turns Range's client script off anyway.
            get {
                EnsureChildControls();
                return rq.EnableClientScript;
            }
            set {
                EnsureChildControls();
                Range.EnableClientScript = value;
                RegExp.EnableClientScript = value;
                rq.EnableClientScript = value;
            }
        }

        /// <summary>
        /// The getter returns the base value, but the setter copies the width to edit as well;
        /// RecreateChildControls reapplies it because a rebuilt edit would not carry it.
        /// </summary>
        public override Unit Width {
            get {
                return base.Width;
            }
            set {
                EnsureChildControls();
                base.Width = value;
                edit.Width = value;
            }
        }

        [DefaultValue(2)]
        [Description("Quantidade de casas decimais, somente válido para tipo de dado float")]
        public int QtdeCasas {
            // Falls back to 2 when unset; Text formatting and the Float render scripts use it, and
            // the Tipo setter forces it to 4 for Taxa.
            get {
                if (ViewState["QtdeCasas"] == null)
                    return 2;
                else
                    return (int)ViewState["QtdeCasas"];
            }
            set {
                ViewState["QtdeCasas"] = value;
            }
        }

        [Description("Qual tipo de dado o campo receberá")]
        [DefaultValue("Text")]
        public DataType Tipo {
            get {
                if (ViewState["tipo"] == null)
                    return DataType.Text;
                else
                    return (DataType)ViewState["tipo"];
            }
            // Order matters. RegExp.Enabled is only recomputed here, so an expression assigned
            // through RegExpStr after Tipo stays disabled. One assigned before Tipo stays active
            // for every type, not just Email. Range is enabled only for Float, Integer, Data and
            // Taxa, so the bounds set below for ZeroEsquerda are never checked.
            set {
                EnsureChildControls();
                ViewState["tipo"] = value;
                Range.Enabled = value == DataType.Float || value == DataType.Integer || value == DataType.Data || value == DataType.Taxa;

                if (value == DataType.Email)
                    RegExpStr = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";

                RegExp.Enabled = !string.IsNullOrEmpty(RegExpStr);

                // These bounds are only provisional; OnPreRender assigns them again from MaxValue
                // and MinValue for the same types. Taxa overwrites QtdeCasas, so a QtdeCasas set
                // before Tipo is lost, while one set after Tipo wins.
                switch (value) {
                    case DataType.Float:
                        Range.Type = ValidationDataType.Double;
                        Range.MaximumValue = "999999999999";
                        Range.MinimumValue = "-999999999999";
                        break;
                    case DataType.Integer:
                        Range.Type = ValidationDataType.Integer;
                        Range.MaximumValue = "999999999";
                        Range.MinimumValue = "-999999999";
                        break;
                    case DataType.Taxa:
                        Range.Type = ValidationDataType.Double;
                        Range.MaximumValue = "999999999999";
                        Range.MinimumValue = "-999999999999";
                        QtdeCasas = 4;
                        break;
                    case DataType.Data:
                        Range.Type = ValidationDataType.Date;
                        Range.MaximumValue = "2079-02-02";
                        Range.MinimumValue = "1900-01-01";
                        break;
                    case DataType.ZeroEsquerda:
                        Range.Type = ValidationDataType.Integer;
                        Range.MaximumValue = "999999999";
                        Range.MinimumValue = "-999999999";
                        break;
                }
            }
        }

        [Description("Mascara utilizada para formatação quando tipo mask")]
        [DefaultValue("")]
        public string Mask {
            get {
                // Used only when Tipo is Mask; at render its length becomes the edit's MaxLength.
                EnsureChildControls();
                if (ViewState["mask"] == null)
                    return "";
                else
                    return (string)ViewState["mask"];
            }
            set {
                EnsureChildControls();
                ViewState["mask"] = value;
            }
        }

        [Bindable(true)]
        [Description("Texto do componente edit")]
        public string Text {
            get {
                EnsureChildControls();
                return edit.Text;
            }
            set {
                EnsureChildControls();
                // Only Float is reformatted. With QtdeCasas 3 the format string becomes
                // "{0:0.000}", so "12" is stored as 12, the culture's decimal separator and 000.
                // Text that does not parse, and any other type, is stored unchanged.
                if (Tipo == DataType.Float) {
                    double d;
                    if (double.TryParse(value, out d)) {
                        edit.Text = string.Format("{0:0." + "".PadRight(QtdeCasas, '0') + "}", d);
                    }
                    else {
                        edit.Text = value;
                    }
                }
                else {
                    edit.Text = value;
                }
            }
        }

        [Bindable(true)]
        [Description("Texto no formato ISO8601, somente leitura")]
        public string TextISO8601 {
            get {
                EnsureChildControls();
                // Passes the current Tipo and the raw edit text to
                // ConvDataType.FormatDataTypeToISO, so the result depends on Tipo being set
                // correctly.
                return ConvDataType.FormatDataTypeToISO(Tipo, edit.Text);
            }
        }

        public string ValidationGroup {
            get {
                EnsureChildControls();
                return edit.ValidationGroup;
            }
            set {
                // The group is copied to the edit and all three validators, so a postback for that
                // group validates them together.
                EnsureChildControls();
                edit.ValidationGroup = value;
                if (Range != null)
                    Range.ValidationGroup = value;
                if (rq != null)
                    rq.ValidationGroup = value;
                RegExp.ValidationGroup = value;
            }
        }

        [Category("Action")]
        public event EventHandler TextChanged {
            // The handlers are raised only from edit_TextChanged through OnTextChanged.
            add {
                Events.AddHandler(EventTextChanged, value);
            }
            remove {
                Events.RemoveHandler(EventTextChanged, value);
            }
        }

        [DefaultValue("")]
        [Description("Valor Minimo digitado")]
        public string MinValue {
            get {
                // Empty means OnPreRender uses the type's default minimum; any other string goes
                // to Range.MinimumValue unchanged and must parse under Range.Type.
                if (ViewState["MinValue"] == null)
                    return string.Empty;
                else
                    return (string)ViewState["MinValue"];
            }
            set {
                ViewState["MinValue"] = value;
            }
        }

        [DefaultValue("")]
        [Description("Valor Máximo digitado")]
        public string MaxValue {
            // Empty means the type's default maximum in OnPreRender; like MinValue, it has no
            // effect for Text, Mask, Hora and the other types OnPreRender does not list.
            get {
                if (ViewState["MaxValue"] == null)
                    return string.Empty;
                else
                    return (string)ViewState["MaxValue"];
            }
            set {
                ViewState["MaxValue"] = value;
            }
        }

        public override void Focus() {
            EnsureChildControls();
            Edit.Focus();
        }

        protected void OnTextChanged(EventArgs e) {
            EventHandler handler = (EventHandler)Events[EventTextChanged];

            // Returns quietly when nobody has subscribed.
            if (handler == null)
                return;

            handler(this, e);
        }

        private void edit_TextChanged(object sender, EventArgs e) {
            // Validates on the server first and drops the event when any check fails, so
            // subscribers only see text that passed.
            if (!IsValid())
                return;

            OnTextChanged(EventArgs.Empty);
        }

        protected override void OnCaptionChanger(string caption) {
            base.OnCaptionChanger(caption);
            // The validators show "*" inline as their Text, while ErrorMessage, which names the
            // caption, is the text a validation summary would list.
            Range.ErrorMessage = "Conteúdo não é válido para o campo " + Caption;
            RegExp.ErrorMessage = "Conteúdo não é válido para o campo " + Caption;
        }

        protected override void RecreateChildControls() {
            // The base rebuild replaces edit, so the current Width is copied onto the new
            // instance.
            base.RecreateChildControls();
            EnsureChildControls();
            edit.Width = Width;
        }

        protected override void CreateChildControls() {
            base.CreateChildControls();

            // Edit is created first so its ID exists before the validators point ControlToValidate
            // at it. Its onkeydown and onfocus hooks are attached to every instance, whatever Tipo
            // is.
            edit = new System.Web.UI.WebControls.TextBox();
            edit.TextChanged += edit_TextChanged;
            edit.ID = "CAMPO";
            edit.Attributes.Add("onkeydown", "SkipTab(event);");
            edit.Attributes.Add("onfocus", "chpsq(this);");

            Range = new RangeValidator();
            Range.Text = "*";
            Range.SetFocusOnError = true;
            Range.ControlToValidate = edit.ID;
            Range.ID = "RV";
            // Both validators start disabled; only the Tipo setter turns them on.
            Range.Enabled = false;

            RegExp = new RegularExpressionValidator();
            RegExp.Text = "*";
            RegExp.SetFocusOnError = true;
            RegExp.ControlToValidate = edit.ID;
            RegExp.ID = "EV";
            RegExp.Enabled = false;

            Controls.Add(Range);
            Controls.Add(RegExp);
            Controls.Add(edit);
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void Render(HtmlTextWriter writer) {
            writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);

            if (!Enabled)
                writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");

            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            writer.RenderBeginTag(HtmlTextWriterTag.Td);

            if (ShowCaption) {
                // The labels follow the control's Enabled state, and only those still Visible
                // after MarcarVisivelLabels are rendered.
                MarcarVisivelLabels();
                lb.Enabled = Enabled;
                lk.Enabled = Enabled;
                lbb.Enabled = Enabled;

                if (lb.Visible)
                    lb.RenderControl(writer);

                if (lk.Visible)
                    lk.RenderControl(writer);

                if (lbb.Visible)
                    lbb.RenderControl(writer);
            }

            // Disabled validators produce no markup.
            if (rq.Enabled)
                rq.RenderControl(writer);

            if (Range.Enabled)
                Range.RenderControl(writer);

            if (RegExp.Enabled)
                RegExp.RenderControl(writer);

            writer.RenderEndTag();

            if (ShowCaption) {
                writer.RenderEndTag();
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                writer.AddAttribute(HtmlTextWriterAttribute.Colspan, "2");
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
            }
            else
                writer.RenderBeginTag(HtmlTextWriterTag.Td);

            // The scripts are chosen by Tipo at render time. Float passes QtdeCasas and MaxLength
            // into its scripts. Taxa always passes 4, whatever QtdeCasas holds. Data and Hora
            // force MaxLength to 10 and 5, the lengths of "99/99/9999" and "99:99". Text and Email
            // get no script.
            switch (Tipo) {
                case DataType.Float:
                    edit.Attributes.Add("onkeypress", "FormataFloat(this, event, " + QtdeCasas.ToString() + ", " + MaxLength.ToString() + " );");
                    edit.Attributes.Add("onblur", "event.srcElement.value = FormataNumero(L_OnlyNrAux(event.srcElement.value, ','), " + QtdeCasas.ToString() + ", " + MaxLength.ToString() + " );");
                    break;
                case DataType.Integer:
                    edit.Attributes.Add("onkeypress", "FormataNumber(this, event);");
                    edit.Attributes.Add("onblur", "event.srcElement.value = L_OnlyNr(event.srcElement.value);");
                    break;
                case DataType.Taxa:
                    edit.Attributes.Add("onkeypress", "FormataFloat(this, event, 4, " + MaxLength.ToString() + " );");
                    edit.Attributes.Add("onblur", "event.srcElement.value = FormataNumero(L_OnlyNrAux(event.srcElement.value, ','), 4, " + MaxLength.ToString() + " );");
                    break;
                case DataType.Data:
                    edit.Attributes.Add("onkeypress", "FormataMask(this, event,\"99/99/9999\");");
                    edit.MaxLength = 10;
                    edit.Attributes.Add("onblur", "event.srcElement.value = L_OnlyNrDT(event.srcElement.value);");
                    break;
                case DataType.UperCase:
                    edit.Attributes.Add("onkeypress", "FormataUpperCase(this, event);");
                    break;
                case DataType.Mask:
                    edit.Attributes.Add("onkeypress", "FormataMask(this, event,\"" + Mask + "\");");

                    // These two masks hold 11 and 14 nines, which is the digit count passed to
                    // L_StrToStrZ; the value runs through it and L_OnlyNr before AplicaMask. Any
                    // other mask goes to AplicaMask directly.
                    if (Mask == "999.999.999-99")
                        edit.Attributes.Add("onblur", "event.srcElement.value = AplicaMask(L_StrToStrZ(L_OnlyNr(event.srcElement.value), 11), \"" + Mask + "\");");
                    else if (Mask == "99.999.999/9999-99")
                        edit.Attributes.Add("onblur", "event.srcElement.value = AplicaMask(L_StrToStrZ(L_OnlyNr(event.srcElement.value), 14), \"" + Mask + "\");");
                    else
                        edit.Attributes.Add("onblur", "event.srcElement.value = AplicaMask(event.srcElement.value, \"" + Mask + "\");");

                    // The limit includes the punctuation: "999.999.999-99" allows 14 characters
                    // for its 11 digits.
                    edit.MaxLength = Mask.Length;
                    break;
                case DataType.ZeroEsquerda:
                    edit.Attributes.Add("onkeypress", "FormataNumber(this, event)");
                    // Uses the edit's current MaxLength, so it reflects the MaxLength property, or
                    // whatever an earlier case set, and is 0 if none was set.
                    edit.Attributes.Add("onblur", "event.srcElement.value = L_StrToStrZ(L_OnlyNr(event.srcElement.value), " + edit.MaxLength.ToString() + ");");
                    break;
                case DataType.Hora:
                    edit.MaxLength = 5;
                    edit.Attributes.Add("onkeypress", "FormataMask(this, event, \"99:99\");");
                    edit.Attributes.Add("onblur", "event.srcElement.value = FormataHora(event.srcElement.value, \"99:99\");");
                    break;
            }

            edit.RenderControl(writer);
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.RenderEndTag();
        }

        /// <summary>
        /// Runs each enabled validator, then combines all three results with the non-short-circuit
        /// &amp;. A disabled validator is not run and keeps its current IsValid, which is true
        /// unless something set it otherwise.
        /// </summary>
        public bool IsValid() {
            if (Range.Enabled)
                Range.Validate();

            if (rq.Enabled)
                rq.Validate();

            if (RegExp.Enabled)
                RegExp.Validate();

            return Range.IsValid & rq.IsValid & RegExp.IsValid;
        }

        protected override void OnPreRender(EventArgs e) {
            // Runs before base.OnPreRender, and ASP.NET pre-renders child validators after their
            // parent, so they see these bounds. For Taxa the empty-value fallback here is the
            // nine-digit range, not the twelve-digit one from the Tipo setter. Data turns Range's
            // client script off on every request, overriding HabilitarValidacaoCliente, so date
            // bounds are checked only on the server.
            switch (Tipo) {
                case DataType.Float:
                    Range.MaximumValue = MaxValue == string.Empty ? "999999999999" : MaxValue;
                    Range.MinimumValue = MinValue == string.Empty ? "-999999999999" : MinValue;
                    break;
                case DataType.Integer:
                    Range.MaximumValue = MaxValue == string.Empty ? "999999999" : MaxValue;
                    Range.MinimumValue = MinValue == string.Empty ? "-999999999" : MinValue;
                    break;
                case DataType.Taxa:
                    Range.MaximumValue = MaxValue == string.Empty ? "999999999" : MaxValue;
                    Range.MinimumValue = MinValue == string.Empty ? "-999999999" : MinValue;
                    break;
                case DataType.Data:
                    Range.MaximumValue = MaxValue == string.Empty ? "2079-02-02" : MaxValue;
                    Range.MinimumValue = MinValue == string.Empty ? "1900-01-01" : MinValue;
                    Range.EnableClientScript = false;
                    break;
                case DataType.ZeroEsquerda:
                    Range.MaximumValue = MaxValue == string.Empty ? "999999999" : MaxValue;
                    Range.MinimumValue = MinValue == string.Empty ? "-999999999" : MinValue;
                    break;
            }

            base.OnPreRender(e);
        }
    }
}
