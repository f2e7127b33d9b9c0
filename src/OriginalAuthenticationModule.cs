/*
 * Guards only the site root against a missing or expired login. When the request path is exactly
 * "/", it gets the cookie from JDCustomAuthentication.GetAutCookie and decrypts it. If there is no
 * cookie, no identity or an identity past its Expires, it completes the request, removes the auth
 * cookie from the response and redirects to the exit page through JDNavegWeb.UrlJDSession. It sets
 * no principal when the check passes. Its header handler renews an unexpired cookie: it decrypts
 * it, moves Expires forward by the TimeoutCookie minutes, re-encrypts it and adds it as HttpOnly.
 */
using System;
using System.Web;

namespace IXTEREN.Navigation {
    public sealed class OriginalAuthenticationModule : IHttpModule {
        HttpApplication app;
        public void Init(HttpApplication context) {
            app = context;
            context.AuthenticateRequest += OnAuthenticate;
            context.PreSendRequestHeaders += OnPreSendRequestHeaders;
        }

        void OnAuthenticate(object sender, EventArgs e) {
            // Reads the application from sender each time instead of using the field stored by
            // Init.
            app = (HttpApplication)sender;
            HttpRequest request = app.Request;
            HttpResponse response = app.Response;

            // The first test returns for every path other than exactly "/", so only a request for
            // the root goes on to the cookie check.
            if(request.Path.ToLower() != "/" || request.Path.ToLower().Contains("login") ||
                                                request.Path.ToLower().Contains("logout") ||
                                                request.Path.ToLower().Contains("erro.aspx") ||
                                                request.Path.ToLower().Contains("app_themes") ||
                                                request.Path.ToLower().Contains("webresource.axd") ||
                                                request.Path.ToLower().Contains("scriptresource.axd")) {
                return;
            }

            bool cancelRequest = false;

            // Both a null cookie and a null result from Decrypt cancel the request.
            var originalAuthCookie = JDCustomAuthentication.GetAutCookie();

            if(originalAuthCookie == null) {
                cancelRequest = true;
            } else {
                JDCustomIdentity originalIdentity = JDCustomAuthentication.Decrypt(originalAuthCookie.Value);

                if(originalIdentity == null) {
                    cancelRequest = true;
                } else {
                    // Example: an identity that expired a minute ago cancels the request; one
                    // expiring in five minutes lets it continue unchanged.
                    if(originalIdentity != null && originalIdentity.Expires < DateTime.Now) {
                        cancelRequest = true;
                    }
                }
            }

            if(!cancelRequest) return;
            // CompleteRequest skips the remaining pipeline events. The redirect with true then
            // ends the response with ThreadAbortException.
            app.CompleteRequest();

            response.Cookies.Remove(JDCustomAuthentication.CookieName);
            response.Redirect(JDNavegWeb.UrlJDSession(JDNavegWeb.UrlSaida), true);
        }

        public void Dispose() {
        }

        void OnPreSendRequestHeaders(object sender, EventArgs e) {
            app = (HttpApplication)sender;
            HttpRequest request = app.Request;
            HttpResponse response = app.Response;

            // Holds the renewal period in minutes as text.
            var timeoutCookie = JDNavegWeb.TimeoutCookie.ToString();

            var authCookieName = JDCustomAuthentication.CookieName;
            //## verifica evento por tipo de pagina acessada
            if(request.Path.ToLower().Contains("login") || request.Path.ToLower().Contains("logout") ||
                           request.Path.ToLower().Contains("erro.aspx") ||
                           request.Path.ToLower().Contains("app_themes") ||
                           request.Path.ToLower().Contains("webresource.axd") ||
                           request.Path.ToLower().Contains("scriptresource.axd") ||
                           request.Cookies.Count == 0 || request.Cookies[authCookieName] == null) {
                return;
            }

            var authCookie = request.Cookies[authCookieName];
            if(authCookie == null) return;
            JDCustomIdentity identity = JDCustomAuthentication.Decrypt(authCookie.Value);
            // An expired identity is not renewed: the request was sent to the exit.
            if(identity == null || identity.Expires < DateTime.Now) return;

            //## obter novo tempo timeout
            if(!string.IsNullOrEmpty(timeoutCookie)) {
                int newtime = -1;
                // A value that does not parse becomes 0, and a value that is zero or negative also
                // leaves Expires as it was decrypted.
                int.TryParse(timeoutCookie, out newtime);
                if(newtime > 0)
                    identity.Expires = DateTime.Now.AddMinutes(newtime);
            }

            string encryptedTicket = JDCustomAuthentication.Encrypt(identity);

            // No Expires is set on the cookie, so the browser keeps it only for its session;
            // HttpOnly hides it from page script.
            var cookie = new HttpCookie(authCookieName, encryptedTicket) { HttpOnly = true };

            response.Cookies.Add(cookie);
        }
    }
}
