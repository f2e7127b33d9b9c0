/*
 * Base composite control that draws a field caption as a label, a hyperlink or a postback link
 * button, plus a required-field validator. CreateChildControls builds the four children. Most
 * property setters call EnsureChildControls first so the children exist, then push their values
 * into them. MarcarVisivelLabels picks which caption child is visible from ShowCaption,
 * CaptionAsLink and NavigateUrl, which are kept in ViewState; the setters call it, and it runs again
 * when attributes render.
 * The validator starts disabled until Obrigatorio turns it on, and its message is rebuilt from
 * MensagemObrigatoria and the caption.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web;
using System.Security.Permissions;

namespace IXTEREN.Navigation {
    public class JDCompositeControl : CompositeControl {
        /// <summary>
        /// These four children are null until CreateChildControls runs.
        /// </summary>
        internal RequiredFieldValidator rq;
        internal LinkButton lbb;
        internal Label lb;
        internal HyperLink lk;

        private bool obrigatorio;
        private string mensagemobrigatoria;

        [DefaultValue(false)]
        [Description("Indica se o preenchimento do campo será obrigatório")]
        public bool Obrigatorio {
            get { return obrigatorio; }
            set {
                EnsureChildControls();
                obrigatorio = value;
                // Enables the validator only while the field is required.
                rq.Enabled = Obrigatorio;
            }
        }

        [DefaultValue("")]
        [Description("Mensagem informando sobre a obrigatoriedade de um campo")]
        public string MensagemObrigatoria {
            get { return mensagemobrigatoria; }
            set {
                EnsureChildControls();
                mensagemobrigatoria = value;
                // The message is a format string whose {0} is the caption. Example: "Informe {0}"
                // with caption Nome gives "Informe Nome".
                OnCaptionChanger(Caption);
            }
        }

        #region Visual
        [Description("Descrição do campo que vai aparecer como título superior do campo.")]

        [DefaultValue("")]
        public string Caption {
            get {
                EnsureChildControls();
                return lb.Text;
            }
            set {
                EnsureChildControls();
                // All three caption children get the same text, so whichever one is visible shows
                // it.
                lbb.Text = value;
                lk.Text = value;
                lb.Text = value;
                OnCaptionChanger(value);
            }
        }

        public HyperLink HyperLnk {
            // Calls EnsureChildControls so callers always receive a built child.
            get { EnsureChildControls(); return lk; }
        }

        public LinkButton LinkBB {
            get { EnsureChildControls(); return lbb; }
        }

        [DefaultValue(true)]
        public bool ShowCaption {
            get {
                if (ViewState["ShowCaption"] == null)
                    return true;
                else
                    return (bool)ViewState["ShowCaption"];
            }
            set {
                EnsureChildControls();
                ViewState["ShowCaption"] = value;
                MarcarVisivelLabels();
            }
        }

        [Category("Link")]
        [DefaultValue(false)]
        public bool CaptionAsLink {
            get { return Convert.ToBoolean(ViewState["CaptionAsLink"]); }
            set {
                EnsureChildControls();
                ViewState["CaptionAsLink"] = value;
                MarcarVisivelLabels();
            }
        }

        [Category("Link")]
        [UrlProperty()]
        [Editor("System.Web.UI.Design.UrlEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        [DefaultValue("")]
        [Bindable(true)]
        [Description("Indica que o caption será substituido por um link")]
        public string NavigateUrl {
            get {
                if (ViewState["NavigateUrl"] == null)
                    return "";
                else
                    return (string)ViewState["NavigateUrl"];
            }
            set {
                EnsureChildControls();
                ViewState["NavigateUrl"] = value;
                lk.NavigateUrl = NavigateUrl;
                MarcarVisivelLabels();
            }
        }

        [Category("Link")]
        [DefaultValue("")]
        [TypeConverter(typeof(TargetConverter))]
        public string Target {
            get {
                EnsureChildControls();
                return lk.Target;
            }
            set {
                EnsureChildControls();
                lk.Target = value;
            }
        }

        internal void MarcarVisivelLabels() {
            // Result: with ShowCaption off nothing shows; not a link shows the label; a link with
            // a URL shows the hyperlink; a link without a URL shows the link button.
            lb.Visible = ShowCaption && !CaptionAsLink;
            lk.Visible = ShowCaption && CaptionAsLink && !string.IsNullOrEmpty(NavigateUrl);
            lbb.Visible = ShowCaption && CaptionAsLink && string.IsNullOrEmpty(NavigateUrl);
        }

        [Description("Habilita a validação do componente via JavaScript")]
        [DefaultValue(true)]
        public virtual bool HabilitarValidacaoCliente {
            get { EnsureChildControls(); return rq.EnableClientScript; }
            set {
                EnsureChildControls();
                rq.EnableClientScript = value;
            }
        }
        #endregion

        #region Eventos


        /// <summary>
        /// Static key under which BtnLink handlers are stored in the Events list.
        /// </summary>
        private static readonly object EventBtnLink = new object();

        [Category("Action")]
        public event EventHandler BtnLink {
            add { Events.AddHandler(EventBtnLink, value); }
            remove { Events.RemoveHandler(EventBtnLink, value); }
        }
        #endregion
        #region Métodos Virtuais

        protected virtual void OnCaptionChanger(string caption) {
            // A null message gives a default text naming the field. An empty string is not null,
            // so it formats to an empty message.
            if (mensagemobrigatoria == null)
                rq.ErrorMessage = String.Format("Campo {0} é obrigatório", caption);
            else
                rq.ErrorMessage = String.Format(mensagemobrigatoria, caption);
        }


        protected virtual void OnBtnLink(EventArgs e) {
            var handler = (EventHandler)Events[EventBtnLink];
            // Returns when no handler is attached to BtnLink.
            if (handler == null) return;
            handler(this, e);
        }
        #endregion

        #region Eventos de intercepção
        /// <summary>
        /// Wired to the link button's Click in CreateChildControls; it raises BtnLink with
        /// EventArgs.Empty.
        /// </summary>
        protected virtual void OnBtnLink_Click(object sender, EventArgs e) {
            OnBtnLink(EventArgs.Empty);
        }
        #endregion

        #region Propriedades Permanentes da classe
        protected override void AddAttributesToRender(HtmlTextWriter writer) {
            // Recomputes visibility just before rendering, so changes made through any route take
            // effect.
            MarcarVisivelLabels();
            base.AddAttributesToRender(writer);
        }

        protected override void CreateChildControls() {
            // Clearing first keeps a rebuild from adding duplicate children.
            Controls.Clear();

            lk = new HyperLink();
            lk.ID = "L_HY";
            Controls.Add(lk);

            lbb = new LinkButton();
            lbb.ID = "L_BB";
            lbb.Click += OnBtnLink_Click;
            Controls.Add(lbb);

            lb = new Label();
            lb.ID = "L";
            // Caption reads this new label, so the label starts with empty text.
            lb.Text = Caption;
            Controls.Add(lb);

            rq = new RequiredFieldValidator();
            rq.Text = "*";
            rq.SetFocusOnError = true;
            // Targets a sibling control with ID CAMPO, which this class does not create.
            rq.ControlToValidate = "CAMPO";
            rq.ID = "R";
            // Starts disabled; only the Obrigatorio setter enables it.
            rq.Enabled = false;
            Controls.Add(rq);
        }
        #endregion
    }
}
