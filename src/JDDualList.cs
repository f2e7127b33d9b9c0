/*
 * Builds a two-list picker: an origin and a destination multi-select list box, each with a title
 * label, plus buttons that move items between them in the browser through client functions such as
 * MoveSelect and MoveAll. The labels and lists are created lazily in CreateChildControls, so every
 * property that touches them calls EnsureChildControls first, while the sort and button flags live
 * in this control's own ViewState. On pre-render the control registers one hidden field per list
 * and a submit statement that fills each field with BuildItemList output, and on postback
 * JDListBoxInt.LoadPostData rebuilds each list's items from its field. Before rendering it also
 * removes from the origin list the items whose text matches a destination item.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace IXTEREN.Navigation
{
    /// <summary>
    /// Validators attached to this control read its ListaDestino property, and the permission
    /// attributes require minimal ASP.NET hosting permission from callers and from subclasses.
    /// </summary>
    [
    ValidationProperty("ListaDestino"),
    AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal),
    AspNetHostingPermission(SecurityAction.Demand, Level = AspNetHostingPermissionLevel.Minimal),
    ToolboxData("<{0}:JDDualList runat=\"server\"> </{0}:JDDualList>")
    ]
	public class JDDualList : CompositeControl
	{
		#region Declarations

		/// <summary>
		/// The four child controls stay null until CreateChildControls runs, which is why each
		/// property below calls EnsureChildControls before touching them.
		/// </summary>
		Label lbOrigem;

        JDListBoxInt lsDestino;

        Label lbDestino;

        JDListBoxInt lsOrigem;

		#endregion

		#region Atributos
		/// <summary>
		/// Título do listbox Origem
		/// </summary>
		public string DescListaOrigem
		{
			get
			{
				// Reading the title before the control tree exists creates the children first, so
				// the label is never null here.
				this.EnsureChildControls();
				return lbOrigem.Text;				
			}
			set
			{
				this.EnsureChildControls();
                lbOrigem.Text = value;
			}
		}

		/// <summary>
		/// Título do listbox Destino
		/// </summary>
		public string DescListaDestino
		{
			get
			{
				this.EnsureChildControls();
                return lbDestino.Text;
			}

			set
			{
				this.EnsureChildControls();
                lbDestino.Text = value;
			}
		}

        #endregion

        #region Atributos Novo Componente

        [Description("Indica se a descrição será primeiro que a código, somente válido quando exibecodigo = true")]
        [DefaultValue(false)]
        public bool ExibeDescricaoPrimeiro
        {
            get
            {
                this.EnsureChildControls();
                // Only the destination list is read, which is enough because the setter writes the
                // same value to both lists.
                return lsDestino.ExibeDescricaoPrimeiro; 
            }
            set
            {
                this.EnsureChildControls();
                // The value is kept in each list's own ViewState, and the lists have view state
                // turned off in CreateChildControls, so it is not carried to the next request and
                // has to be set again before each data bind.
                lsOrigem.ExibeDescricaoPrimeiro = lsDestino.ExibeDescricaoPrimeiro = value;
            }
        }

        #region § Atributos junção de métodos §

        /// <summary>
        /// Atributo de type ListBox com a finalidade de manipular o componente programaticamente
        /// </summary>
        [Description("Instância do componente ListBox Visual Studio Origem")]
        public ListBox ListaOrigem
        {
            get
            {
                this.EnsureChildControls();
                // Returns the concrete list typed as ListBox, so DataBind on it still runs
                // JDListBoxInt.PerformDataBinding with its code-and-description formatting when
                // ExibeCodigo is set.
                return lsOrigem;
            }
        }

        /// <summary>
        /// Atributo de type ListBox com a finalidade de manipular o componente programaticamente
        /// </summary>
        [Description("Instância do componente ListBox Visual Studio Destino")]
        public ListBox ListaDestino
        {
            get
            {
                this.EnsureChildControls();
                // The destination list holds the chosen items; SincronizarListas removes its
                // matches from the origin list.
                return lsDestino;
            }
        }

        /// <summary>
        /// Atributo para indicar se mesmo após a alteração a list box origem deverá ser ordenada
        /// </summary>
        [Description("Indica se a cada mudança nos itens do listbox será ordenado alfabeticamente")]
        [DefaultValue(true)]
        public bool SempreOrdenarOrigem
        {
            get
            {
                // A missing ViewState entry means the flag was never set, so the getter returns
                // true to match DefaultValue(true); Render writes this flag into the client move
                // calls.
                if (ViewState["SempreOrdenarOrigem"] == null)
                {
                    return true;
                }
                else
                {
                    return System.Convert.ToBoolean(ViewState["SempreOrdenarOrigem"]);
                }
            }
            set
            {
                ViewState["SempreOrdenarOrigem"] = value;
            }
        }

        /// <summary>
        /// Atributo para indicar se mesmo após a alteração a list box destino deverá ser ordenada
        /// </summary>
        [Description("Indica se a cada mudança nos itens do listbox será ordenado alfabeticamente")]
        [DefaultValue(true)]
        public bool SempreOrdenarDestino
        {
            get
            {
                if (ViewState["SempreOrdenarDestino"] == null)
                {
                    return true;
                }
                else
                {
                    return System.Convert.ToBoolean(ViewState["SempreOrdenarDestino"]);
                }
            }
            set
            {
                ViewState["SempreOrdenarDestino"] = value;
            }
        }

        /// <summary>
        /// Poder formatar o conteúdo dos dados (Desc - Cod)
        /// </summary>
        [DefaultValue(false),
        Description("Indica se a descrição será composta de código e descrição")]
        public bool ExibeCodigo
        {
            get
            {
                this.EnsureChildControls();
                // True if either list has the flag; the setter keeps both equal, and like
                // ExibeDescricaoPrimeiro the value sits in list ViewState that is not saved, so it
                // must be set on every request before binding.
                return (lsOrigem.ExibeCodigo || lsDestino.ExibeCodigo);
            }

            set
            {
                this.EnsureChildControls();
                lsOrigem.ExibeCodigo = value;
                lsDestino.ExibeCodigo = value;
            }
        }

        #region § Atributos não visuais

        /// <summary>
        /// Atributo para exibir o botão de ordenação a lista destino
        /// </summary>
        [Description("Indica Vai aparecer um botão de ordenar a lista"),
        DefaultValue(false)]
        public bool BotaoOrdernarListaDestino
        {
            get
            {
                // Unset means false, so the Subir and Descer buttons appear only after this flag
                // is set to true.
                if (ViewState["BotaoOrdernarListaDestino"] == null)
                {
                    return false;
                }
                else
                {
                    return System.Convert.ToBoolean(ViewState["BotaoOrdernarListaDestino"]);
                }
            }
            set
            {
                ViewState["BotaoOrdernarListaDestino"] = value;
            }
        }

        #endregion §Atributos Não Visiveis§
        #endregion

        #endregion

        #region Métodos do Componente

        #region Métodos Nativos
        /// <summary>
		/// Reset e create dos componentes descritos com alterações
		/// </summary>
		/// <remarks>Criado para alterar os componentes existentes e criar os listboxs de origem e destino</remarks>
		protected override void CreateChildControls()
		{
			// Controls.Clear drops anything the base call added, so after this method the control
			// holds just these four children.
			base.CreateChildControls();
			Controls.Clear();

            lbOrigem = new Label();
            lbOrigem.ID = "LbOrigem";
            lbDestino = new Label();
            lbDestino.ID = "LbDestino";

            lsOrigem = new JDListBoxInt();
            // These IDs feed the lists' ClientIDs, which Render and OnPreRender embed in script
            // calls and in the hidden field names read back on postback, so renaming them changes
            // the posted field names.
            lsOrigem.ID = "LsOrigem";
            lsOrigem.Width = 200;
            lsOrigem.Height = 250;
            lsOrigem.SelectionMode = ListSelectionMode.Multiple;
            // With view state off the items are not kept between requests; on postback
            // JDListBoxInt.LoadPostData refills the list from its hidden field instead.
            lsOrigem.EnableViewState = false;
            lsDestino = new JDListBoxInt();
            lsDestino.ID = "lsDestino";
            lsDestino.Width = 200;
            lsDestino.Height = 250;
            lsDestino.SelectionMode = ListSelectionMode.Multiple;
            lsDestino.EnableViewState = false;
           
            this.Controls.Add(lbOrigem);
            this.Controls.Add(lbDestino);
            this.Controls.Add(lsOrigem);
            this.Controls.Add(lsDestino);
        }

		/// <summary>
		/// Método de evento
		/// </summary>
		/// <param name="e"></param>
		/// <remarks>
		/// Método de evento onInit
		/// </remarks>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
		}

        #endregion Métodos Nativos

        #region Novos Métodos

        /// <summary>
        /// Novo método para poder sincronizar as ListBox em certos momentos, que isto não
        /// ocorrerá após o evento de databind das ListAtributoInt
        /// </summary>
        public void SincronizarListas()
        {
            //Realizando a remoção dos itens selecionados da Lista de Destino nas listas de origem
            for (int i = 0; i < lsDestino.Items.Count; i++)
            {
                // For each destination item the first origin item with the same text is removed,
                // e.g. destination A,B and origin A,A,C leave A,C in the origin; FindByText
                // returns null when nothing matches. This method does not call
                // EnsureChildControls, so the child lists must already exist when it is called
                // directly.
                lsOrigem.Items.Remove(lsOrigem.Items.FindByText(lsDestino.Items[i].Text));
            }
        }

        /// <summary>
        /// Novo método para poder sincronizar as ListBox em certos momentos, que isto não
        /// ocorrerá após o evento de databind das ListAtributoInt
        /// </summary>
        /// <param name="pPorChave">Indica se a sincronização será realizada por chave (valor) ou por descrição</param>
        public void SincronizarListas(bool pPorChave)
        {
            //Realizando a remoção dos itens selecionados da Lista de Destino nas listas de origem
            for (int i = 0; i < lsDestino.Items.Count; i++)
            {
                // Matching by value works when the two lists show different text for the same key:
                // a destination item with text "10 - Foo" and value 10 removes an origin item with
                // text "Foo" and value 10, while matching by text would not.
                lsOrigem.Items.Remove(pPorChave ? lsOrigem.Items.FindByValue(lsDestino.Items[i].Value) : lsOrigem.Items.FindByText(lsDestino.Items[i].Text));
            }
        }
        #endregion Novos Métodos

        #region Render

        /// <summary>
		/// Método para desenhar os componentes
		/// </summary>
		/// <remarks>
		/// Novo método de renderização do componente, insere tabela para organizar c/ texto
        /// os títulos, as listas e os botões de movimentação
		/// </remarks>
		/// <param name="writer"></param>
		protected override void Render(HtmlTextWriter writer)
		{
			// The flags are turned into lowercase JavaScript literals by hand because
			// bool.ToString gives True and False.
			string ordenarOrigem = SempreOrdenarOrigem ? "true" : "false";
			string ordenarDestino = SempreOrdenarDestino ? "true" : "false";
			// Argument order is source list, target list, source sort flag, target sort flag; with
			// client ids O and D and both flags true this gives MoveSelect(O,D,true,true);. The
			// ids are written unquoted, while the up and down calls below look the element up by a
			// quoted id.
			string moverParaDestino = "MoveSelect(" + lsOrigem.ClientID + "," + lsDestino.ClientID + "," + ordenarOrigem + "," + ordenarDestino + ");";
			// The reverse move swaps both the lists and their flags, so each flag stays tied to
			// its own list.
			string moverParaOrigem = "MoveSelect(" + lsDestino.ClientID + "," + lsOrigem.ClientID + "," + ordenarDestino + "," + ordenarOrigem + ");";
			string moverTodosParaDestino = "MoveAll(" + lsOrigem.ClientID + "," + lsDestino.ClientID + "," + ordenarOrigem + "," + ordenarDestino + ");";
			string moverTodosParaOrigem = "MoveAll(" + lsDestino.ClientID + "," + lsOrigem.ClientID + "," + ordenarDestino + "," + ordenarOrigem + ");";
			// Reordering acts only on the destination list.
			string subirItem = "MoveItemUp(document.getElementById('" + lsDestino.ClientID + "'));";
			string descerItem = "MoveItemDown(document.getElementById('" + lsDestino.ClientID + "'));";

			// Double-clicking a list runs the same move as the matching arrow button; the
			// attributes are added here, before the lists render further down in this method.
			lsOrigem.Attributes.Add("ondblclick", moverParaDestino);
			lsDestino.Attributes.Add("ondblclick", moverParaOrigem);

            // The table carries this control's ClientID, so the rendered widget has one outer
            // element with the control's id; the style classes come from the page.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "fundopadrao texto");
			writer.AddAttribute(HtmlTextWriterAttribute.Align, "center");
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "500");
			writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
			writer.RenderBeginTag(HtmlTextWriterTag.Table);
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			// The first row is an empty spacer spanning seven columns.
			writer.AddAttribute(HtmlTextWriterAttribute.Colspan, "7");
			writer.AddAttribute(HtmlTextWriterAttribute.Height, "8");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.RenderEndTag();
			writer.RenderEndTag();
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			// The second row places the origin title above the origin list column and the
			// destination title above the destination list, with blank cells between.
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "186");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			lbOrigem.RenderControl(writer);
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "30");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			lbDestino.RenderControl(writer);
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "20");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();
			writer.RenderEndTag();
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			// The spacer, origin list, gaps and destination list cells of this row span eight
			// rows, so later rows only supply the middle column with the move buttons and the
			// right column with the Subir and Descer buttons.
			writer.AddAttribute(HtmlTextWriterAttribute.Rowspan, "8");
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "20");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Rowspan, "8");
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "186");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			this.lsOrigem.RenderControl(writer);
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Rowspan, "8");
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "30");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();
            
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
            // AddAttribute applies to the next tag opened, so these calls come after the cell is
            // opened and land on the button, not on the cell.
            writer.AddAttribute(HtmlTextWriterAttribute.Onclick, moverParaDestino);
			writer.AddAttribute(HtmlTextWriterAttribute.Style, "width: 50px");
			// type=button keeps the click from submitting the form, so moves happen only in the
			// browser until the page is posted.
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
			writer.RenderBeginTag(HtmlTextWriterTag.Button);
			writer.Write(">");
			writer.RenderEndTag();
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Rowspan, "8");
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "30");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Rowspan, "8");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			this.lsDestino.RenderControl(writer);
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "20");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();
			writer.RenderEndTag();

			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.AddAttribute(HtmlTextWriterAttribute.Height, "5");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "20");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "20");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();
			writer.RenderEndTag();

			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			// This button moves the selected destination items back to the origin.
			writer.AddAttribute(HtmlTextWriterAttribute.Onclick, moverParaOrigem);
			writer.AddAttribute(HtmlTextWriterAttribute.Style, "width: 50px");
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
			writer.RenderBeginTag(HtmlTextWriterTag.Button);
			writer.Write("<");
			writer.RenderEndTag();
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "20");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
            // insere o botao e chama o Javascript para subir a posicao
            if (BotaoOrdernarListaDestino)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, subirItem);
                writer.AddAttribute(HtmlTextWriterAttribute.Style, "width: 50px");
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                writer.RenderBeginTag(HtmlTextWriterTag.Button);
                writer.Write("Subir");
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
			writer.RenderEndTag();

			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.AddAttribute(HtmlTextWriterAttribute.Height, "5");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Height, "20");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();
			writer.RenderEndTag();

			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			// This button moves every origin item to the destination, using the same list and flag
			// order as the single move.
			writer.AddAttribute(HtmlTextWriterAttribute.Onclick, moverTodosParaDestino);
			writer.AddAttribute(HtmlTextWriterAttribute.Style, "width: 50px");
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
			writer.RenderBeginTag(HtmlTextWriterTag.Button);
			writer.Write(">>");
			writer.RenderEndTag();
			writer.RenderEndTag();
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
            // insere o botao e chama o Javascript para descer a posicao
            if (BotaoOrdernarListaDestino)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, descerItem);
                writer.AddAttribute(HtmlTextWriterAttribute.Style, "width: 50px");
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                writer.RenderBeginTag(HtmlTextWriterTag.Button);
                writer.Write("Descer");
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            writer.RenderEndTag();

            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            writer.AddAttribute(HtmlTextWriterAttribute.Height, "5");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();
			writer.RenderEndTag();

            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			// This button moves every destination item back to the origin.
			writer.AddAttribute(HtmlTextWriterAttribute.Onclick, moverTodosParaOrigem);
			writer.AddAttribute(HtmlTextWriterAttribute.Style, "width: 50px");
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
			writer.RenderBeginTag(HtmlTextWriterTag.Button);
            writer.Write("<<");
			writer.RenderEndTag();
			writer.RenderEndTag();
			writer.RenderEndTag();

			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.AddAttribute(HtmlTextWriterAttribute.Height, "5");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();
			writer.RenderEndTag();

			// A closing spacer row spans the seven columns before the table ends.
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.AddAttribute(HtmlTextWriterAttribute.Colspan, "7");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();
			writer.RenderEndTag();

			writer.RenderEndTag();
		}

		/// <summary>
		/// Registro dos campos ocultos e do script de submissão das listbox, com sincronização das listas
		/// </summary>
		/// <param name="e">Método de evento On_PreRender</param>
		protected override void OnPreRender(EventArgs e)
		{
			// Each field is named "__" plus a list's ClientID, the key JDListBoxInt.LoadPostData
			// reads on postback; the lists register fields with these same names in their own
			// pre-render.
			base.OnPreRender(e);
			// Without a page there is no ClientScript, so registration is skipped, but the lists
			// are still synchronized below.
			if (base.Page != null)
			{
				base.Page.ClientScript.RegisterHiddenField("__" + this.lsDestino.ClientID, "");
				base.Page.ClientScript.RegisterHiddenField("__" + this.lsOrigem.ClientID, "");
				if (!base.Page.ClientScript.IsOnSubmitStatementRegistered(base.ClientID + "_CpHid"))
				{
					// On submit each hidden field is set to BuildItemList of its list.
					// LoadPostData splits that text on line breaks and each line on a backslash,
					// value first and text second, so a line "10\Foo" becomes an item with value
					// 10 and text Foo, and lines without a backslash are dropped.
					base.Page.ClientScript.RegisterOnSubmitStatement(this.GetType(), base.ClientID + "_CpHid", string.Concat(new string[]
					{
                        "document.getElementById('__", 
						this.lsOrigem.ClientID, 
                        "').value=BuildItemList(document.getElementById('", 
                        this.lsOrigem.ClientID, 
						"'));document.getElementById('__", 
						this.lsDestino.ClientID, "').value=BuildItemList(document.getElementById('", this.lsDestino.ClientID, "'));"
					}));
				}
			}
			// Runs on every pre-render, after registration and before the lists render, so an item
			// bound to both lists shows only in the destination; matching here is by text.
			SincronizarListas();

        }
		
		#endregion
		#endregion
	}
}
