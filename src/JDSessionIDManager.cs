/*
 * Replaces ASP.NET's session ID handling so that each browser window can hold its own session,
 * keyed by a JDSession query value. As an HTTP module it redirects plain page GETs that lack
 * JDSession but came from a page that had it, adding the referrer's value. After session state is
 * acquired, it also signs the user out when the per-session timer fires. As ISessionIDManager it
 * issues GUID IDs and stores each one in a cookie named JDSession value, underscore and the
 * configured cookie name. That cookie holds the ID and an expiry time that GetSessionID renews on
 * each read. Initialize must load config before the cookie methods run. When
 * JDNavegWeb.UtilizarMultiplasSessoes is off, a single plain cookie holds the ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Web.Configuration;
using System.Web.UI;
using System.Security.Permissions;
using System.Threading;

namespace IXTEREN.Navigation {
    /// <summary>
    /// Classe para controle dos Ids de seções
    /// </summary>
    [AspNetHostingPermission(SecurityAction.LinkDemand, Level = AspNetHostingPermissionLevel.Minimal)]
    [AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal)]
    public class JDSessionIDManager : IHttpModule, ISessionIDManager {
        private const string C_APP_TEMPO_CONSULTA = "APP_TEMPO_CONSULTA";
        /// <summary>
        /// Interval in minutes between checks of an authenticated session.
        /// </summary>
        private const int C_TEMPO_CONSULTA_PADRAO = 1;

        /// <summary>
        /// Reset on every PostAcquireRequestState call; it is true only when that call decides to
        /// validate the session.
        /// </summary>
        private bool consultar;
        private HttpApplication httpApp;
        private SessionStateSection config;


        /// <summary>
        /// Static, so it is shared by every module instance in the application domain. It maps a
        /// session ID to the time that session was last checked.
        /// </summary>
        private static ConcurrentDictionary<string, DateTime> temposConsulta;
        protected ConcurrentDictionary<string, DateTime> TemposConsulta {
            get {
                // Requests at application start may race here; only one dictionary is ever kept.
                LazyInitializer.EnsureInitialized(ref temposConsulta);
                
                return temposConsulta;
            }
        }

        /// <summary>
        /// Evento Begin Request
        /// </summary>
        private void OnBeginRequest(object sender, EventArgs a) {

            // verifica se o QUERY STRING JDSession foi passado via QUERY STRING
            // caso esteja setado o Navig as seções serão controladas por JDSession=
            // caso não utilizara controle de seção padrão do aspnet
            if (!JDNavegWeb.UtilizarMultiplasSessoes) {
                return;
            }
            
            // Continues only when multiple sessions are enabled.
            var application = (HttpApplication)sender;
            HttpRequest request = application.Context.Request;
            
            // caso o Request não tenha valor AceptTypes é que o request é uma chamada json a partir do ajax 
            // das grids do sistema e por isto, não é acrescentado no final da url os parametros 
            if (request.AcceptTypes == null || request.AcceptTypes.Length == 0) {
                return;
            }

            // Encotrado um problema quando são abertas janelas filhos de janelas que não são filhas
            // não é passado parametro de JDSession para controle
            // foi criado um controle para identificar se é a requisição Ajax ou não.
            List<string> acceptTypes = new List<string>(request.AcceptTypes);
            // && binds tighter than ||, so the !Contains chain is true only when none of the five
            // accept types appears. The method therefore returns unless the request is a non-POST
            // that accepts one of those types, has a referrer whose query holds JDSession, and has
            // a URL without JDSession.
            if (!acceptTypes.Contains("application/x-ms-application") &&
                     !acceptTypes.Contains("application/xaml+xml") &&
                      !acceptTypes.Contains("application/x-ms-xbap") && 
                        !acceptTypes.Contains("application/vnd.ms-excel") && 
                         !acceptTypes.Contains("text/html") ||
               request.HttpMethod == "POST" ||
               request.UrlReferrer == null ||
               !request.UrlReferrer.Query.Contains("JDSession") ||
               request.Url.Query.Contains("JDSession")) {
                return;
            }

            //--------------------------------------------------------

            string query = "JDSession=" + System.Web.HttpUtility.ParseQueryString(request.UrlReferrer.Query).Get("JDSession");
            // Example: with referrer ?JDSession=abc, /p.aspx?x=1 redirects to
            // /p.aspx?x=1&JDSession=abc and /p.aspx redirects to /p.aspx?JDSession=abc. Passing
            // false lets the current request keep running.
            if (!String.IsNullOrWhiteSpace(request.Url.Query))
                application.Context.Response.Redirect(request.Url.PathAndQuery + "&" + query, false);
            else
                application.Context.Response.Redirect(request.Url.PathAndQuery + "?" + query, false);
        }

        /// <summary>
        /// Evento PostAuthorizeRequest
        /// </summary>
        private void OnPostAuthorizeRequest(object sender, EventArgs e) {
        }

        /// <summary>
        /// Needs both a user and a session, which is why it runs after request state is acquired.
        /// </summary>
        private void OnPostAcquireRequestState(object sender, EventArgs e)
        {
            if (sender == null) return;
            HttpApplication application = (HttpApplication)sender;
            if (application.Context == null ||
                application.Context.User == null ||
                application.Context.Session == null)
                return;

            consultar = false;
            DateTime dateNow = DateTime.Now;

            // Only authenticated requests away from the UrlAltSen page, with its leading ~ removed
            // for the match, are timed.
            if (application.Context.User.Identity.IsAuthenticated && !application.Context.Request.Url.AbsoluteUri.Contains(JDNavegWeb.UrlAltSen.Replace("~", String.Empty)))
            {
                // GetOrAdd stores dateNow for a session not seen before and returns the stored
                // time for one that has been seen.
                TimeSpan ts = DateTime.Now - TemposConsulta.GetOrAdd(application.Session.SessionID, dateNow);

                // Example: with a check stored 40 seconds ago, the difference is 0.67 minutes and
                // nothing happens. At 65 seconds it is 1.08 minutes, so the stored time is reset
                // to now and the session is validated. A difference of exactly zero also triggers
                // a check.
                if (ts.TotalMinutes >= C_TEMPO_CONSULTA_PADRAO || ts.TotalSeconds == 0)
                {
                    consultar = true;
                    TemposConsulta.AddOrUpdate(application.Session.SessionID, dateNow, (key, oldValue) => dateNow);
                }
            }
            else {
                // dateNow is used only as the out slot. An anonymous request, or one to the
                // password page, drops the session's entry, so the next authenticated request
                // starts timing afresh.
                TemposConsulta.TryRemove(application.Session.SessionID, out dateNow);
            }

            if (!consultar) return;
            // Runs only when the timer fired above.
            ValidarSessaoAtiva(application);
        }

        public void Dispose() { }

        /// <summary>
        /// Evento raiz de HttpAppication, registra os eventos da requisição
        /// </summary>
        public void Init(HttpApplication httpApp) {
            this.httpApp = httpApp;

            // These three handlers are the module's whole part in the request pipeline.
            httpApp.BeginRequest += new EventHandler(OnBeginRequest);
            httpApp.PostAuthorizeRequest += new EventHandler(OnPostAuthorizeRequest);
            httpApp.PostAcquireRequestState += new EventHandler(OnPostAcquireRequestState);

        }

        /// <summary>
        /// Esse metodo e chamado pela interface ISessionIDManager e apenas chama InitializeModule
        /// </summary>
        public void Initialize() {
            this.InitializeModule();
        }
        /// <summary>
        /// Metodo que carrega a configuração de sessionState
        /// </summary>
        protected void InitializeModule() {
            // The sessionState section is read once per instance; later calls return at once.
            if (this.config != null) return;
            this.config = (SessionStateSection)WebConfigurationManager.OpenWebConfiguration(HostingEnvironment.ApplicationVirtualPath).GetSection("system.web/sessionState"); 
        }

        public bool InitializeRequest(HttpContext context, bool suppressAutoDetectRedirect, out bool supportSessionIDReissue) {
            supportSessionIDReissue = false;
            // Returns true only when a redirect is already set on this response, for example by
            // the GetSessionID path that logs the user out. Reissuing IDs is reported as
            // unsupported.
            return context.Response.IsRequestBeingRedirected;
        }
        // Métodos públicos..........................
        /// <summary>
        /// Metodo de Criacao do ID da seção
        /// </summary>
        /// <returns></returns>
        public string CreateSessionID(HttpContext context) {
            // The default Guid.ToString form is the only form Validate accepts.
            return Guid.NewGuid().ToString();
        }

        #region Sessões
        /// <summary>
        ///  Metodo para salvar ID da seção
        /// </summary>
        public void SaveSessionID(HttpContext context, string id, out bool redirected, out bool cookieAdded) {
            // Throws for any ID that is not in that exact GUID form.
            if (!Validate(id))
                throw new HttpException("Invalid session ID");
            
            // Verifica se o JDNavig deve utilizar multiplas sessoes
            // multiplas sessoes estao sendo utilizadas para evitar problemas com uso de multiplos sistemas
            // um não depender do outro 
            // caso não seja utilizado não será criado JDSession e também não será utilizado Cookie 
            // de controle da aplicação
            if (JDNavegWeb.UtilizarMultiplasSessoes) {
                string qs = null;
                // Como em GetSessionID, o JDSession do referrer vale quando a URL não o traz
                if (context.Request.UrlReferrer != null && context.Request.UrlReferrer.Query.Contains("JDSession")) {
                    qs = System.Web.HttpUtility.ParseQueryString(context.Request.UrlReferrer.Query).Get("JDSession");
                }
                // Verifico se o query string JDSession contem algum valor
                if (context.Request.QueryString["JDSession"] != null) {
                    qs = context.Request.QueryString["JDSession"];
                }

                
                // Example: with JDSession=abc and configured name S the cookie is abc_S; without
                // JDSession it is S. In both cases it uses the time and value subkeys, path "/"
                // and HttpOnly.
                var cookie = new HttpCookie(qs != null ? qs + "_" + config.CookieName : config.CookieName);
                cookie.Path = "/";
                cookie.HttpOnly = true;
                // The expiry is now plus the configured timeout, written with DateTime.ToString.
                // GetSessionID reads it back with DateTime.TryParse.
                cookie["time"] = DateTime.Now.Add(config.Timeout).ToString();
                cookie["value"] = id;

                context.Response.Cookies.Add(cookie);
                cookieAdded = true;
            } else {
                // When only one session is used, the cookie value is just the ID, with no subkeys
                // and no expiry time.
                var cookie = new HttpCookie(config.CookieName, id);
                context.Response.Cookies.Add(cookie);
                cookieAdded = true;
            }
            
            // No redirect is ever made here, and cookieAdded is true on both paths.
            redirected = false;
        }

        /// <summary>
        ///  Metodo para retornar ID da seção
        /// </summary>
        public string GetSessionID(HttpContext context) {
            // Stays null unless a matching cookie supplies a valid ID.
            String id = null;
            
            if (JDNavegWeb.UtilizarMultiplasSessoes) {
                string qs = null;

                // Valida sessão, verificar se existe algum cookie perdido ou alguma sessão em conflito
                // No primeiro if verifico se existem multiplas sessões relacionadas com a sessão do usuario atual
                // caso existam vou utilizar essa session id de base para invalidar TODAS as outras que possam 
                // ter sido criadas depois dela, afinal não é correto que um usuario tenha mais de uma sessão 

                HttpCookie originalAuthCookie = JDCustomAuthentication.GetAutCookie();
                // Runs only while an unexpired auth cookie exists. In that state at least one
                // session cookie must still be within its stored time, or the user is logged out.
                if (originalAuthCookie != null && !JDCustomAuthentication.ExpiredCookie(originalAuthCookie) && (context.Request.Cookies.Count > 0)) {
                    // Vou percorrer todos os cookies e verificar se algum deles possui um tempo de expiração maior que o tempo atual
                    bool localizouSessaoValida = false;
                    foreach (var key in context.Request.Cookies.AllKeys) {
                        // Contains matches both the plain name and every per-window name that ends
                        // with it.
                        if (key.Contains(config.CookieName)) {
                            DateTime timeSession = DateTime.MinValue;
                            // A missing or unparsable time stays DateTime.MinValue and so counts
                            // as expired.
                            DateTime.TryParse(context.Request.Cookies[key]["time"], out timeSession);
                            if (timeSession > DateTime.Now) {
                                localizouSessaoValida = true;
                                break;
                            }
                        }
                    }
                    
                    if (! localizouSessaoValida) {
                        // When no session cookie is still valid, the auth cookie is expired, the
                        // session cookies are expired on the client, and the user is sent to the
                        // menu with the referrer's JDSession if it had one.
                        JDCustomAuthentication.CookieExpires();
                        
                        // Vai excluir todos os cookies de controle do site que foram criados
                        foreach (var key in context.Request.Cookies.AllKeys) {
                            if (key.Contains(config.CookieName)) {
                                context.Response.Cookies.Add(new HttpCookie(key, string.Empty) { HttpOnly = true, Expires = DateTime.Now.AddDays(-1) });
                            }
                        }
                        if (context.Request.UrlReferrer != null && context.Request.UrlReferrer.Query.Contains("JDSession")) {
                            var query = "JDSession=" + System.Web.HttpUtility.ParseQueryString(context.Request.UrlReferrer.Query).Get("JDSession");
                            context.Response.Redirect(JDNavegWeb.UrlMenu + "?" + query, false);
                        } else {
                            context.Response.Redirect(JDNavegWeb.UrlMenu, false);
                        }
                        
                        // Returns null, so no session ID is given for this request.
                        return id;
                    }
                }

                // Verifica se a query string contem a informação JDSession para capturar
                // o numero da sessão correta, geralmente após um redirect ele é a perdido
                if (context.Request.UrlReferrer != null && context.Request.UrlReferrer.Query.Contains("JDSession")) {
                    // The referrer's JDSession value is read first, so a value in the request's
                    // own query string, assigned next, takes precedence.
                    qs = System.Web.HttpUtility.ParseQueryString(context.Request.UrlReferrer.Query).Get("JDSession");
                }
                if (context.Request.QueryString["JDSession"] != null) {
                    qs = context.Request.QueryString["JDSession"];
                }

                // Verifica se o Request possui cookies
                if (context.Request.Cookies.Count > 0) {
                    // Verifico se o cookie é o mesmo que o atual
                    HttpCookie cookie = context.Request.Cookies.Get(qs != null ? qs + "_" + config.CookieName : config.CookieName);
                    // Example: with JDSession=abc, cookie abc_S is read, its time is moved to now
                    // plus the timeout and sent back with SetCookie, and its value subkey,
                    // URL-decoded, becomes the ID.
                    if (cookie != null) {
                        // atualizo o tempo de expiração do cookie
                        cookie["time"] = DateTime.Now.Add(config.Timeout).ToString();
                        context.Response.SetCookie(cookie);

                        id = System.Web.HttpUtility.UrlDecode(cookie["value"]);
                    }
                }
            } else {
                if (context.Request.Cookies.Count > 0) {
                    var cookie = context.Request.Cookies.Get(config.CookieName);
                    if (cookie != null) {
                        // When only one session is used, the ID is read directly from the plain
                        // cookie value.
                        id = System.Web.HttpUtility.UrlDecode(cookie.Value);
                    }
                }
            }

            // Valida se o ID é valido se não for fica vazio
            if (!Validate(id))
                id = null;

            // At this point id is either null or a string that passed Validate.
            return id;
        }

        /// <summary>
        /// Metodo para remover ID da seção
        /// </summary>
        public void RemoveSessionID(HttpContext context) {
            if (JDNavegWeb.UtilizarMultiplasSessoes) {
                string qs = null;

                // Verifica se a query string contem a informação JDSession para capturar
                // o numero da sessão correta, geralmente após um redirect ele é a perdido
                if (context.Request.UrlReferrer != null && context.Request.UrlReferrer.Query.Contains("JDSession")) {
                    // Here the referrer's value takes precedence over the query string, which is
                    // the reverse of the order in GetSessionID.
                    qs = System.Web.HttpUtility.ParseQueryString(context.Request.UrlReferrer.Query).Get("JDSession");
                } else if (context.Request.QueryString["JDSession"] != null) {
                    qs = context.Request.QueryString["JDSession"];
                }

                // With no request cookies there is nothing to remove.
                if (context.Request.Cookies.Count <= 0) return;
                var cookieName = qs != null ? qs + "_" + config.CookieName : config.CookieName;
                // Only the response collection is changed.
                context.Response.Cookies.Remove(cookieName);
            } else {
                if (context.Request.Cookies.Count <= 0) return;
                context.Response.Cookies.Remove(config.CookieName);
            }
        }
        #endregion

        /// <summary>
        /// new Guid accepts several text forms, but only the lowercase hyphenated form equals
        /// ToString. For that reason braces, uppercase or a missing hyphen all return false.
        /// </summary>
        public bool Validate(String id) {
            if (id == null) return false;
            try {
                var g = new Guid(id);
                if (id == g.ToString())
                    return true;
            } catch { }
            return false;
        }

        // Método de validação 
        // Criado para forçar logout se id for alterada.
        // A ideia é DESPOLUIR a pagina de métodos para manter o foco no que realmente importa!
        private void ValidarSessaoAtiva(HttpApplication application) {
            // The application argument is not read; the method signs the user out and then
            // redirects to the menu.
            JDCustomAuthentication.SignOut();
            JDNavegWeb.Redirecionar(JDNavegWeb.UrlMenu);
        }
    }

}
