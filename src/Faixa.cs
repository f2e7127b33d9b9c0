/*
 * Builds a range input from two TextBox fields, a Label caption and a CompareValidator that
 * requires the first value to be less than or equal to the second. Obrigatorio, ValidationGroup,
 * CausesValidation, AutoPostBack and Tipo are written to both fields but read back from the first.
 * The two fields therefore stay in step only while those changes go through this control. Setting
 * Caption also rebuilds the validator message and the child captions through OnCaptionChanger.
 * Render splits a pixel Width between the two fields and lays them out in a table, with the
 * caption and validator in the row above.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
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
    /// Instância do componente Faixa no Visual Studio
    /// </summary>
    [ToolboxData("<{0}:Faixa runat=\"server\"> </{0}:Faixa>")]
    [AspNetHostingPermission(SecurityAction.Demand, Level = AspNetHostingPermissionLevel.Minimal), AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal)]
    public class Faixa : CompositeControl
    {
        /// <summary>
        /// Kept in a plain field rather than in ViewState, so a value set in code lasts only for
        /// the current request; it only decides whether Render writes the validator.
        /// </summary>
        bool habilitarValidacao = true;
        /// <summary>
        /// Definição do parâmetro se vai exigir validação do campo relacionado ao tipo
        /// </summary>
        [DefaultValue(true)]
        public bool HabilitarValidacao
        {
            get
            {
                return habilitarValidacao;
            }
            set
            {
                habilitarValidacao = value;
            }
        }

        /// <summary>
        /// definição do parâmetro Obrigatorio
        /// </summary>
        [DefaultValue(false)]
        public bool Obrigatorio
        {
            get
            {
                EnsureChildControls();
                // Reads only edit1, since the setter always writes the same value to both fields.
                return edit1.Obrigatorio;
            }
            set
            {
                EnsureChildControls();
                edit1.Obrigatorio = value;
                edit2.Obrigatorio = value;
            }
        }

        /// <summary>
        /// definição da proiedade Caption(Título) do campo
        /// </summary>
        [DefaultValue("")]
        [Description("Descrição do campo que vai aparecer como título superior do campo.")]
        public string Caption
        {
            get
            {
                EnsureChildControls();
                return lb.Text;
            }
            set
            {
                EnsureChildControls();
                lb.Text = value;
                // The validator message and the child captions are refreshed only here, so they
                // keep their defaults until Caption is assigned.
                OnCaptionChanger(value);
            }
        }

        /// <summary>
        /// define se vai  haver aparecer o título do componente ou não
        /// </summary>
        [DefaultValue(true)]
        public bool ShowCaption
        {
            get
            {
                // When nothing is stored the caption is shown, which matches the DefaultValue of
                // true.
                if (ViewState["ShowCaption"] == null)
                    return true;
                else
                    return (bool)ViewState["ShowCaption"];
            }
            set
            {
                EnsureChildControls();
                ViewState["ShowCaption"] = value;
            }
        }

        /// <summary>
        /// retorna o campo inicial da faixa
        /// </summary>
        public TextBox Inicial
        {
            get
            {
                EnsureChildControls();
                return edit1;
            }
        }

        /// <summary>
        /// retorna o campo final da faixa
        /// </summary>
        public TextBox Final
        {
            get
            {
                EnsureChildControls();
                return edit2;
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
                return edit1.ValidationGroup;
            }
            set
            {
                EnsureChildControls();
                edit1.ValidationGroup = value;
                edit2.ValidationGroup = value;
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
                EnsureChildControls();
                return edit1.CausesValidation;
            }
            set
            {
                EnsureChildControls();
                edit1.CausesValidation = value;
                edit2.CausesValidation = value;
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
                EnsureChildControls();
                return edit1.AutoPostBack;
            }
            set
            {
                EnsureChildControls();
                edit1.AutoPostBack = value;
                edit2.AutoPostBack = value;
            }
        }

        /// <summary>
        /// definição do parâmetro Tipo
        /// </summary>        
        public DataType Tipo
        {
            get
            {
                EnsureChildControls();
                return edit1.Tipo;
            }
            set
            {
                EnsureChildControls();
                edit1.Tipo = value;
                edit2.Tipo = value;
                // The comparison type is copied from edit1 only after both fields have the new
                // Tipo, so the validator compares using the type edit1 reports for that Tipo.
                cpvdl.Type = edit1.Range.Type;
            }
        }

        /// <summary>
        /// Atualiza a mensagem de validação e os títulos dos campos após a mudança do título
        /// </summary>
        protected virtual void OnCaptionChanger(string caption)
        {
            // For a caption of "Date" the message becomes "conteúdo do Date não é válido", and the
            // fields get "Date inicial" and "Date final".
            cpvdl.ErrorMessage = "conteúdo do " + caption + " não é válido";
            edit1.Caption = caption + " inicial";
            edit2.Caption = caption + " final";
        }

        TextBox edit1;
        TextBox edit2;
        CompareValidator cpvdl;
        /// <summary>
        /// Internal so other classes in the assembly can reach the caption label; it stays null
        /// until CreateChildControls runs.
        /// </summary>
        internal Label lb = null;
        /// <summary>
        /// Criação dos controle que vão formar o campo
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            lb = new Label();

            edit1 = new TextBox();
            edit1.ID = "edit1";
            // Both fields hide their own captions because Faixa renders the single shared caption
            // in lb.
            edit1.ShowCaption = false;
            edit2 = new TextBox();
            edit2.ID = "edit2";
            edit2.ShowCaption = false;

            cpvdl = new CompareValidator();
            cpvdl.ID = "cpvld";
            // The asterisk is what appears beside the fields when validation fails, while the
            // ErrorMessage set in OnCaptionChanger carries the full text.
            cpvdl.Text = "*";
            cpvdl.SetFocusOnError = true;
            // The validator refers to the fields by the IDs set just above, so those IDs must stay
            // in sync with it. With LessThanEqual, a start of 10 and an end of 5 fails, while 5
            // and 5 passes.
            cpvdl.ControlToValidate = edit1.ID;
            cpvdl.ControlToCompare = edit2.ID;
            cpvdl.Operator = ValidationCompareOperator.LessThanEqual;

            Controls.Add(lb);
            Controls.Add(edit1);
            Controls.Add(edit2);
            Controls.Add(cpvdl);
        }
        protected override void Render(HtmlTextWriter writer)
        {
            // Only a positive pixel Width is split; percentage or unset widths leave the field
            // widths as they are. For 200px each field gets 200/2 - 5 = 95px. Convert.ToInt32
            // rounds halves to even, so 201px gives 100.5, which becomes 100 and then 95px.
            if (Width.Type == UnitType.Pixel)
            {
                if (Width.Value > 0)
                {
                    edit1.Width = Unit.Pixel(Convert.ToInt32(Width.Value / 2) - 5);
                    edit2.Width = Unit.Pixel(Convert.ToInt32(Width.Value / 2) - 5);
                }
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            // The first row has one cell spanning the three columns of the second row: start
            // field, separator and end field.
            writer.AddAttribute(HtmlTextWriterAttribute.Colspan, "3");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            if (ShowCaption)
            {
                lb.RenderControl(writer);
            }
            // Only the rendering is skipped here; the validator stays in the control tree.
            if (HabilitarValidacao)
            {
                cpvdl.RenderControl(writer);
            }
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);

            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            edit1.RenderControl(writer);
            writer.RenderEndTag();

            // This narrow, centred middle cell writes the literal "a" between non-breaking spaces,
            // placed between the two fields.
            writer.AddAttribute(HtmlTextWriterAttribute.Width, "5px");
            writer.AddAttribute(HtmlTextWriterAttribute.Align, "Center");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write("&nbsp;a&nbsp;");
            writer.RenderEndTag();

            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            edit2.RenderControl(writer);

            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.RenderEndTag();

        }

    }
}
