/*
 * Base for the login page, extending JDPageWeb. On the first GET, unless the Autenticar query
 * value is something other than S, it decodes the credentials in the Authorization header into an
 * optional domain, a user and a password, then calls Entrar. Entrar marks the session
 * authentication type and hands the user and redirect URL to JDNavegWeb.Entrar. Errors become
 * alerts, or are rethrown when TratarException is false.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using IXTEREN.Util;
using System.Diagnostics;

namespace IXTEREN.Navigation
{
  public class JDPageWebLogin : JDPageWeb
  {
    private bool bValidarSenha = true;

    private bool bTratarException = true;

    protected bool ValidarSenha
    {
      get { return bValidarSenha; }
      set { bValidarSenha = value; }
    }

    protected bool TratarException
    {
      get { return bTratarException; }
      set { bTratarException = value; }
    }

    /// <summary>
    /// Reads the ProductVersion of App_Code.dll beside the executing assembly once and caches it in
    /// Application. While the file is missing, nothing is cached, the check repeats on each call
    /// and the result is "".
    /// </summary>
    protected string Versao
    {
      get
      {
        if (HttpContext.Current.Application["AppWeb.Versao"] == null)
        {
          string _NomeAssemblyDll = Path.Combine(Path.GetDirectoryName((new Uri(Assembly.GetExecutingAssembly().CodeBase)).LocalPath), "App_Code.dll");
          if (File.Exists(_NomeAssemblyDll))
          {
            HttpContext.Current.Application["AppWeb.Versao"] = FileVersionInfo.GetVersionInfo(_NomeAssemblyDll).ProductVersion;
          }
        }

        return Convert.ToString(Application["AppWeb.Versao"]);
      }
    }

    /// <summary>
    /// Decodes Base64 into UTF-8 text, e.g. "dXNlcjpwdw==" gives "user:pw".
    /// </summary>
    private string ConverterBase64String(string dado)
    {
      System.Text.Decoder decoder = new UTF8Encoding().GetDecoder();
      byte[] bytes = Convert.FromBase64String(dado);
      char[] caracteres = new char[decoder.GetCharCount(bytes, 0, bytes.Length)];
      decoder.GetChars(bytes, 0, bytes.Length, caracteres, 0);
      return new string(caracteres);
    }

    public override void MontarAmbienteInicial()
    {
      if (Request.QueryString["Authentication"] == "Expired")
      {
        JDNavegWeb.Redirecionar("~/Logout/AC.UI.SessaoExpirada.aspx");
      }
      base.MontarAmbienteInicial();
    }

    /// <summary>
    /// Takes the text after the first space of the first header value: "Basic abc" gives "abc", and
    /// a value with no space gives "".
    /// </summary>
    private string RetornarConteudoHeaderAutorizacao(string[] pHeader)
    {
      string[] partes = pHeader[0].Split(' ');

      if (partes.Length > 1)
      {
        return partes[1];
      }

      return string.Empty;
    }

    public void CarregarPagina()
    {
      if (this.Page.IsPostBack)
      {
        return;
      }

      // A missing parameter means authenticate; the comparison is case-insensitive, so "s" also
      // counts.
      bool _Autenticar = true;
      if (Request.QueryString["Autenticar"] != null)
      {
        _Autenticar = Request.QueryString["Autenticar"].ToUpper() == "S";
      }

      if (!_Autenticar)
      {
        return;
      }

      // INICIO - Integração trafégo duplo AD
      try
      {
        if (Request.Headers.GetValues("Authorization") != null)
        {
          string credencial = ConverterBase64String(RetornarConteudoHeaderAutorizacao(Request.Headers.GetValues("Authorization")));
          // Só um '\' antes do primeiro ':' separa o domínio; a senha fica inteira, com ':' ou '\'
          int barra = credencial.IndexOf('\\');
          String[] subs = credencial.Split(new[] { '\\', ':' }, barra >= 0 && barra < credencial.IndexOf(':') ? 3 : 2);
          if (subs.Length > 2)
          {
            this.Entrar(subs[1], subs[2]);
          }
          else
          {
            this.Entrar(subs[0], subs[1]);
          }
        }
      }
      catch (Exception ex)
      {
        this.MsgAlerta("Erro no processo de autenticação. Erro original:" + Environment.NewLine + ex.Message);
      }
      // FIM - Integração trafégo duplo AD
    }

    public void Entrar(string pNomeUsu, string pSenha)
    {
      Entrar(pNomeUsu, pSenha, JDNavegWeb.UrlMenu);
    }

    /// <summary>
    /// The authentication type is stored in the session before JDNavegWeb.Entrar runs, so it is
    /// already set even if that call throws.
    /// </summary>
    public void Entrar(string pNomeUsu, string pSenha, string pUrlRedirecionamento)
    {
      string nomeTecnicoSistema = HttpContext.Current.Application[NomeVariavelAmbiental.NomeTecnicoSistema].ToString();
      var msgRetorno = MensagemPosLogin(pNomeUsu, nomeTecnicoSistema);
      HttpContext.Current.Session["AppWeb.TipoAutenticacao"] = "F";

      try
      {
        JDNavegWeb.Entrar(pNomeUsu, pUrlRedirecionamento, msgRetorno);
      }
      catch (Exception ex)
      {
        if (bTratarException)
        {
          MsgAlerta(ex.Message);
        }
        else
        {
          throw ex;
        }
      }
    }

    private string MensagemRetorno(int pCodMsg)
    {
      switch (pCodMsg)
      {
        case 1112:
          return "Sua senha expirou. Favor efetuar a alteração.";
        case 1113:
          return "Sua senha expira hoje";
        case 1114:
          return "Sua senha expira em ";
      }
      return string.Empty;
    }

    private string MensagemPosLogin(string pNomeUsu, string pExe)
    {
      return string.Empty;
    }
  }
}
