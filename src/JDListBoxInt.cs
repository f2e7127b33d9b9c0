using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Globalization;

namespace IXTEREN.Navigation
{
	/// <summary>
	/// Interação com o listbox comum, alterando a maneira de separar o código da descrição
	/// </summary>
	/// <remarks>
	/// Classe inserida para realizar a interação com os objetos do visual Studio, através dela torna
	/// possível a manutenção de códigos e descrições separados ao invés do javascript
	/// </remarks>
	internal class JDListBoxInt : ListBox
	{
		#region Atributos do Componente

		/// <summary>
		/// Poder formatar o conteúdo dos dados (Codigo-Desc.)
		/// </summary>
		[Description("Indica se a descrição será composta de código e descrição"),
		DefaultValue(false)]
		public bool ExibeCodigo
		{
			get
			{
				return (System.Convert.ToBoolean(ViewState["ExibeCodigo"]));
			}
			set
			{
				ViewState["ExibeCodigo"] = value;
			}
		}

		#region § Atributos Não Visiveis §

		/// <summary>
		/// Importar os dados de um DataSource para o ListBox
		/// alterando a string retornada pelo objeto
		/// </summary>
		/// <param name="dataSource">Valor normal de uma ligação de DataSource - ListBox</param>
		/// <remarks>
		/// Método overrided para ajustar o Bind do DataSource no Control
		/// </remarks>
		protected override void PerformDataBinding(IEnumerable dataSource)
		{
			if (ExibeCodigo)
			{
				auxPerformDataBinding(dataSource);
				return;
			}
			base.PerformDataBinding(dataSource);
		}

		/// <summary>
		/// Importar os dados de um DataSource para o ListBox
		/// alterando a string retornada pelo objeto
		/// </summary>
		/// <param name="dataSource">Valor normal de uma ligação de DataSource - ListBox</param>
		/// <remarks>
		/// Método para ajustar o Bind do DataSource no Control
		/// </remarks>
		private void auxPerformDataBinding(IEnumerable dataSource)
		{
			if (dataSource == null)
			{
				return;
			}

			bool descTextual = false;
			bool descTextualFormat = false;
			string dataTextField = DataTextField;
			string dataValueField = DataValueField;
			string dataTextFormatString = DataTextFormatString;

			if (!AppendDataBoundItems)
			{
				Items.Clear();
			}

			ICollection collection = dataSource as ICollection;
			if (collection != null)
			{
				Items.Capacity = collection.Count + Items.Count;
			}
			if ((dataTextField.Length != 0) || (dataValueField.Length != 0))
			{
				descTextual = true;
			}
			if (dataTextFormatString.Length != 0)
			{
				descTextualFormat = true;
			}
			foreach (object item in dataSource)
			{
				ListItem novoItem = new ListItem();
				if (descTextual)
				{
					string stringValue = string.Empty;

					if (dataTextField.Length > 0)
					{
						stringValue = DataBinder.GetPropertyValue(item, dataTextField, dataTextFormatString);
					}
					if (dataValueField.Length > 0)
					{
						novoItem.Value = DataBinder.GetPropertyValue(item, dataValueField, null);
						stringValue = (!ExibeDescricaoPrimeiro) ? novoItem.Value + " - " + stringValue : stringValue + " - " + novoItem.Value;
					}
					novoItem.Text = stringValue;
				}
				else
				{
					if (descTextualFormat)
					{
						novoItem.Text = string.Format(CultureInfo.CurrentCulture, dataTextFormatString, new object[] { item });
					}
					else
					{
						novoItem.Text = item.ToString();
					}
					novoItem.Value = item.ToString();
				}
				Items.Add(novoItem);
			}
		}

		#endregion §Atributos da listbin§

        #region Atributo Novo

        [Description("Indica se a descrição será primeiro que a código, somente válido quando exibecodigo = true")]
        [DefaultValue(false)]
        public bool ExibeDescricaoPrimeiro
        {
            get
            {
               return (Convert.ToBoolean(ViewState["ExibeDscP"]));
            }
            set
            {
               ViewState["ExibeDscP"] = value;
            }
        }

        #endregion

		#endregion
		#region Métodos do Componente
		/// <summary>
		/// Método to evento de mudança de indice do item selecionado
		/// </summary>
		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
		}

		/// <summary>
		/// Método para registro de variáveis no lado do client com atualização no browser após
		/// o load do componente
		/// </summary>
		/// <remarks>
		/// Método complemento do objeto
		/// </remarks>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (base.Page == null)
			{
				return;
			}
			base.Page.ClientScript.RegisterHiddenField("__" + base.ClientID, "");
			if (base.Page.ClientScript.IsOnSubmitStatementRegistered(base.ClientID + "_CpHid"))
			{
				return;
			}
			base.Page.ClientScript.RegisterOnSubmitStatement(base.GetType(), base.ClientID + "_CpHid", "document.getElementById('__" + base.ClientID + "').value=BuildItemList(document.getElementById('" + base.ClientID + "'));");
		}

		/// <summary>
		/// Método com finalidade de montar os itens do listbox na leitura do client
		/// </summary>
		/// <remarks>
		/// Método complemento do objeto para carregamento dos itens 
		/// na string com determinado valor, realizar o split e montar os itens do listbox
		/// </remarks>
		protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string valores = Convert.ToString(postCollection["__" + base.ClientID]);
			base.Items.Clear();
			if (!(valores == string.Empty))
			{
				string[] linhas = valores.Split(new string[]
				{
					"\r\n"
				}, StringSplitOptions.RemoveEmptyEntries);
				string[] linhasQuebra = valores.Split(new char[]
				{
					'\n'
				});
				if (linhas.Length < linhasQuebra.Length)
				{
					linhas = linhasQuebra;
				}
				for (int i = 0; i <= linhas.GetUpperBound(0); i++)
				{
					string[] partes = linhas[i].Split(new char[]
					{
						'\\'
					});
					if (partes.Length < 2)
					{
						continue;
					}
					ListItem listItem = new ListItem(partes[1], partes[0]);
					base.Items.Add(listItem);
				}
			}
			// A seleção postada se aplica à lista já refeita, pelo valor de cada item
			return base.LoadPostData(postDataKey, postCollection);
		}

		#endregion
	}
}
