/*
 * Handles page navigation for an ASP.NET Web Forms site: login and logout, redirects, a
 * per-session history stack of URLs for going back, audit logging and hand-off to an external menu
 * application. Navigation methods such as AbrirTela, Entrar, Voltar and VoltarEsteira share the
 * session-backed lista stack, pushing or popping URLs before calling Redirecionar, which ends the
 * response. Configuration flags are read once and cached in static fields, so every request in the
 * application domain shares them. Logout and audit calls go through the GravaAuditoria overloads;
 * each adds context, and the last one writes a structured NLog entry.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Security;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using IXTEREN.Token;
using IXTEREN.Util;
using IXTEREN.Util.BLL;

namespace IXTEREN.Navigation;

public static class JDNavegWeb
{
    /// <summary>
    /// Logger shared by the whole class; audit entries and token or URL diagnostics are all written
    /// through it.
    /// </summary>
    private static readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Default landing page; Entrar and Voltar fall back to it when no URL or history entry is
    /// available.
    /// </summary>
    public static readonly string UrlMenu = "~/Pages/Menu/ICMenu";
    /// <summary>
    /// Target of logout(), which passes it through UrlJDSession so the session query value is kept.
    /// </summary>
    public static string UrlSaida = "~/Login/ICLogout.aspx";
    public static string UrlAltSen = "~/AC.UI.ALTSEN.aspx";
    public static string UrlLogin = "~/Login/ICLogin";
    public static string UrlLoginExterno = "Login/ICLoginBPO";
    /// <summary>
    /// Empty until assigned elsewhere; VoltarEsteira redirects here when the history stack is
    /// empty.
    /// </summary>
    public static string UrlEsteira = string.Empty;
    public static string UrlEsteiraCP = string.Empty;
    public static string UrlEsteiraFGTS = string.Empty;
    public static string UrlEsteiraClubeBeneficios = string.Empty;
    public static string UrlEsteiraFGTSSimplificada = string.Empty;
    public static string UrlEsteiraRetencao = string.Empty;
    public static int TimeoutCookie = 20;
    /// <summary>
    /// Query-string key that carries the session identifier between pages when multiple sessions
    /// are enabled; UrlJDSession copies its value from the current request onto outgoing URLs.
    /// </summary>
    public const string C_SESSION_ID = "JDSession";

    #region Authentication Backup

    /// <summary>
    /// The nullable and null-initialised fields below are lazy caches: null means not read yet, and
    /// once set they keep their value for the life of the application domain.
    /// </summary>
    private static bool? autenticaoOriginal;
    private static string chave3DesOriginal = null;
    public static string CookieName = "Login_CookieName";
    private static string cookieNameOriginal = null;
    private static string senhaOriginal = null;
    private static string urlPortalOriginal = null;
    private static bool? utilizarMultiplasAutenticacoes;

    private static bool? utilizarMultiplasSessoes;

    #endregion

    #region Chaves para verificação de Múltiplas Sessões

    /// <summary>
    /// True only when the MULTISESSOES app setting exists and equals exactly "S"; any other value,
    /// including "s", yields false. The result is cached in the static field on first read, so
    /// later configuration changes are not seen by this property.
    /// </summary>
    public static bool UtilizarMultiplasSessoes
    {
        get
        {
            if (utilizarMultiplasSessoes.HasValue) return utilizarMultiplasSessoes.Value;

            utilizarMultiplasSessoes = false;
            if (Array.IndexOf(ManagerAppSettings.GetAllKeys(), "MULTISESSOES") >= 0)
                utilizarMultiplasSessoes = ManagerAppSettings.GetValue("MULTISESSOES") == "S";

            return utilizarMultiplasSessoes.Value;
        }
    }

    public static bool UtilizarMultiplasAutenticacoes
    {
        get
        {
            // Multiple authentications require multiple sessions; when sessions are off this
            // returns false without reading or caching MULTIAUTENTICACOES.
            if (!UtilizarMultiplasSessoes) return false;

            if (utilizarMultiplasAutenticacoes.HasValue) return utilizarMultiplasAutenticacoes.Value;

            utilizarMultiplasAutenticacoes = false;
            if (Array.IndexOf(ManagerAppSettings.GetAllKeys(), "MULTIAUTENTICACOES") >= 0)
                utilizarMultiplasAutenticacoes =
                    ManagerAppSettings.GetValue("MULTIAUTENTICACOES") == "S";

            return utilizarMultiplasAutenticacoes.Value;
        }
    }

    public static string UrlPortalOriginal
    {
        get
        {
            // Same pattern for each of the four ORIGINAL_* values: empty when AutenticaoOriginal
            // is false or the key is absent, otherwise the raw app setting, cached after the first
            // read.
            if (urlPortalOriginal == null)
                urlPortalOriginal = !AutenticaoOriginal
                    ? string.Empty
                    : Array.IndexOf(ConfigurationManager.AppSettings.AllKeys, "ORIGINAL_PORTALURL") < 0
                        ? string.Empty
                        : ConfigurationManager.AppSettings["ORIGINAL_PORTALURL"];
            return urlPortalOriginal;
        }
    }

    public static string CookieNameOriginal
    {
        get
        {
            if (cookieNameOriginal == null)
                cookieNameOriginal = !AutenticaoOriginal
                    ? string.Empty
                    : Array.IndexOf(ConfigurationManager.AppSettings.AllKeys, "ORIGINAL_COOKIENAME") < 0
                        ? string.Empty
                        : ConfigurationManager.AppSettings["ORIGINAL_COOKIENAME"];
            return cookieNameOriginal;
        }
    }

    public static string SenhaOriginal
    {
        get
        {
            if (senhaOriginal == null)
                senhaOriginal = !AutenticaoOriginal
                    ? string.Empty
                    : Array.IndexOf(ConfigurationManager.AppSettings.AllKeys, "ORIGINAL_PASSWORD") < 0
                        ? string.Empty
                        : ConfigurationManager.AppSettings["ORIGINAL_PASSWORD"];
            return senhaOriginal;
        }
    }

    public static string Chave3DesOriginal
    {
        get
        {
            if (chave3DesOriginal == null)
                chave3DesOriginal = !AutenticaoOriginal
                    ? string.Empty
                    : Array.IndexOf(ConfigurationManager.AppSettings.AllKeys, "ORIGINAL_3DESKEY") < 0
                        ? string.Empty
                        : ConfigurationManager.AppSettings["ORIGINAL_3DESKEY"];
            return chave3DesOriginal;
        }
    }

    public static bool AutenticaoOriginal
    {
        get
        {
            // The backing field is only ever assigned false in this class, so this returns false
            // and the ORIGINAL_* getters above return empty strings.
            if (!autenticaoOriginal.HasValue) autenticaoOriginal = false;
            return autenticaoOriginal.Value;
        }
    }

    public static string UrlAnteriorExternoSessao
    {
        get
        {
            // Returns the external return URL saved in session, or empty when there is no request,
            // no session or nothing stored, so callers never get null.
            if (HttpContext.Current != null && HttpContext.Current.Session != null &&
                HttpContext.Current.Session["AppWeb.UrlAteriorIntExterno"] != null)
                return HttpContext.Current.Session["AppWeb.UrlAteriorIntExterno"].ToString();

            return string.Empty;
        }
        set
        {
            // Writes are dropped without error when there is no request or session.
            if (HttpContext.Current == null || HttpContext.Current.Session == null) return;

            HttpContext.Current.Session["AppWeb.UrlAteriorIntExterno"] = value;
        }
    }

    public static string UrlAppMenuComToken
    {
        get
        {
            // Builds the external menu login link with a token for the current user: the base from
            // UrlAppMenu, already ending in '/', followed by
            // Login/ICLoginBPO?tokentp=bpotoken&token= and the URL-encoded token.
            try
            {
                var urlBase = UrlAppMenu;
                // Without a configured menu URL the user is sent to the site's own scheme and host
                // as computed by BaseUrlDomain.
                if (string.IsNullOrWhiteSpace(urlBase))
                {
                    _logger.Warn("URL do menu externo não configurada. Redirecionando para a raiz do sistema.");
                    return BaseUrlDomain;
                }

                var usuarioAtual = HttpContext.Current?.User?.Identity?.Name ?? "";
                // GerarTokenExterno returns empty on failure, and the link is then still built
                // with an empty token parameter.
                var tokenBase64 = GerarTokenExterno(usuarioAtual);

                return $"{urlBase}{UrlLoginExterno}?tokentp=bpotoken&token={tokenBase64}";
            }
            catch (Exception ex)
            {
                var usuarioAtual = HttpContext.Current?.User?.Identity?.Name ?? "";
                _logger.Error(ex, "Erro ao gerar token para o usuário {Usuario} - {Mensagem}", usuarioAtual,
                    ex.Message);
                // Any exception while building the link falls back to the relative root.
                return "/";
            }
        }
    }

    public static string BaseUrlDomain
    {
        get
        {
            try
            {
                var request = HttpContext.Current?.Request;
                if (request == null)
                {
                    _logger.Warn("HttpContext.Current.Request é nulo. Não foi possível obter a URL base do domínio.");
                    return "/";
                }

                // Priorizar headers forwarded e fallback para URL direta
                var scheme = request.Headers["X-Forwarded-Proto"] ?? request.Url.Scheme;
                var host = request.Headers["X-Forwarded-Host"] ?? request.Url.Authority;

                _logger.Trace("Obtida URL base do domínio: {Scheme}://{Host}", scheme, host);
                return $"{scheme}://{host}";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Erro ao tentar obter a URL base para fallback");
            }

            // Reached only after an exception; returns the relative root.
            _logger.Warn("Retornando fallback seguro '/' para URL base do domínio");
            return "/";
        }
    }

    /// <summary>
    /// Creates a token for the user through Token.GerarToken and returns its Base64 form
    /// URL-encoded, so '+', '/' and '=' survive inside a query string. Returns empty when
    /// generation reports false or throws.
    /// </summary>
    private static string GerarTokenExterno(string pUsuario)
    {
        _logger.Trace("Gerando token de acesso externo para o usuário {Usuario}", pUsuario);

        var token = new Token.Token(pUsuario, null);

        try
        {
            if (!token.GerarToken())
            {
                _logger.Warn("Impossível de gerar token para o usuário {Usuario}", pUsuario);
                return string.Empty;
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Erro ao gerar token para o usuário {Usuario} - {Mensagem}", pUsuario, ex.Message);
            return string.Empty;
        }

        _logger.Trace("Token gerado com sucesso para o usuário {Usuario} - {Ip}", pUsuario,
            WebUtil.IpCliente);
        return HttpUtility.UrlEncode(token.TokenBase64);
    }

    private static string ConfiguracaoApp(string pTag)
    {
        // Reads one named setting through the shared configuration helper under a fixed section
        // name.
        return TELVOVIO.WEB.ConfigurationHelper.GetConfigValue(pTag, "LANLALOR");
    }

    
    /// <summary>
    /// Prefers the UrlMenu setting and falls back to the legacy URL_Menu key. A non-empty result
    /// gets a trailing '/' when it lacks one, so 'base' becomes 'base/' and UrlLoginExterno can be
    /// appended directly.
    /// </summary>
    public static string UrlAppMenu
    {
        get
        {
            var url = ConfiguracaoApp("UrlMenu");
            if (string.IsNullOrEmpty(url))
            {
                _logger.Warn("URL do menu externo não configurada no novo padrao. Buscando formato legado.");
                url = ConfiguracaoApp("URL_Menu");
            }

            if (!url.EndsWith("/") && !string.IsNullOrEmpty(url)) url += "/";
            return url;
        }
    }

    #endregion

    /// <summary>
    /// Per-user navigation history stored in session under MPFILATELA.LISTATELA and created on
    /// first access; the last element is the top of the stack. Needs a current HttpContext with
    /// session state.
    /// </summary>
    private static ArrayList lista
    {
        get
        {
            if (HttpContext.Current.Session["MPFILATELA.LISTATELA"] == null)
                HttpContext.Current.Session["MPFILATELA.LISTATELA"] = new ArrayList();

            return (ArrayList)HttpContext.Current.Session["MPFILATELA.LISTATELA"];
        }
    }

    public static void PreencherSessaoCookie()
    {
        if (HttpContext.Current != null && HttpContext.Current.Request != null &&
            HttpContext.Current.Request.Cookies != null
            && HttpContext.Current.Request.Params != null && HttpContext.Current.Session != null)
        {
            string sessionId = HttpContext.Current.Session.SessionID;
        }
    }

    /// <summary>
    /// Audit helpers: a page implementing IAtributoAuditoria supplies the routine's technical name
    /// and description; any other handler, or null, yields empty strings.
    /// </summary>
    private static string NomeRotinaInterface(IHttpHandler pPagina)
    {
        if (pPagina is IAtributoAuditoria) return ((IAtributoAuditoria)pPagina).NomeTecnicoRotina;
        return string.Empty;
    }

    private static string DescricaoRotinaInterface(IHttpHandler pPagina)
    {
        if (pPagina is IAtributoAuditoria) return ((IAtributoAuditoria)pPagina).DescricaoRotina;
        return string.Empty;
    }

    [Obsolete("para efetuar saída do site, utilize novo método logout()")]
    public static void Sair()
    {
        Sair(UrlSaida);
    }

    public static void Sair(string pUrlSaida)
    {
        HttpContext hctx = HttpContext.Current;

        try
        {
            // The cast fails when the handler is not a Page; the catch then takes the normal
            // sign-out path.
            Page pagina = (Page)HttpContext.Current.Handler;
            // Pages using the popup master page, or requested with listacamposobr in the query,
            // run inside frames. Instead of signing out, they register a startup script that asks
            // the window two levels up to post back without validation. Other pages clear the auth
            // cookie, abandon the session and redirect.
            if (pagina.MasterPageFile.IndexOf("masterpagepop.master", StringComparison.OrdinalIgnoreCase) > -1 ||
                pagina.ClientQueryString.IndexOf("listacamposobr", StringComparison.OrdinalIgnoreCase) > -1)
            {
                string script =
                    @"try{
                                                window.parent.parent.Page_ValidationActive = false;                
                                                window.parent.parent.Page_BlockSubmit = false;       
                                                //WebForm_PostBackOptions(eventTarget,  eventArgument, validation, validationGroup, actionUrl, trackFocus, clientSubmit)                                     
                                                window.parent.parent.WebForm_DoPostBackWithOptions(new WebForm_PostBackOptions('', '', false, '', '', false, true));                                                                
                                              }catch(e){
                                                //erro
                                              }";
                ScriptManager.RegisterStartupScript(pagina, pagina.GetType(), "FpopLogin", script, true);
            }
            else
            {
                JDCustomAuthentication.SignOut();
                hctx.Session.Abandon();
                Redirecionar(pUrlSaida);
            }
        }
        catch
        {
            // Any failure in the frame check, such as a non-Page handler or a null MasterPageFile,
            // still signs the user out.
            JDCustomAuthentication.SignOut();
            hctx.Session.Abandon();
            Redirecionar(pUrlSaida);
        }
    }

    /// <summary>
    /// Overloads default to no exit-link flag and no message.
    /// </summary>
    public static void logout()
    {
        logout(false, string.Empty);
    }

    public static void logout(bool pLinkSair)
    {
        logout(pLinkSair, string.Empty);
    }

    public static void logout(string pMensagem)
    {
        logout(false, pMensagem);
    }

    public static void logout(bool pLinkSair, string pMensagem)
    {
        // ambiente distribuido - adicionado para nao gravar log de auditoria de logout
        HttpContext.Current.Session["AUDITORIA_ID"] = null;
        // The audit entry is written before the session values change and before the redirect,
        // since the redirect ends the response.
        GravaAuditoria("M", "F", "Logout do site.", HttpContext.Current.Request.Url.ToString(), "AWACESSO");

        HttpContext hctx = HttpContext.Current;
        // Message kept in session under AppWeb.MENSAGEM_LOGOUT; an empty message leaves any
        // earlier value in place.
        if (!string.IsNullOrEmpty(pMensagem)) hctx.Session["AppWeb.MENSAGEM_LOGOUT"] = pMensagem;

        // Stored on every call, false by default, so an earlier true value is overwritten.
        hctx.Session["AppWeb.SAIRBASEPILHA"] = pLinkSair;

        // UrlJDSession keeps the current JDSession query value on the logout request.
        Redirecionar(UrlJDSession(UrlSaida));
    }

    public static void Entrar(string pUsu)
    {
        Entrar(pUsu, UrlMenu, string.Empty);
    }

    public static void Entrar(string pUsu, string pUrl, string pMessagem)
    {
        Entrar(pUsu, pUrl, UrlMenu, pMessagem);
    }

    public static void Entrar(string pUsu, string pUrl, string pUrlRetorno, string pMessagem)
    {
        Entrar(pUsu, pUrl, pUrlRetorno, true, pMessagem);
    }

    public static void Entrar(string pUsu, string pUrl, string pUrlRetorno, bool pAutenticarCookie, string pMessagem)
    {
        // Default expiry is 20 minutes from now, in local time.
        Entrar(pUsu, pUrl, pUrlRetorno, pAutenticarCookie, pMessagem, DateTime.Now.AddMinutes(20));
    }

    public static void Entrar(string pUsu, string pUrl, string pUrlRetorno, bool pAutenticarCookie, string pMessagem,
        DateTime pDataExpiracao)
    {
        // caso o site não tenha configurado atributo de autenticacao irá gerar erro por ser nulo, por isso a atribuicao é feita aqui
        if (HttpContext.Current != null &&
            (HttpContext.Current.Session["AppWeb.TipoAutenticacao"] == null ||
             Convert.ToString(HttpContext.Current.Session["AppWeb.TipoAutenticacao"]) == string.Empty))
        {
            HttpContext.Current.Session["AppWeb.TipoAutenticacao"] = "F";
        }

        // Sets the authentication cookie through JDCustomAuthentication only when requested; the
        // history push below depends on the same flag.
        if (pAutenticarCookie) JDCustomAuthentication.SetAuthCookie(pUsu, pDataExpiracao);

        if (pMessagem != string.Empty) HttpContext.Current.Session["MASTERPAGE.MSG"] = pMessagem;

        // The return URL, UrlMenu in the shorter overloads, becomes a history entry, so the first
        // Voltar after login goes back to it.
        if (pAutenticarCookie)
            if (!string.IsNullOrEmpty(pUrlRetorno))
                lista.Add(pUrlRetorno);

        // Login time saved here is later sent by RedirecionarSiteExterno to the external site.
        HttpContext.Current.Session["AppWeb.Usuario_DataHoraLogin"] = DateTime.Now;

        // With an empty pUrl no redirect happens and the caller keeps handling the current
        // response.
        if (!string.IsNullOrEmpty(pUrl)) Redirecionar(pUrl);
    }

    /// <summary>
    /// Appends the current request's JDSession value to an outgoing URL when multiple sessions are
    /// on, the request has that value and the URL does not already contain the key. Example:
    /// '~/Login/ICLogout.aspx' with JDSession=abc becomes '~/Login/ICLogout.aspx?JDSession=abc'; a
    /// URL already containing '?' gets '&amp;JDSession=abc'. The value is appended as received.
    /// </summary>
    public static string UrlJDSession(string urlOut)
    {
        if (!string.IsNullOrEmpty(urlOut))
            if (UtilizarMultiplasSessoes)
                if (HttpContext.Current != null && HttpContext.Current.Request != null &&
                    !string.IsNullOrEmpty(HttpContext.Current.Request.QueryString[C_SESSION_ID]))
                    if (!urlOut.Contains(C_SESSION_ID))
                        if (urlOut.Contains("?"))
                            urlOut += "&" + C_SESSION_ID + "=" + HttpContext.Current.Request.QueryString[C_SESSION_ID];
                        else
                            urlOut += "?" + C_SESSION_ID + "=" + HttpContext.Current.Request.QueryString[C_SESSION_ID];

        return urlOut;
    }

    public static void AbrirTela(string pUrl, bool pGuardarHistorico, string pMessage)
    {
        if (pMessage != "") HttpContext.Current.Session["MASTERPAGE.MSG"] = pMessage;

        if (pGuardarHistorico)
        {
            // The current page is pushed so Voltar can return to it, unless it is already on top
            // at a position above zero, in which case it is popped instead. Example: history [A,
            // B, C] while on C gives [A, B]; on A gives [A, B, C, A]; a page not in the history is
            // appended.
            var url = HttpContext.Current.Request.Url.PathAndQuery;
            var pos = lista.IndexOf(url);
            if (pos > 0 && pos == lista.Count - 1)
                lista.RemoveAt(pos);
            else
                lista.Add(url);
        }

        // The target URL also gets the JDSession value before the redirect.
        Redirecionar(UrlJDSession(pUrl));
    }

    /// <summary>
    /// Método para abrir uma janela no javascript
    /// </summary>
    /// <param name="pUrl">caminho a abrir</param>
    /// <param name="pNomeJanela">nome da janela</param>
    /// <param name="pWidth">largura</param>
    /// <param name="pHeight">altura</param>
    /// <param name="pScrollbars">barra de rolagem</param>
    /// <param name="pStatus">barra de estado</param>
    /// <param name="pLocation">barra de endereço</param>
    /// <param name="pToolBar">barra de botões</param>
    /// <param name="pMenuBar">barra de menu</param>
    /// <param name="pAlign">alinhamento</param>
    public static string AbrirPopUP(string pUrl, string pNomeJanela, string pWidth, string pHeight, string pScrollbars,
        string pStatus, string pLocation, string pToolBar, string pMenuBar, string pAlign)
    {
        // Builds a JavaScript window.open call by plain concatenation; for example width '800' and
        // height '600' give 'width=800,height=600,...' in the features string.
        return "window.open('" + pUrl + "','" + pNomeJanela + "','width=" + pWidth + ",height=" + pHeight +
               ",scrollbars=" + pScrollbars + ",status=" + pStatus + ",location=" + pLocation + ",toolbar=" + pToolBar +
               ",menubar=" + pMenuBar + ",align=" + pAlign + "')";
    }


    /// <summary>
    ///     Responsavel pela transição da tela de origem para a tela de destino, bem como por guardar a tela de origem no
    ///     histórico de navegação.
    /// </summary>
    /// <param name="pUrl">url da tela de destino - se esta estiver na mesma pasta 'Pages/', apenas gravar o nome desta</param>
    /// <param name="pGuardarHistorico">
    ///     se esta informação deve ser guardada na pilha de navegação - para utilizar o método 'Voltar' deve-se guardar a
    ///     informação
    /// </param>
    public static void AbrirTela(string pUrl, bool pGuardarHistorico)
    {
        AbrirTela(pUrl, pGuardarHistorico, string.Empty);
    }


    /// <summary>
    ///     Faz voltar para a última página informada pela pilha de navegação. Remove a última página da pilha.
    /// </summary>
    public static void Voltar(string pMessage, string pUrl)
    {
        // Discards the top entry without using it and redirects to the URL passed in; an empty
        // history is left unchanged.
        if (lista.Count > 0) lista.RemoveAt(lista.Count - 1);

        if (pMessage != string.Empty) HttpContext.Current.Session["MASTERPAGE.MSG"] = pMessage;

        Redirecionar(pUrl);
    }

    public static void Voltar()
    {
        Voltar(string.Empty);
    }

    public static void Voltar(string pMessage)
    {
        // Pops the top history entry and redirects there; with an empty history the user goes to
        // UrlMenu.
        var urlRedirecao = UrlMenu;
        if (lista.Count > 0)
        {
            urlRedirecao = (string)lista[lista.Count - 1];
            lista.RemoveAt(lista.Count - 1);
        }

        if (pMessage != string.Empty) HttpContext.Current.Session["MASTERPAGE.MSG"] = pMessage;

        Redirecionar(urlRedirecao);
    }

    public static void VoltarEsteira(string pMessage)
    {
        // Same as Voltar but falls back to UrlEsteira, which is empty unless assigned.
        var urlRedirecao = UrlEsteira;
        if (lista.Count > 0)
        {
            urlRedirecao = (string)lista[lista.Count - 1];
            lista.RemoveAt(lista.Count - 1);
        }

        if (pMessage != string.Empty) HttpContext.Current.Session["MASTERPAGE.MSG"] = pMessage;

        Redirecionar(urlRedirecao);
    }

    public static void GravaAuditoria(string pTiposDeMensagensLog, string pTiposDeAcoesLog, string pMensagem,
        string pUrlPage, string pRotina)
    {
        var versaoWeb = string.Empty;
        var enderecoIP = string.Empty;

        // The version comes from application state when set. Otherwise it is the ProductVersion of
        // the executing assembly's file, whose CodeBase URI is first turned into a local path. If
        // neither yields a value it stays empty.
        if (HttpContext.Current.Application["AppWeb.Versao"] != null)
        {
            versaoWeb = HttpContext.Current.Application["AppWeb.Versao"].ToString();
        }
        else
        {
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            if (!String.IsNullOrEmpty(codeBase))
            {
                codeBase = new Uri(codeBase).LocalPath;
            }
            if (!String.IsNullOrEmpty(codeBase)
                && !String.IsNullOrEmpty(FileVersionInfo.GetVersionInfo(codeBase).ProductVersion))
            {
                versaoWeb = FileVersionInfo.GetVersionInfo(codeBase).ProductVersion;
            }
        }

        // IP stays empty when no request or address is available.
        if (HttpContext.Current != null && HttpContext.Current.Request != null
                                        && !string.IsNullOrEmpty(HttpContext.Current.Request.UserHostAddress))
            enderecoIP = HttpContext.Current.Request.UserHostAddress;

        // User login comes from WebUtil and the session ID from the current session, so this
        // overload needs a live request with session state.
        GravaAuditoria(pTiposDeMensagensLog, pTiposDeAcoesLog, pMensagem, pUrlPage, pRotina, versaoWeb,
            WebUtil.RetornarLoginUsuario(HttpContext.Current.User), HttpContext.Current.Session.SessionID, enderecoIP);
    }

    public static void GravaAuditoria(string pTiposDeMensagensLog, string pTiposDeAcoesLog, string pMensagem,
        string pUrlPage, string pRotina, string pVersao, string pUsuario, string pSession, string pIP)
    {
        // Adds the client's TCP port from the REMOTE_PORT server variable, or null when it is
        // absent.
        string portaRemota = null;
        if (HttpContext.Current != null && HttpContext.Current.Request.ServerVariables["REMOTE_PORT"] != null)
            portaRemota = HttpContext.Current.Request.ServerVariables["REMOTE_PORT"];

        GravaAuditoria(pTiposDeMensagensLog, pTiposDeAcoesLog, pMensagem, pUrlPage, pRotina, pVersao, pUsuario, pSession,
            pIP, portaRemota);
    }

    public static void GravaAuditoria(string pTiposDeMensagensLog, string pTiposDeAcoesLog, string pMensagem, string pUrlPage, string pRotina, string pVersao, string pUsuario, string pSession, string pIP, string pPortaRemota)
    {
        // Last overload: writes one structured Info entry with every field, adding the routine
        // name and description taken from the current handler.
        var pagina = HttpContext.Current?.Handler;
        _logger.Info(
            "Auditoria: TipoMensagem={TipoMensagem} TipoAcao={TipoAcao} Mensagem={Mensagem} Url={Url} Rotina={Rotina} NomeTecnicoRotina={NomeTecnicoRotina} DescricaoRotina={DescricaoRotina} Versao={Versao} Usuario={Usuario} Sessao={Sessao} IP={IP} PortaRemota={PortaRemota}",
            pTiposDeMensagensLog, pTiposDeAcoesLog, pMensagem, pUrlPage, pRotina, NomeRotinaInterface(pagina),
            DescricaoRotinaInterface(pagina), pVersao, pUsuario, pSession, pIP, pPortaRemota);
    }

    public static void Redirecionar(string pUrl)
    {
        // Passing true ends the current response, so code after a call to this method does not run
        // in the normal flow.
        HttpContext.Current.Response.Redirect(pUrl, true);
    }

    public static void RedirecionarSiteExterno()
    {
        // Read before the session entry is removed below, because the property would return empty
        // afterwards.
        var urlOUT = UrlAnteriorExternoSessao;

        string dados = string.Empty;

        var cookieEnvio = new HttpCookie("DataIntegration");
        cookieEnvio.Expires = DateTime.Now.AddMinutes(5);
        cookieEnvio.HttpOnly = true;

        // The payload is a series of entries 'name|$|value|$|type|%|', and the first is always
        // 'CarregarSessaoRetorno|$|True|$|System.Boolean|%|'. The login time and IDDadosSessao,
        // converted to Int64 and typed System.Int64, are added only when present in session.
        dados = dados + "CarregarSessaoRetorno" + "|$|" +
                true.ToString() + "|$|" +
                true.GetType().ToString() + "|%|";

        if (HttpContext.Current.Session["AppWeb.Usuario_DataHoraLogin"] != null)
            dados = dados + "AppWeb.Usuario_DataHoraLogin" + "|$|" +
                    HttpContext.Current.Session["AppWeb.Usuario_DataHoraLogin"].ToString() + "|$|" +
                    HttpContext.Current.Session["AppWeb.Usuario_DataHoraLogin"].GetType().ToString() + "|%|";

        if (HttpContext.Current != null && HttpContext.Current.Session != null)
        {
            HttpContext.Current.Session.Remove("AppWeb.UrlAteriorIntExterno");

            if (HttpContext.Current.Session["IDDadosSessao"] != null)
            {
                var idDadosSessao = Convert.ToInt64(HttpContext.Current.Session["IDDadosSessao"]);
                dados = dados + "IDDadosSessao" + "|$|" +
                        idDadosSessao + "|$|" +
                        idDadosSessao.GetType().ToString() + "|%|";
            }
        }

        // The payload is encrypted with Criptografar, HTML-encoded and sent as an HttpOnly cookie
        // that expires five minutes from now.
        cookieEnvio.Value = HttpUtility.HtmlEncode(new Crip3DESJD().Criptografar(dados));

        // Cookie para retorno
        HttpContext.Current.Response.Cookies.Remove("DataIntegration");

        // Cookie para envio
        HttpContext.Current.Response.Cookies.Remove("DataIntegration");
        HttpContext.Current.Response.Cookies.Add(cookieEnvio);

        // The redirect ends the response; the cookie added above goes out with it.
        HttpContext.Current.Response.Redirect(urlOUT, true);
    }

    /// <summary>
    ///     Limpa todo o histórico de navegação.
    /// </summary>
    public static void LimparHistoricoNavegacao()
    {
        // Empties the session history, so later Voltar calls fall back to UrlMenu.
        lista.Clear();
    }
}
