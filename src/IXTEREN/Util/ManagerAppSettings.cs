using System.Configuration;

namespace IXTEREN.Util
{
    /// <summary>
    /// Acesso às chaves de appSettings do arquivo de configuração
    /// </summary>
    public static class ManagerAppSettings
    {
        public static string[] GetAllKeys()
        {
            return ConfigurationManager.AppSettings.AllKeys;
        }

        public static string GetValue(string pChave)
        {
            return ConfigurationManager.AppSettings[pChave];
        }
    }
}
