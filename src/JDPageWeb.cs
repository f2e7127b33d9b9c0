/*
 * Base page for the application's screens, built on the ASP.NET page lifecycle. PreInit clears the
 * per-routine audit session keys, and PreLoad fills the session from the cookie, runs the
 * first-load hooks and shows any pending session messages. Load sets the title, LoadComplete
 * checks that a postback belongs to the last page opened in the session, and PreRender adds the
 * stylesheet and embedded scripts. ProcessarConfirmacao chains validation, BaixarMemoria and
 * ProcessoPosConfirmacao, stopping at the first false and turning a JDErro into an alert. Messages
 * reach the browser as startup scripts that call JDAlert.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using IXTEREN.Token;
using IXTEREN.Util;

namespace IXTEREN.Navigation
{
  public class JDPageWeb : Page
  {
    /// <summary>
    /// Created only when the browser reports itself as "IE" (see CreateChildControls); otherwise it
    /// stays null.
    /// </summary>
    private Table tabelaFoco;

    /// <summary>
    /// When true, IntCriticar validates only the groups listed in GrupoParaCritica and skips the
    /// full-page Validate.
    /// </summary>
    public bool CriticarSomenteGrupo;

    /// <summary>
    /// Semicolon-separated group names, e.g. "A;B" validates A, then B, stopping at the first
    /// invalid group. The default "" splits into one empty name, and Validate("") checks the
    /// validators that have no group.
    /// </summary>
    public string GrupoParaCritica = "";

    /// <summary>
    /// A session value that is not a bool makes the "as" cast yield null, so the result is false,
    /// as it is with no context or no key.
    /// </summary>
    public bool Auditoria
    {
      get
      {
        if (HttpContext.Current != null && HttpContext.Current.Session["User.Auditoria"] != null)
        {
          var dado = HttpContext.Current.Session["User.Auditoria"] as bool?;
          return dado.GetValueOrDefault();
        }

        return false;
      }
    }

    /// <summary>
    /// Kept in ViewState, so it lasts only across postbacks of this page; a missing value converts
    /// to false. When true, ControlarSessao skips page tracking.
    /// </summary>
    public bool HabilitarAberturaTelaUrlDireto
    {
      get { return Convert.ToBoolean(ViewState["hbAbtlUrlD"]); }
      set { ViewState["hbAbtlUrlD"] = value; }
    }

    /// <summary>
    /// Set by one request and shown by the next OnPreLoad, which clears it so it appears once.
    /// </summary>
    public string MensagemAberturaTela
    {
      get { return Session["MASTERPAGE.MSG"] == null ? string.Empty : (string)Session["MASTERPAGE.MSG"]; }
      set { Session["MASTERPAGE.MSG"] = value; }
    }

    public string MensagemValidacaoToken
    {
      get { return Session["MsgBrToken"] == null ? string.Empty : (string)Session["MsgBrToken"]; }
      set { Session["MsgBrToken"] = value; }
    }

    public string QueryStringCamposObrigatorios
    {
      get { return Session["QueryStringCamposObrigatorios"] == null ? string.Empty : Session["QueryStringCamposObrigatorios"].ToString(); }
      set { Session["QueryStringCamposObrigatorios"] = value; }
    }

    public string MasterPageCamposObrigatorios
    {
      get { return Session["MasterPageCamposObrigatorios"] == null ? string.Empty : Session["MasterPageCamposObrigatorios"].ToString(); }
      set { Session["MasterPageCamposObrigatorios"] = value; }
    }

    #region "Controles"

    /// <summary>
    /// The fixed key "iniscript" means a second call with the same type in the same request is not
    /// registered again.
    /// </summary>
    public void ExecutarScript(string pScript)
    {
      ScriptManager.RegisterStartupScript(this, GetType(), "iniscript", pScript + ";", true);
    }

    /// <summary>
    /// Escapes the text for a double-quoted JavaScript literal. Backslashes are doubled first so
    /// the \n sequences added afterwards are not doubled, e.g. "a\b" + CRLF + "c" becomes a\\b\nc
    /// in the script.
    /// </summary>
    public void MsgAlerta(string pMensagem)
    {
      // Substitui o caracter \ por \\
      pMensagem = pMensagem.Replace(@"\", @"\\");
      // Substitui o caracter \n(LineFeed do Windows) ou \r\n(CarriageReturn e LineFeed wi Windows) por \\n
      pMensagem = pMensagem.Replace(Environment.NewLine, @"\n");
      // Substitui o caracter \n(LineFeed do Unix) por \\n
      pMensagem = pMensagem.Replace("\n", @"\n");
      // A double quote would end the JDAlert string literal, so it becomes a single quote.
      pMensagem = pMensagem.Replace("\"", "'");
      // Fixed key "MsgAlert": within one request only the first alert registered for this type is
      // emitted.
      ScriptManager.RegisterStartupScript(this, GetType(), "MsgAlert", "JDAlert(\"" + pMensagem + "\");", true);
    }

    /// <summary>
    /// Focus moves only when a field name is set, the control is found under the form and a
    /// ScriptManager exists; the message is shown in every case.
    /// </summary>
    public void MsgAlerta(JDErro pErro)
    {
      if (!string.IsNullOrEmpty(pErro.Campo))
      {
        var controle = WebUtil.IXTERENFindControl(pErro.Campo, Form);
        if (controle != null)
        {
          var scriptManager = ScriptManager.GetCurrent(this);
          if (scriptManager != null)
          {
            scriptManager.SetFocus(controle);
          }
        }
      }

      MsgAlerta(pErro.Message);
    }

    #endregion "Controles"

    #region "Methods"

    /// <summary>
    /// In single-session mode, records the URL of each first GET in Session["PAGINA"]. A postback
    /// from a different URL sets FECHAR_PAGINA and redirects. The next request sees the flag,
    /// removes it and sends a script that alerts and closes the window.
    /// </summary>
    private void ControlarSessao()
    {
      if (!JDNavegWeb.UtilizarMultiplasSessoes)
      {
        if (Session["FECHAR_PAGINA"] != null)
        {
          Session.Remove("FECHAR_PAGINA");
          StringBuilder sb = new StringBuilder();
          sb.AppendLine("alert('Ação não permitida!\\nO usuário já está autenticado em outra sessão.\\nEssa janela será fechada.');");
          sb.AppendLine("var oMe = window.self;");
          sb.AppendLine("oMe.opener = window.self;");
          sb.AppendLine("oMe.close();");
          ScriptManager.RegisterStartupScript(this, GetType(), "FECHAR_PAGINA", sb.ToString(), true);
          // Returning here keeps PAGINA pointing at the page opened in the other window, because
          // the redirected GET never reaches the recording step.
          return;
        }

        HttpContext context = HttpContext.Current;

        // Lower-casing makes the "/lib/" exclusion case-insensitive.
        if (!context.Request.Url.ToString().ToLower().Contains("/lib/")
            && !HabilitarAberturaTelaUrlDireto)
        {
          if (!IsPostBack)
          {
            context.Session["PAGINA"] = Server.UrlDecode(context.Request.Url.ToString());
          }
          else if (context.Session["PAGINA"] != null && (context.Session["PAGINA"].ToString() != Server.UrlDecode(context.Request.Url.ToString())))
          {
            // pagina nao esta correspondendo com a ultima aberta!
            Session["FECHAR_PAGINA"] = 'S';
            // Passes the current path and query, so the following request for this URL hits the
            // flag check above.
            JDNavegWeb.Redirecionar(context.Request.Url.PathAndQuery);
          }
        }
      }
    }

    /// <summary>
    /// Runs after Load, so the page's own load handlers have already run when the session check
    /// happens.
    /// </summary>
    protected override void OnLoadComplete(EventArgs e)
    {
      ControlarSessao();
      base.OnLoadComplete(e);
    }

    #endregion "Methods"

    #region "Virtuals"

    protected override void OnPreInit(EventArgs e)
    {
      // Limpa a sessão da rotina anterior de Auditoria
      // (Para ser uma auditoria por rotina)
      Session.Remove("SESSAO_ROTINA_AUDITORIA");
      Session.Remove("SESSAO_GERAR_DADOS_AUDITORIA");
      base.OnPreInit(e);
    }

    /// <summary>
    /// The session is filled from the cookie before the hooks run. Messages are shown after
    /// MontarAmbienteInicial, so a message that hook sets in this request is shown now.
    /// </summary>
    protected override void OnPreLoad(EventArgs e)
    {
      JDNavegWeb.PreencherSessaoCookie();
      ValidarSessaoUsuario();

      if (!IsPostBack)
      {
        MontarAmbienteInicial();
        MontarMemoria();
      }

      if (MensagemAberturaTela != string.Empty)
      {
        MsgAlerta(MensagemAberturaTela);
        MensagemAberturaTela = string.Empty;
      }

      if (MensagemValidacaoToken != string.Empty)
      {
        MsgAlerta(MensagemValidacaoToken);
        MensagemValidacaoToken = string.Empty;
      }

      base.OnPreLoad(e);
    }

    /// <summary>
    /// The TabelaFoco table is added only for browsers reported as "IE".
    /// </summary>
    protected override void CreateChildControls()
    {
      base.CreateChildControls();
      if (Page.Request.Browser.Browser != "IE")
      {
        return;
      }

      tabelaFoco = new Table { ID = "TabelaFoco" };
      Controls.Add(tabelaFoco);
    }

    /// <summary>
    /// With a ScriptManager, scripts go through its Scripts collection, and only that path adds
    /// FocuUpdPnl.js. Without one, they are registered as ClientScript web resources.
    /// </summary>
    protected override void OnPreRender(EventArgs e)
    {
      base.OnPreRender(e);
      if (DesignMode)
      {
        return;
      }

      CarregarCss(Page);
      ScriptManager scriptManager = ScriptManager.GetCurrent(Page);
      if (scriptManager != null)
      {
        scriptManager.Scripts.Add(new ScriptReference("IXTEREN.Navigation.Scripts.FocuUpdPnl.js", "IXTEREN.Navigation"));
        scriptManager.Scripts.Add(new ScriptReference("IXTEREN.Navigation.Scripts.jd-combined.js", "IXTEREN.Navigation"));
        if (JDNavegWeb.UtilizarMultiplasSessoes)
        {
          scriptManager.Scripts.Add(new ScriptReference("IXTEREN.Navigation.Scripts.JDSession.js", "IXTEREN.Navigation"));
        }
      }
      else
      {
        ClientScript.RegisterClientScriptResource(typeof(JDPageWeb), "IXTEREN.Navigation.Scripts.jd-combined.js");

        if (JDNavegWeb.UtilizarMultiplasSessoes)
        {
          ClientScript.RegisterClientScriptResource(typeof(JDPageWeb), "IXTEREN.Navigation.Scripts.JDSession.js");
        }
      }
    }

    /// <summary>
    /// A session-level system name takes precedence over the application-wide one.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
      if (HttpContext.Current != null && HttpContext.Current.Session != null && HttpContext.Current.Session["AppWeb.NomeSistema"] != null)
      {
        Title = HttpContext.Current.Session["AppWeb.NomeSistema"].ToString();
      }
      else
      {
        Title = Application[NomeVariavelAmbiental.NomeSistema].ToString();
      }

      base.OnLoad(e);
    }

    /// <summary>
    /// Hook for page-specific checks, run by IntCriticar only after the validators pass; returning
    /// false stops ProcessarConfirmacao.
    /// </summary>
    public virtual bool Criticar()
    {
      return true;
    }

    /// <summary>
    /// Joins the error messages of the failed validators, one per line; MsgAlerta turns the line
    /// breaks into \n for the alert.
    /// </summary>
    private string capturarMensagens()
    {
      StringBuilder mensagens = new StringBuilder();
      foreach (IValidator validator in Validators)
      {
        if (!validator.IsValid)
        {
          mensagens.AppendLine(validator.ErrorMessage);
        }
      }

      return mensagens.ToString();
    }

    /// <summary>
    /// The group path returns false without an alert. The full-page path alerts with every failed
    /// validator's message before returning false.
    /// </summary>
    protected bool IntCriticar()
    {
      if (CriticarSomenteGrupo)
      {
        string[] grupos = GrupoParaCritica.Split(';');
        foreach (string grupo in grupos)
        {
          Validate(grupo);
          if (!IsValid)
          {
            return IsValid;
          }
        }
      }
      else
      {
        Validate();
        if (!IsValid)
        {
          MsgAlerta(capturarMensagens());
          return IsValid;
        }
      }

      return Criticar();
    }

    /// <summary>
    /// Called on the first GET, right after MontarAmbienteInicial.
    /// </summary>
    public virtual void MontarMemoria()
    {
    }

    /// <summary>
    /// Returning false stops ProcessarConfirmacao before ProcessoPosConfirmacao.
    /// </summary>
    public virtual bool BaixarMemoria()
    {
      return true;
    }

    public virtual void MontarAmbienteInicial()
    {
    }

    public virtual void ProcessoPosConfirmacao()
    {
    }

    /// <summary>
    /// Only JDErro is caught and shown as an alert; other exceptions propagate to the caller.
    /// </summary>
    public void ProcessarConfirmacao()
    {
      try
      {
        if (!IntCriticar())
        {
          return;
        }

        if (!BaixarMemoria())
        {
          return;
        }

        ProcessoPosConfirmacao();
      }
      catch (JDErro e)
      {
        MsgAlerta(e);
      }
    }

    private void CarregaControles(string id, string valor, ControlCollection pControle)
    {
      Control controle = pControle[0].FindControl(id);
      if (controle == null)
      {
        return;
      }

      if (controle is TextBox)
      {
        ((TextBox)controle).Text = valor;
      }
      else if (controle is IXTERENControles.JDTextBox)
      {
        ((IXTERENControles.JDTextBox)controle).Text = valor;
      }
      else if (controle is ComboBox)
      {
        ((ComboBox)controle).SelectedItem.Value = valor;
      }
      else if (controle is IXTERENControles.JDComboBox)
      {
        ((IXTERENControles.JDComboBox)controle).SelectedItem.Value = valor;
      }
      else if (controle is System.Web.UI.WebControls.RadioButton)
      {
        ((System.Web.UI.WebControls.RadioButton)controle).Checked = valor == "S";
      }
      else if (controle is System.Web.UI.WebControls.RadioButtonList)
      {
        ((System.Web.UI.WebControls.RadioButtonList)controle).SelectedIndex = Convert.ToInt16(valor);
      }
      else if (controle is System.Web.UI.WebControls.CheckBox)
      {
        ((System.Web.UI.WebControls.CheckBox)controle).Checked = valor == "S";
      }
      else if (controle is System.Web.UI.WebControls.DropDownList)
      {
        ((System.Web.UI.WebControls.DropDownList)controle).SelectedIndex = Convert.ToInt16(valor);
      }
      else if (controle is System.Web.UI.WebControls.TextBox)
      {
        ((System.Web.UI.WebControls.TextBox)controle).Text = valor;
      }
    }

    private void LerControles(StringDictionary pLista, ControlCollection pControle)
    {
      for (int i = 0; i < pControle.Count; i++)
      {
        if (pControle[i] is TextBox)
        {
          pLista.Add(pControle[i].ID, ((TextBox)pControle[i]).Text);
        }
        else if (pControle[i] is IXTERENControles.JDTextBox)
        {
          pLista.Add(pControle[i].ID, ((IXTERENControles.JDTextBox)pControle[i]).Text);
        }
        else if (pControle[i] is ComboBox)
        {
          pLista.Add(((ComboBox)pControle[i]).SelectedItem.Text, ((ComboBox)pControle[i]).SelectedItem.Value);
        }
        else if (pControle[i] is IXTERENControles.JDComboBox)
        {
          pLista.Add(((IXTERENControles.JDComboBox)pControle[i]).SelectedItem.Text,
            ((IXTERENControles.JDComboBox)pControle[i]).SelectedItem.Value);
        }
        else if (pControle[i] is Faixa)
        {
          pLista.Add(((Faixa)pControle[i]).Inicial.ID, ((Faixa)pControle[i]).Inicial.Text);
          pLista.Add(((Faixa)pControle[i]).Final.ID, ((Faixa)pControle[i]).Final.Text);
        }
        else if (pControle[i] is IXTERENControles.JDFaixa)
        {
          pLista.Add(((IXTERENControles.JDFaixa)pControle[i]).Inicial.ID, ((IXTERENControles.JDFaixa)pControle[i]).Inicial.Text);
          pLista.Add(((IXTERENControles.JDFaixa)pControle[i]).Final.ID, ((IXTERENControles.JDFaixa)pControle[i]).Final.Text);
        }
        else if (pControle[i] is System.Web.UI.WebControls.RadioButton)
        {
          pLista.Add(pControle[i].ID, ((System.Web.UI.WebControls.RadioButton)pControle[i]).Checked ? "S" : "N");
        }
        else if (pControle[i] is System.Web.UI.WebControls.RadioButtonList)
        {
          pLista.Add(pControle[i].ID, ((System.Web.UI.WebControls.RadioButtonList)pControle[i]).SelectedIndex.ToString());
        }
        else if (pControle[i] is System.Web.UI.WebControls.CheckBox)
        {
          pLista.Add(pControle[i].ID, ((System.Web.UI.WebControls.CheckBox)pControle[i]).Checked ? "S" : "N");
        }
        else if (pControle[i] is System.Web.UI.WebControls.DropDownList)
        {
          pLista.Add(pControle[i].ID, ((System.Web.UI.WebControls.DropDownList)pControle[i]).SelectedIndex.ToString());
        }
        else if (pControle[i] is System.Web.UI.WebControls.TextBox)
        {
          pLista.Add(pControle[i].ID, ((System.Web.UI.WebControls.TextBox)pControle[i]).Text);
        }
        else if (pControle[i].HasControls())
        {
          LerControles(pLista, pControle[i].Controls);
        }
      }
    }

    [Obsolete("Método só contem assinatura, sem implementação. Quem usa?")]
    public void SalvarConfiguracaoTela(string pSistema, string pRotina, string pCodUsuario)
    {
    }

    [Obsolete("Método só contem assinatura, sem implementação. Quem usa?")]
    public void CarregarConfiguracaoTela(string pSistema, string pRotina, string pCodUsuario)
    {
    }

    /// <summary>
    /// Returns script text for the caller to run, e.g. through ExecutarScript; for "dlg" it yields
    /// $('#dlg').modal({    backdrop: 'static',    keyboard: false});
    /// </summary>
    public string ConfiguraModal(string pNomeModal)
    {
      StringBuilder sb = new StringBuilder();

      sb.Append("$('#" + pNomeModal + "').modal({");
      sb.Append("    backdrop: 'static',");
      sb.Append("    keyboard: false");
      sb.Append("});");

      return sb.ToString();
    }

    public void RedirectToAppMenu()
    {
      JDNavegWeb.Redirecionar(JDNavegWeb.UrlAppMenuComToken);
    }

    #endregion "Virtuals"

    private void ValidarSessaoUsuario()
    {
      string menu = string.Empty;
      String[] partes = HttpContext.Current.Request.Path.Split('/');
      if (partes.Length >= 3)
      {
        menu = partes[partes.Length - 2];
      }
    }

    /// <summary>
    /// Looks for a header control with ID "jd-combined" so the link is added once even if PreRender
    /// runs again. Inserting at index 0 puts it before the page's own stylesheets, so their rules
    /// of equal specificity win.
    /// </summary>
    private static void CarregarCss(Page pPagina)
    {
      bool cssAdicionado = false;

      if (pPagina.Header == null)
      {
        return;
      }

      foreach (Control controleHeader in pPagina.Header.Controls)
      {
        if (controleHeader.ID == "jd-combined")
        {
          cssAdicionado = true;
        }
      }

      if (cssAdicionado)
      {
        return;
      }

      HtmlGenericControl elementoCss = new HtmlGenericControl("link")
      {
        EnableViewState = false,
        ID = "jd-combined"
      };
      elementoCss.Attributes.Add("href", pPagina.ClientScript.GetWebResourceUrl(typeof(JDPageWeb), "IXTEREN.Navigation.Styles.jd-combined.css"));
      elementoCss.Attributes.Add("type", "text/css");
      elementoCss.Attributes.Add("rel", "stylesheet");
      pPagina.Header.Controls.AddAt(0, elementoCss);
    }
  }
}
