using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;
using System.Web;

namespace IXTEREN.Navigation.Tests
{
    /// <summary>
    /// Once Mono's System.Web is loaded, appSettings come from its web configuration rather than
    /// the test assembly's config file, so the tests put the example site's settings there.
    /// </summary>
    internal static class Configuracao
    {
        static Configuracao()
        {
            HttpUtility.HtmlDecode(string.Empty);
            var appSettings = ConfigurationManager.AppSettings;
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(appSettings, false);
            appSettings["3DESKEY"] = "chave-do-site-de-exemplo";
            appSettings["UrlMenu"] = "http://menu.appsettings/";
        }

        public static void Carregar()
        {
        }
    }
}
