/*
 * Static helpers for ASP.NET Web Forms pages: configuration flags, client address and host name,
 * form POSTs, filling list controls from a `DataSet`, and file download.
 * `getDataSetPaginaVariavel` snapshots the page's input controls through the recursive
 * `ExtraiCampos` and `RetornaValor` into a one-row `DataSet`. `AlimentarTelaComBaseNoDataSet`
 * reverses this through `IXTERENFindControl` and `AtribuirValorcontrole`, matching each column
 * name to a control's ID or UniqueID. For downloads, `SalvarArquivoDownloadParaExibisao` stores
 * bytes, extension and name in Session under one random suffix. `AbrirArquivoEmTelaNova` opens
 * `JDDownload.aspx` with that suffix as `id`, and `AbrirArquivoPagDownload` serves those entries
 * through `AbrirArquivo` and then removes them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using IXTEREN;
using IXTEREN.Util;
using IXTEREN.Util.Tipos;
using IXTERENControles;


namespace IXTEREN.Navigation
{
	/// <summary>
	/// Classe utilitária com funcionalidades web, atraz da classe JDNavegWeb tem mais funções utilitárias
	/// </summary>
    public class WebUtil
    {
        /// <summary>
        /// Null means the setting has not been read yet; after the first read the cached value is
        /// returned for as long as this static field lives.
        /// </summary>
        private static bool? desativarMultiplosAcessos;

        public static bool DesativarMultiplosAcessos
        {
            get
            {
                if(desativarMultiplosAcessos != null)
                {
                    return desativarMultiplosAcessos.Value;
                }
                // Set to false before the lookup, so a missing key also caches false and the
                // settings are not searched again.
                desativarMultiplosAcessos = false;
                if (Array.IndexOf(ManagerAppSettings.GetAllKeys(), C_PARAMETRO_DESATIVAR_MULTIPLOS_ACESSOS) >= 0)
                {
                    // Only the exact value "S" enables the flag; "s", "SIM" or an empty value give
                    // false.
                    desativarMultiplosAcessos = ManagerAppSettings.GetValue(C_PARAMETRO_DESATIVAR_MULTIPLOS_ACESSOS) == "S";
                }
                return desativarMultiplosAcessos.Value;
            }
        }
        public const string C_PARAMETRO_DESATIVAR_MULTIPLOS_ACESSOS = "DESATIVAR_MULTI_ACESSOS";
        public const string C_SESSAO_MENSAGEM_SESSAO_ENCERRADA = "MSG_SESSAO_ENCERRADA";

        public const string C_SESSAO_GERAR_DADOS_AUDITORIA = "SESSAO_GERAR_DADOS_AUDITORIA";
        public const string C_SESSAO_ROTINA_AUDITORIA = "SESSAO_ROTINA_AUDITORIA";
        public const string C_SESSAO_AUDITORIA_ID = "AUDITORIA_ID";
        public const string C_SESSAO_AUDITORIA = "Session.Auditoria";
        public const string C_SESSAO_USER_AUDITOR = "User.Auditoria";

        /// <summary>
        /// `Dns.GetHostEntry` on an IP string does a reverse lookup. If the host name is blank or
        /// the lookup throws (for example, an address with no DNS record), the IP passed in is
        /// returned unchanged.
        /// </summary>
        public static string RetornarNomeEstacao(string pIpCliente)
        {
            try
            {
                System.Net.IPHostEntry hostInfo = System.Net.Dns.GetHostEntry(pIpCliente);
                if (!String.IsNullOrWhiteSpace(hostInfo.HostName))
                    return hostInfo.HostName;
                else
                    return pIpCliente;
            }
            catch
            {
                return pIpCliente;
            }
        }

        private const string C_HTTPCONTEXT = "MS_HttpContext";

        private const string RemoteEndpointMessage =
            "System.ServiceModel.Channels.RemoteEndpointMessageProperty";

        private const string OwinContext = "MS_OwinContext";

        public static string IpCliente
        {
            get
            {
                // Recupera o IP do cliente
                string vIpAddress = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];

                if (!string.IsNullOrEmpty(vIpAddress))
                {
                    string[] addresses = vIpAddress.Split(',');
                    if (addresses.Length != 0)
                    {
                        return addresses[0];
                    }
                }

                vIpAddress = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];

                if (!String.IsNullOrWhiteSpace(vIpAddress))
                    return vIpAddress;
                else
                    return HttpContext.Current.Request.UserHostAddress;
            }
        }

        /// <summary>
        /// Retorna o resultado de um Response Http
        /// </summary>
        /// <param name="URI"></param>
        /// <param name="Parameters"></param>
        /// <returns></returns>
        public static string HttpPost(string URI, string Parameters, string pHeader)
        {
            // `Parameters` is sent as the body exactly as given, so it must already be
            // form-encoded. `pHeader` must be a single "Name: value" string, as
            // `WebHeaderCollection.Add(string)` expects.
            System.Net.WebRequest req = System.Net.WebRequest.Create(URI);
            req.ContentType = "application/x-www-form-urlencoded";
            if (!String.IsNullOrEmpty(pHeader))
                req.Headers.Add(pHeader);
            req.Method = "POST";
            // ASCII encoding turns each non-ASCII character into '?', and `ContentLength` is the
            // resulting byte count.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(Parameters);
            req.ContentLength = bytes.Length;
            System.IO.Stream os = req.GetRequestStream();
            os.Write(bytes, 0, bytes.Length);
            // The request stream is closed before `GetResponse`, which sends the request; an HTTP
            // error status makes `GetResponse` throw `WebException`.
            os.Close();
            System.Net.WebResponse resp = req.GetResponse();
            if (resp == null) 
                return null;
            using (resp)
            using (var leitor = new System.IO.StreamReader(resp.GetResponseStream()))
                return leitor.ReadToEnd().Trim();
        }

        /// <summary>
        /// Appends after any existing items, without clearing the list.
        /// </summary>
        public static void addListaSimNao(DropDownList pDropDownl)
        {
            pDropDownl.Items.Add(new ListItem("SIM", "S"));
            pDropDownl.Items.Add(new ListItem("NÃO", "N"));
        }

        /// <summary>
        /// Mutates the caller's `DataSet`: a new row with column defaults (normally `DBNull`) goes
        /// to position 0 of the first table, so bound lists show an empty first entry. Calling it
        /// twice adds two blank rows.
        /// </summary>
        public static void AddLinhaBrancoNaLista(DataSet pDs)
        {
            DataRow vLinha = pDs.Tables[0].NewRow();
            pDs.Tables[0].Rows.InsertAt(vLinha, 0);
        }

        /// <summary>
        /// The first table must have columns named `CODIGO` and `DESCRICAO`, used as value and
        /// text.
        /// </summary>
        public static void AtribuirDataSetLista(DataSet pDs, DropDownList pDropDownl)
        {
            pDropDownl.DataSource = pDs;
            pDropDownl.DataValueField = "CODIGO";
            pDropDownl.DataTextField = "DESCRICAO";
            pDropDownl.DataBind();
        }

        /// <summary>
        /// The blank row, when requested, is inserted into `pDs` itself before binding.
        /// </summary>
        public static void AtribuirDataSetLista(DataSet pDs, string pNameFieldCodigo,
             string pNameFieldDesc, DropDownList pDropDownl, bool pAddBranco)
        {
            if (pAddBranco)
                AddLinhaBrancoNaLista(pDs);

            pDropDownl.DataSource = pDs;
            pDropDownl.DataValueField = pNameFieldCodigo;
            pDropDownl.DataTextField = pNameFieldDesc;
            pDropDownl.DataBind();
        }

        /// <summary>
        /// With `pExibirCodigo` true, items are built by hand as "code - description" with the code
        /// as value; for code "7" and description "Ativo" the text is "7 - Ativo" and the value
        /// "7". In that branch the blank entry is a `ListItem`, so `pDs` is left unchanged and
        /// existing items are cleared first.
        /// </summary>
        public static void AtribuirDataSetLista(DataSet pDs, string pNameFieldCodigo,
             string pNameFieldDesc, DropDownList pDropDownl, bool pAddBranco, bool pExibirCodigo)
        {
            if (pExibirCodigo)
            {
                pDropDownl.Items.Clear();

                if (pAddBranco)
                    pDropDownl.Items.Add(new ListItem(string.Empty, string.Empty));

                // Rows are walked through the `indice` cursor of `DataSetTipificadosBase` from 0
                // up to `Count`, reading fields by name at the current position.
                var aux = new DataSetTipificadosBase(pDs);
                aux.indice = 0;

                while (aux.indice < aux.Count)
                {
                    pDropDownl.Items.Add(new ListItem(aux.GetConteudoString(pNameFieldCodigo) + " - " + aux.GetConteudoString(pNameFieldDesc),
                        aux.GetConteudoString(pNameFieldCodigo)));

                    aux.indice++;
                }
            }
            else
            {
                // Without codes it behaves like the five-argument overload, including inserting
                // the blank row into `pDs`.
                if (pAddBranco)
                    AddLinhaBrancoNaLista(pDs);

                pDropDownl.DataSource = pDs;
                pDropDownl.DataValueField = pNameFieldCodigo;
                pDropDownl.DataTextField = pNameFieldDesc;
                pDropDownl.DataBind();
            }
        }

        /// <summary>
        /// A blank row here becomes a checkbox with empty text and value.
        /// </summary>
        public static void AtribuirDataSetLista(DataSet pDs, string pNameFieldCodigo,
         string pNameFieldDesc, CheckBoxList pCheckBoxList, bool pAddBranco)
        {
            if (pAddBranco)
                AddLinhaBrancoNaLista(pDs);

            pCheckBoxList.DataSource = pDs;
            pCheckBoxList.DataValueField = pNameFieldCodigo;
            pCheckBoxList.DataTextField = pNameFieldDesc;
            pCheckBoxList.DataBind();
        }

        /// <summary>
        /// Accepts any `ListControl`; a `DropDownList` or `CheckBoxList` argument binds to the more
        /// specific overloads above.
        /// </summary>
        public static void AtribuirDataSetLista(DataSet pDs, string pNameFieldCodigo,
            string pNameFieldDesc, ListControl pListControl, bool pAddBranco)
        {
            if (pAddBranco)
                AddLinhaBrancoNaLista(pDs);

            pListControl.DataSource = pDs;
            pListControl.DataValueField = pNameFieldCodigo;
            pListControl.DataTextField = pNameFieldDesc;
            pListControl.DataBind();
        }

        /// <summary>
        /// Names columns by control ID rather than UniqueID.
        /// </summary>
        public static DataSet getDataSetPaginaVariavel(Page Pagina)
        {
            return getDataSetPaginaVariavel(Pagina, false);
        }

        /// <summary>
        /// Starts the search at `Pagina.Controls[0]`, so the page must have at least one control.
        /// `ExtraiCampos` appends each column and its value in the same order, so the array lines
        /// up with the columns when added as the single row.
        /// </summary>
        public static DataSet getDataSetPaginaVariavel(Page Pagina, bool pUsarUniqueID)
        {
            DataTable dt = new DataTable("DadosDaVariavel");
            DataSet ds = new DataSet();
            object[] arrayvalor = new object[0];
            ExtraiCampos(Pagina.Controls[0], ref dt, ref arrayvalor, pUsarUniqueID);

            // With no input controls found, the table has no columns and one empty row.
            dt.Rows.Add(arrayvalor);
            ds.Tables.Add(dt);

            return ds;
        }

        /// <summary>
        /// Returns `Text` for the two text-box types, `SelectedValue` for the two combo types, and
        /// "" for any other control.
        /// </summary>
        private static string PegarValorControle(Control pControle)
        {
            string vValor = "";

            if ((pControle is TextBox) || (pControle is JDTextBox) ||
                (pControle is ComboBox) || (pControle is JDComboBox))
            {
                if (pControle is TextBox)
                    vValor = ((TextBox)pControle).Text;
                else if (pControle is JDTextBox)
                    vValor = ((JDTextBox)pControle).Text;
                else if (pControle is ComboBox)
                    vValor = ((ComboBox)pControle).SelectedValue;
                else if (pControle is JDComboBox)
                    vValor = ((JDComboBox)pControle).SelectedValue;
            }

            return vValor;
        }

        /// <summary>
        /// Other control types are ignored. `pValor` comes from a `DataRow`, where a missing value
        /// is `DBNull`, whose `ToString` gives an empty string.
        /// </summary>
        private static void AtribuirValorcontrole(Control pControle, object pValor)
        {
            if ((!(pControle is TextBox)) && (!(pControle is JDTextBox)) &&
               (!(pControle is ComboBox)) && (!(pControle is JDComboBox)) &&
               (!(pControle is CheckBox)) && (!(pControle is System.Web.UI.WebControls.TextBox))
                && (!(pControle is Label)))
            {
                return;
            }

            // The unqualified `TextBox` exposes `Tipo`, so it is a different type from
            // `System.Web.UI.WebControls.TextBox`, which has its own branch below. Its branch is
            // tested first, so it wins for any control that is both.
            if (pControle is TextBox)
            {
                // Date-typed boxes get the current culture's short date pattern ("{0:d}"); every
                // other type gets the value's `ToString`.
                if (((TextBox)pControle).Tipo == DataType.Data)
                    ((TextBox)pControle).Text = String.Format("{0:d}", pValor);
                else
                    ((TextBox)pControle).Text = pValor.ToString();
            }
            else if (pControle is JDTextBox)
            {
                if (((JDTextBox)pControle).Tipo == IXTERENControles.DataType.Data)
                    ((JDTextBox)pControle).Text = String.Format("{0:d}", pValor);
                else
                    ((JDTextBox)pControle).Text = pValor.ToString();
            }
            else if (pControle is ComboBox)
                ((ComboBox)pControle).SelectedValue = pValor.ToString();
            else if (pControle is JDComboBox)
                ((JDComboBox)pControle).SelectedValue = pValor.ToString();
            else if (pControle is System.Web.UI.WebControls.TextBox)
                ((System.Web.UI.WebControls.TextBox)pControle).Text = pValor.ToString();
            else if (pControle is Label)
                ((Label)pControle).Text = pValor.ToString();
            else
                ((CheckBox)pControle).Checked = (pValor.ToString() == "S");
        }

        /// <summary>
        /// Converts a control's text to the column's CLR type. For int, `DateTime`, float and
        /// double an empty string becomes null, and parsing uses the current culture, so "12,5"
        /// gives 12.5 under pt-BR. Whitespace-only or unparseable text throws `FormatException`;
        /// float columns also receive a double; any other type gets the string unchanged.
        /// </summary>
        private static object RetornaValor(Type pTipo, string pValor)
        {
            if (pTipo == typeof(string))
                return pValor;
            else if (pTipo == typeof(int))
            {
                if (pValor == "")
                    return null;
                return Convert.ToInt32(pValor);
            }
            else if (pTipo == typeof(DateTime))
            {
                if (pValor == "")
                    return null;
                return Convert.ToDateTime(pValor);
            }
            else if (pTipo == typeof(float) || pTipo == typeof(double))
            {
                if (pValor == "")
                    return null;
                return Convert.ToDouble(pValor);
            }

            return pValor;
        }

        /// <summary>
        /// Same as the four-argument overload with `pUsarUniqueID` false.
        /// </summary>
        private static void ExtraiCampos(Control pControle, ref DataTable dt, ref object[] arrayvalor)
        {
            ExtraiCampos(pControle, ref dt, ref arrayvalor, false);
        }

        /// <summary>
        /// Depth-first walk. A recognised input control is captured and its children are not
        /// visited, while any other control recurses into its children in order. A name already
        /// used by a column makes `Columns.Add` throw `DuplicateNameException`, which with plain
        /// IDs happens when two naming containers hold the same ID.
        /// </summary>
        private static void ExtraiCampos(Control pControle, ref DataTable dt, ref object[] arrayvalor, bool pUsarUniqueID)
        {
            object vValor = string.Empty;
            DataType tipo = DataType.Text;
            IXTERENControles.DataType tipoEdit = IXTERENControles.DataType.Text;

            if (pControle is TextBox || pControle is JDTextBox ||
                pControle is ComboBox || pControle is JDComboBox ||
                pControle is CheckBox || pControle is Faixa ||
                pControle is JDFaixa)
            {
                // A range control yields two columns, ID + "INI" and ID + "FIM", typed from its
                // `Tipo` and holding its `Inicial` and `Final` texts.
                if (pControle is Faixa)
                {
                    DataType vTipoEdit = ((Faixa)pControle).Tipo;
                    dt.Columns.Add(pControle.ID + "INI",
                        ConvDataType.TypeEditPadraoToTypeSistem(vTipoEdit));
                    dt.Columns.Add(pControle.ID + "FIM",
                        ConvDataType.TypeEditPadraoToTypeSistem(vTipoEdit));

                    // The array grows by one per column, so value positions keep matching column
                    // positions.
                    Array.Resize(ref arrayvalor, arrayvalor.Length + 1);
                    arrayvalor[arrayvalor.Length - 1] =
                        RetornaValor(ConvDataType.TypeEditPadraoToTypeSistem(vTipoEdit),
                                     ((Faixa)pControle).Inicial.Text);

                    Array.Resize(ref arrayvalor, arrayvalor.Length + 1);
                    arrayvalor[arrayvalor.Length - 1] =
                        RetornaValor(ConvDataType.TypeEditPadraoToTypeSistem(vTipoEdit),
                                     ((Faixa)pControle).Final.Text);

                    return;
                }
                else if (pControle is JDFaixa)
                {
                    IXTERENControles.DataType vTipoEdit = ((JDFaixa)pControle).Tipo;
                    dt.Columns.Add(pControle.ID + "INI",
                        ConvDataType.TypeEditAjaxToTypeSistem(vTipoEdit));
                    dt.Columns.Add(pControle.ID + "FIM",
                        ConvDataType.TypeEditAjaxToTypeSistem(vTipoEdit));

                    Array.Resize(ref arrayvalor, arrayvalor.Length + 1);
                    arrayvalor[arrayvalor.Length - 1] =
                        RetornaValor(ConvDataType.TypeEditAjaxToTypeSistem(vTipoEdit),
                                     ((JDFaixa)pControle).Inicial.Text);

                    Array.Resize(ref arrayvalor, arrayvalor.Length + 1);
                    arrayvalor[arrayvalor.Length - 1] =
                        RetornaValor(ConvDataType.TypeEditAjaxToTypeSistem(vTipoEdit),
                                     ((JDFaixa)pControle).Final.Text);

                    return;
                }
                else
                {
                    if (pControle is TextBox)
                    {
                        tipo = ((TextBox)pControle).Tipo;
                        vValor = RetornaValor(ConvDataType.TypeEditPadraoToTypeSistem(tipo), ((TextBox)pControle).Text);
                    }
                    else if (pControle is JDTextBox)
                    {
                        tipoEdit = ((JDTextBox)pControle).Tipo;
                        vValor = RetornaValor(ConvDataType.TypeEditAjaxToTypeSistem(tipoEdit), ((JDTextBox)pControle).Text);
                    }
                    else if (pControle is ComboBox)
                    {
                        // Combo values are taken as text, whatever the items hold.
                        vValor = ((ComboBox)pControle).SelectedValue;
                        tipo = DataType.Text;
                    }
                    else if (pControle is JDComboBox)
                    {
                        vValor = ((JDComboBox)pControle).SelectedValue;
                        tipoEdit = IXTERENControles.DataType.Text;
                    }
                    else
                    {
                        // Checkboxes are stored as "S" or "N".
                        vValor = ((CheckBox)pControle).Checked ? "S" : "N";
                        tipo = DataType.Text;
                    }

                    // Column names are UniqueID when requested, otherwise ID;
                    // `AlimentarTelaComBaseNoDataSet` later matches either form.
                    string vNomeControle = (!pUsarUniqueID ? pControle.ID : pControle.UniqueID);

                    // JD controls map their type through `TypeEditAjaxToTypeSistem` and the others
                    // through `TypeEditPadraoToTypeSistem`, each using the matching `tipoEdit` or
                    // `tipo` variable set above.
                    if (pControle is JDTextBox || pControle is JDComboBox)
                    {
                        dt.Columns.Add(vNomeControle,
                            ConvDataType.TypeEditAjaxToTypeSistem(tipoEdit));
                    }
                    else
                    {
                        dt.Columns.Add(vNomeControle,
                            ConvDataType.TypeEditPadraoToTypeSistem(tipo));
                    }

                    Array.Resize(ref arrayvalor, arrayvalor.Length + 1);
                    arrayvalor[arrayvalor.Length - 1] = vValor;
                }
                return;
            }
            else if (pControle.Controls.Count > 0)
            {
                for (int vCont = 0; vCont < pControle.Controls.Count; vCont++)
                {
                    ExtraiCampos(pControle.Controls[vCont], ref dt, ref arrayvalor, pUsarUniqueID);
                }
            }
        }

        /// <summary>
        /// Pre-order search that returns the first control whose ID or UniqueID equals `id`, or
        /// null. Unlike `Control.FindControl`, it descends through nested naming containers.
        /// </summary>
        public static Control IXTERENFindControl(string id, Control pCtrl)
        {
            if (pCtrl.ID == id || pCtrl.UniqueID == id)
                return pCtrl;

            for (int i = 0; i < pCtrl.Controls.Count; i++)
            {
                Control ctl = IXTERENFindControl(id, pCtrl.Controls[i]);
                if (ctl != null)
                    return ctl;
            }

            return null;
        }

        /// <summary>
        /// Writes row 0 of the first table back to the page, so at least one row is required.
        /// Columns with no matching control are skipped; the two-column range captures only find
        /// controls whose IDs end in "INI" or "FIM".
        /// </summary>
        public static void AlimentarTelaComBaseNoDataSet(Page pPagina, DataSet pDataSet)
        {
            for (int vCont = 0; vCont < pDataSet.Tables[0].Columns.Count; vCont++)
            {
                Control vControle = IXTERENFindControl(pDataSet.Tables[0].Columns[vCont].ColumnName,
                                                   pPagina.Controls[0]);
                if (vControle != null)
                {
                    AtribuirValorcontrole(vControle, pDataSet.Tables[0].Rows[0][vCont]);
                }
            }
        }

        /// <summary>
        /// Retorna uma string com o tipo MIME de um arquivo pela Extensao informada.
        /// </summary>
        /// <param name="pExtensao">Extensao do arquivo que deseja Recuperar seu MIME</param>
        /// <returns>String do tipo MIME</returns>
        public static string ExtensaoArquivoToMime(string pExtensao)
        {
            if (pExtensao == ".html") return "text/html";
            if (pExtensao == ".mht") return "multipart/related";
            if (pExtensao == ".xls") return "application/vnd.ms-excel";
            if (pExtensao == ".csv") return "text/csv";
            if (pExtensao == ".pdf") return "application/pdf";
            if (pExtensao == ".tif") return "image/tiff";
            if (pExtensao == ".doc") return "application/msword";
            if (pExtensao == ".zip") return "application/x-zip";
            if (pExtensao == ".txt") return "text/plain";
            return "*/*";
        }

        /// <summary>
        /// Salvar arquivo na Sessão da página atual para ser aberto pela pagina de download
        /// </summary>
        /// <param name="pPagina"></param>
        /// <param name="pBytes">Array de bytes onde estão os dados</param>     
        /// <param name="pExtensao">Extensão do arquivo usada para definir o tipo</param>
        /// <param name="auxNrRandom"> variavel de saída para retorno do nome da variavel que contém o arquivo na sessão</param>
        public static void SalvarArquivoDownloadParaExibisao(Page pPagina, byte[] pBytes, string pExtensao, out string auxNrRandom)
        {
            // Stores no file name; `AbrirArquivoPagDownload` then builds "arquivo" plus the
            // extension.
            WebUtil.SalvarArquivoDownloadParaExibisao(pPagina, pBytes, null, pExtensao, out auxNrRandom);
        }

        /// <summary>
        /// Salvar arquivo na Sessão da página atual para ser aberto pela pagina de download
        /// </summary>
        /// <param name="pPagina"></param>
        /// <param name="pBytes">Array de bytes onde estão os dados</param>
        /// <param name="pNomeArq">Nome do Arquivo</param>
        /// <param name="pExtensao">Extensão do arquivo usada para definir o tipo</param>
        /// <param name="auxNrRandom"> variavel de saída para retorno do nome da variavel que contém o arquivo na sessão</param>
        public static void SalvarArquivoDownloadParaExibisao(Page pPagina, byte[] pBytes, string pNomeArq, string pExtensao, out string auxNrRandom)
        {
            // All three Session entries share the returned suffix, which callers pass as the `id`
            // query parameter. The key prefixes, including their mixed casing, must match those
            // read in `AbrirArquivoPagDownload`.
            auxNrRandom = GerarIdentificadorAleatorio();
            pPagina.Session["GERAL.download" + auxNrRandom] = pBytes;
            pPagina.Session["Geral.Extensao" + auxNrRandom] = pExtensao;
            pPagina.Session["Geral.NomeArq" + auxNrRandom] = pNomeArq;
        }

        /// <summary>
        /// Eight bytes from a cryptographic generator, read as an unsigned 64-bit number, give a
        /// decimal string of 1 to 20 digits that needs no URL encoding.
        /// </summary>
        private static string GerarIdentificadorAleatorio()
        {
            byte[] auxBytes = new byte[8];
            using (RandomNumberGenerator auxRng = RandomNumberGenerator.Create())
            {
                auxRng.GetBytes(auxBytes);
            }
            return BitConverter.ToUInt64(auxBytes, 0).ToString();
        }

        /// <summary>
        /// Abrir arquivo em Uma nova Tela.
        /// </summary>
        /// <param name="pPagina"></param>
        /// <param name="pBytes">Array de bytes onde estão os dados</param>
        /// <param name="pExtensao">Extensão do arquivo usada para definir o tipo</param>
        public static void AbrirArquivoEmTelaNova(Page pPagina, byte[] pBytes, string pExtensao)
        {
            // Delegates with no file name and no extra query parameters.
            WebUtil.AbrirArquivoEmTelaNova(pPagina, pBytes, null, pExtensao);
        }

        /// <summary>
        /// Abrir arquivo em Uma nova Tela.
        /// </summary>
        /// <param name="pPagina"></param>
        /// <param name="pBytes">Array de bytes onde estão os dados</param>     
        /// <param name="pNomeArq">Nome do Arquivo</param>
        /// <param name="pExtensao">Extensão do arquivo usada para definir o tipo</param>
        public static void AbrirArquivoEmTelaNova(Page pPagina, byte[] pBytes, string pNomeArq, string pExtensao)
        {
            WebUtil.AbrirArquivoEmTelaNova(pPagina, pBytes, pNomeArq, pExtensao, null);
        }

        /// <summary>
        /// Abrir arquivo em Uma nova Tela.
        /// </summary>
        /// <param name="pPagina"></param>
        /// <param name="pBytes">Array de bytes onde estão os dados</param>    
        /// <param name="pNomeArq">Nome do Arquivo</param>
        /// <param name="pExtensao">Extensão do arquivo usada para definir o tipo</param>
        /// <param name="pParamQueryString">Dicionário com a chave e o valor para Querystring na Página JDDownload</param>
        public static void AbrirArquivoEmTelaNova(Page pPagina, byte[] pBytes, string pNomeArq, string pExtensao, Dictionary<string, string> pParamQueryString)
        {
            // Builds "…/lib/JDDownload.aspx?id=…" plus each extra pair as given. With `id` "42",
            // pair modo=x and a current `JDSession` of "abc", the URL ends
            // "?id=42&modo=x&JDSession=abc".
            string auxSessao;
            WebUtil.SalvarArquivoDownloadParaExibisao(pPagina, pBytes, pNomeArq, pExtensao, out auxSessao);
            string url = System.Web.VirtualPathUtility.ToAbsolute("~/lib/JDDownload.aspx");
            string queryString = "id=" + auxSessao;
            if (pParamQueryString != null)
            {
                foreach (var auxData in pParamQueryString)
                {
                    queryString += "&" + auxData.Key + "=" + auxData.Value;
                }
            }
            // The current page's `JDSession` is carried over unless the caller already supplied
            // one.
            if (pPagina.Request.QueryString["JDSession"] != null && !queryString.Contains("&JDSession="))
            {
                queryString += "&JDSession=" + pPagina.Request.QueryString["JDSession"];
            }
            // The script key includes the id, so several downloads started in one postback each
            // register their own `window.open`. `JavaScriptStringEncode` escapes the URL for the
            // single-quoted script string.
            ScriptManager.RegisterStartupScript(pPagina, pPagina.GetType(),
              "Download" + auxSessao, "javascript:window.open(" + "'" + HttpUtility.JavaScriptStringEncode(url + "?" + queryString) + "', '','');", true);
        }

        public static void AbrirArquivoPagDownload(System.Web.UI.Page pPagina, bool pInline)
        {
            // Serves a file stored by `SalvarArquivoDownloadParaExibisao`, with the Session suffix
            // arriving as `id`.
            string auxId = pPagina.Request.Params["id"];
            string auxChave = "GERAL.download" + auxId;
            if (pPagina.Session[auxChave] != null)
            {
                try
                {
                    byte[] vData = (byte[])pPagina.Session[auxChave];
                    string vNomeArq = Convert.ToString(pPagina.Session["Geral.NomeArq" + auxId]);
                    // Without a stored name the file is named "arquivo" plus the stored extension,
                    // for example "arquivo.pdf".
                    if (string.IsNullOrEmpty(vNomeArq))
                        vNomeArq = "arquivo" + Convert.ToString(pPagina.Session["Geral.Extensao" + auxId]);
                    WebUtil.AbrirArquivo(pPagina, vData, vNomeArq, pInline);
                }
                finally
                {
                    // The finally block runs even when `AbrirArquivo` ends the response, so each
                    // stored file is served once and its Session entries are released.
                    pPagina.Session.Remove(auxChave);
                    pPagina.Session.Remove("Geral.NomeArq" + auxId);
                    pPagina.Session.Remove("Geral.Extensao" + auxId);
                }
            }
            else
            {
                // An unknown, consumed or expired id ends the request with an empty response.
                pPagina.Response.End();
            }

        }
        /// <summary>
        /// Difinir Visualização para abrir o arquivo no próprio Navegador ou possibilitar Download
        /// </summary>
        /// <param name="pPagina"></param>
        /// <param name="pBytes">Array de bytes onde estão os dados</param>
        /// <param name="pExtensao">Extensão do arquivo usada para definir o tipo</param>
        public static void AbrirArquivo(System.Web.UI.Page pPagina, byte[] pBytes, string pExtensao)
        {
            // Always opens inline, with the name "arquivo" plus the given extension.
            WebUtil.AbrirArquivo(pPagina, pBytes, "arquivo" + pExtensao, true);
        }
        /// <summary>
        /// Difinir Visualização para abrir o arquivo no próprio Navegador ou possibilitar Download
        /// </summary>
        /// <param name="pPagina"></param>
        /// <param name="pBytes">Array de bytes onde estão os dados</param>
        /// <param name="pNomeArquivo">Nome do arquivo, com sua extensão para possibilitar abertura</param>
        public static void AbrirArquivo(System.Web.UI.Page pPagina, byte[] pBytes, string pNomeArquivo, bool pInline)
        {
            if (string.IsNullOrEmpty(pNomeArquivo))
                pNomeArquivo = "arquivo";
            pPagina.Response.Clear();
            pPagina.Response.ClearContent();
            pPagina.Response.ClearHeaders();
            pPagina.Response.CacheControl = "Private"; // HTTP 1.1 - required by IE
            pPagina.Response.Expires = 0; // Forces reload from server
            // "inline" asks the browser to display the file, and "attachment" asks it to save; the
            // name is placed in quotes as given.
            if (pInline)
                pPagina.Response.AddHeader("content-disposition", "inline; filename=\"" + pNomeArquivo + "\"");
            else
                pPagina.Response.AddHeader("content-disposition", "attachment; filename=\"" + pNomeArquivo + "\"");
            pPagina.Response.AddHeader("Content-Length", pBytes.Length.ToString());
            // The content type comes from the file name's extension through
            // `ExtensaoArquivoToMime`.
            pPagina.Response.ContentType = WebUtil.ExtensaoArquivoToMime(Path.GetExtension(pNomeArquivo));

            pPagina.Response.BufferOutput = true;
            pPagina.Response.BinaryWrite(pBytes);
            pPagina.Response.Flush();
            // `Response.End` stops the request with `ThreadAbortException`, so code after a call
            // to this method in the same request does not run.
            pPagina.Response.End();
        }

        public static string RetornarLoginUsuario(System.Web.UI.Page pPagina)
        {
            // Reads the user from the page's `User` principal.
            return RetornarLoginUsuario(pPagina.User);
        }

        /// <summary>
        /// Retorna o login do usuário logado na página
        /// </summary>
        /// <param name="pUser"></param>
        /// <returns></returns>
        public static string RetornarLoginUsuario(IPrincipal pUser)
        {
            // With multiple authentications enabled, the name inside the decrypted custom
            // authentication cookie takes priority when it is present and non-empty.
            if (JDNavegWeb.UtilizarMultiplasAutenticacoes)
            {
                HttpCookie auxCookie = JDCustomAuthentication.GetAutCookie();
                if (auxCookie != null)
                {
                    JDCustomIdentity identity = JDCustomAuthentication.Decrypt(auxCookie.Value);
                    if (identity != null && !string.IsNullOrEmpty(identity.Name))
                        return identity.Name;
                }
            }

            string[] vUsuarioAD = pUser.Identity.Name.Split(new char[] { '\\' });
            if (vUsuarioAD.Length > 1)
                return vUsuarioAD[1];
            else
                return pUser.Identity.Name;
        }
        /// <summary>
        /// Add Enum to Combox
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pCombo"></param>
        /// <param name="pEnum"></param>
        public static void AddEnum<T>(ComboBox pCombo, T pEnum) where T : Enum
        {
            // Appends to the combo's inner `DropDownList`, with the enum's description as text and
            // its value as the item value.
            pCombo.DropDownList.Items.Add(EnumToListItem(pEnum));
        }
        /// <summary>
        /// Add Enum to Combox
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pCombo"></param>
        /// <param name="pEnum"></param>
        public static void AddEnum<T>(JDComboBox pCombo, T pEnum) where T : Enum
        {
            // Same as the `ComboBox` overload, for `JDComboBox`.
            pCombo.DropDownList.Items.Add(EnumToListItem(pEnum));
        }
        /// <summary>
        /// Transforma Enum para ListItem
        /// </summary>
        /// <typeparam name="T">Tipo de Enum</typeparam>
        /// <param name="pEnum">Enum do Tipo T</param>
        /// <returns>Um ListItem com Texto e Descrição do Enum</returns>
        public static ListItem EnumToListItem<T>(T pEnum) where T : Enum
        {
            // Recupera Descrição e Valor
            KeyValuePair<string, string> auxDescValPair = pEnum.ToDescriptionValuePair();
            // Retorna Item
            return new ListItem(auxDescValPair.Key, auxDescValPair.Value);
        }
    }
}
