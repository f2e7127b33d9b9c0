using System;
using System.Globalization;
using System.Web;
using IXTEREN.Util.BLL;

namespace IXTEREN.Navigation
{
    /// <summary>
    /// Cookie de autenticação: o usuário e seu Expires, criptografados, num cookie HttpOnly
    /// </summary>
    public static class JDCustomAuthentication
    {
        public static string CookieName
        {
            get { return JDNavegWeb.CookieName; }
        }

        public static void SetAuthCookie(string pUsuario, DateTime pExpires)
        {
            HttpContext.Current.Response.Cookies.Add(
                new HttpCookie(CookieName, Encrypt(new JDCustomIdentity(pUsuario, pExpires))) { HttpOnly = true });
        }

        public static void SignOut()
        {
            CookieExpires();
        }

        /// <summary>
        /// Vence o cookie de autenticação no navegador e o tira do pedido em curso, para que a
        /// renovação dos módulos não o devolva
        /// </summary>
        public static void CookieExpires()
        {
            HttpContext.Current.Response.Cookies.Add(
                new HttpCookie(CookieName, string.Empty) { HttpOnly = true, Expires = DateTime.Now.AddDays(-1) });
            HttpContext.Current.Request.Cookies.Remove(CookieName);
        }

        public static HttpCookie GetAutCookie()
        {
            return HttpContext.Current.Request.Cookies[CookieName];
        }

        public static bool ExpiredCookie(HttpCookie pCookie)
        {
            JDCustomIdentity identity = Decrypt(pCookie.Value);
            return identity == null || identity.Expires < DateTime.Now;
        }

        public static string Encrypt(JDCustomIdentity pIdentity)
        {
            return new Crip3DESJD().Criptografar(pIdentity.Expires.ToString("o", CultureInfo.InvariantCulture) + "|" + pIdentity.Name);
        }

        /// <summary>
        /// Identidade do cookie, ou nulo para um valor que não se lê
        /// </summary>
        public static JDCustomIdentity Decrypt(string pValor)
        {
            try
            {
                string conteudo = new Crip3DESJD().Descriptografar(pValor);
                int separador = conteudo.IndexOf('|');
                return new JDCustomIdentity(conteudo.Substring(separador + 1),
                    DateTime.ParseExact(conteudo.Substring(0, separador), "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
