/*
 * Checks and renews an encrypted login cookie. One handler decrypts the cookie named by
 * JDCustomAuthentication.CookieName. If that cookie is missing, cannot be decrypted or is past its
 * Expires time, it completes the request, drops the cookie from the response and redirects to the
 * exit page through JDNavegWeb.UrlJDSession. Otherwise it installs a principal on both the context
 * and the thread. A second handler, meant for the point where headers go out, decrypts the same
 * cookie and, unless it is past its Expires time, moves Expires forward by the TimeoutCookie
 * minutes and writes the cookie back re-encrypted. Both handlers skip login, logout, error, theme
 * and script-resource paths.
 */
using System;
using System.Web;

namespace IXTEREN.Navigation {
    public sealed class CustomAuthenticationModule : IHttpModule {
        #region IHttpModule Members
        public void Dispose() {
        }

        public void Init(HttpApplication httpapp) {
            this.app = httpapp;
            httpapp.AuthenticateRequest += OnAuthenticate;
            httpapp.PreSendRequestHeaders += OnPreSendRequestHeaders;
        }
        #endregion
        HttpApplication app;
        /// <summary>
        /// Takes the HttpApplication from sender rather than relying on the field set in Init.
        /// </summary>
        void OnAuthenticate(object sender, EventArgs e) {
            app = (HttpApplication)sender;
            HttpRequest request = app.Request;
            HttpResponse response = app.Response;
         
            var authCookieName = JDCustomAuthentication.CookieName;
            
            // Matching is by lowercase substring anywhere in the file path, so a path such as
            // /reports/loginhistory.aspx is skipped as well; path info after the file is not read.
            if (request.FilePath.ToLower().Contains("login") || request.FilePath.ToLower().Contains("logout") ||
                           request.FilePath.ToLower().Contains("erro.aspx") ||
                           request.FilePath.ToLower().Contains("app_themes") ||
                           request.FilePath.ToLower().Contains("webresource.axd") ||
                           request.FilePath.ToLower().Contains("scriptresource.axd")) { return; }
            
            bool cancelRequest = false;
            
            // Only a decrypted, unexpired identity leaves cancelRequest false; a missing cookie,
            // an exception from Decrypt or an expired identity all cancel.
            if (request.Cookies.Count > 0 && request.Cookies[authCookieName] != null) {
                var authCookie = request.Cookies[authCookieName];
                if (authCookie != null) {
                    try {
                        JDCustomIdentity identity = JDCustomAuthentication.Decrypt(authCookie.Value);
                        //## verificar se cookie expirado
                        if (identity.Expires < DateTime.Now)
                            cancelRequest = true;
                        else {
                            System.Collections.ArrayList roles = new System.Collections.ArrayList();
                            // The principal is built with an empty ArrayList of roles.
                            JDCustomPrincipal principal = new JDCustomPrincipal(identity, roles);
                            //## colocando principal como usuario
                            app.Context.User = principal;
                            // Setting both the context user and the thread principal means code
                            // that reads either one sees the same identity.
                            System.Threading.Thread.CurrentPrincipal = principal;
                        }
                    } catch {
                        cancelRequest = true;
                    }

                } else {
                    cancelRequest = true;
                }

            } else {
                cancelRequest = true;
            }

            if (!cancelRequest) return;
            // CompleteRequest makes ASP.NET skip to EndRequest after this event. The redirect with
            // endResponse true then ends the response by throwing ThreadAbortException.
            app.CompleteRequest();

            response.Cookies.Remove(authCookieName);
            response.Redirect(JDNavegWeb.UrlJDSession(JDNavegWeb.UrlSaida), true);

        }

        void OnPreSendRequestHeaders(object sender, EventArgs e) {
            app = (HttpApplication)sender;
            HttpRequest request = app.Request;
            HttpResponse response = app.Response;

            // The text of TimeoutCookie is parsed as minutes below.
            var timeoutCookie = JDNavegWeb.TimeoutCookie.ToString();
            
            var authCookieName = JDCustomAuthentication.CookieName;
            //## verifica evento por tipo de pagina acessada
            if (request.Path.ToLower().Contains("login") || request.Path.ToLower().Contains("logout") ||
                           request.Path.ToLower().Contains("erro.aspx") ||
                           request.Path.ToLower().Contains("app_themes") ||
                           request.Path.ToLower().Contains("webresource.axd") ||
                           request.Path.ToLower().Contains("scriptresource.axd") ||
                           request.Cookies.Count == 0 || request.Cookies[authCookieName] == null) {
                return;
            }

            var authCookie = request.Cookies[authCookieName];
            if (authCookie == null) return;
            JDCustomIdentity identity = JDCustomAuthentication.Decrypt(authCookie.Value);
            // An expired identity is not renewed: the request was sent to the exit.
            if (identity == null || identity.Expires < DateTime.Now) return;
            
            //## obter novo tempo timeout
            if (!string.IsNullOrEmpty(timeoutCookie)) {
                // Example: "20" sets Expires to now plus 20 minutes. "abc" makes TryParse return
                // 0, and "0" or "-5" also fail the newtime > 0 test; in those cases the decrypted
                // Expires is kept.
                int newtime = -1;
                int.TryParse(timeoutCookie, out newtime);
                if (newtime > 0)
                    identity.Expires = DateTime.Now.AddMinutes(newtime);
            }

            string encryptedTicket = JDCustomAuthentication.Encrypt(identity);
            // The cookie is reissued on every response that passes the path checks, even when
            // Expires is unchanged. It is HttpOnly, and because no Expires is set on the cookie
            // itself it is a browser-session cookie.
            var cookie = new HttpCookie(authCookieName, encryptedTicket) { HttpOnly = true };
            response.Cookies.Add(cookie);
        }
    }
}
