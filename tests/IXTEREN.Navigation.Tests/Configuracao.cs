using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;
using System.Web;

namespace IXTEREN.Navigation.Tests
{
    /// <summary>
    /// Outside a host, Mono's System.Web reads appSettings from its own web configuration (one for
    /// each request path) and builds cookies only with an application folder; the tests give it the
    /// test folder and write the example site's settings into the appSettings in force.
    /// </summary>
    internal static class Configuracao
    {
        static Configuracao()
        {
            AppDomain.CurrentDomain.SetData(".appPath", AppContext.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpUtility.HtmlDecode(string.Empty);
        }

        private static readonly object trava = new object();

        /// <summary>
        /// Test classes outside the site's collection run at the same time, so the writes are
        /// made one at a time
        /// </summary>
        public static void Carregar()
        {
            lock (trava)
            {
                var appSettings = ConfigurationManager.AppSettings;
                typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(appSettings, false);
                appSettings["3DESKEY"] = "chave-do-site-de-exemplo";
                appSettings["UrlMenu"] = "http://menu.appsettings/";
            }
        }
    }
}
