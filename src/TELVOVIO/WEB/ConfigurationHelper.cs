/*
 * Looks up configuration values by key, either from appSettings or from environment variables
 * named after a client code. The client-aware overload checks machine, user and process variables
 * in that order, then the default client's variable, then appSettings.
 */
using System;
using System.Configuration;

namespace TELVOVIO.WEB
{
    public static class ConfigurationHelper { 

        private const string SiglaClientePadrao = "LANLALOR";

        public static string GetConfigValue(string pTag)
        {
            // Missing or whitespace-only settings return an empty string, never null.
            if (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[pTag]))
            {
                return string.Empty;
            }

            return ConfigurationManager.AppSettings[pTag];
        }

        public static string GetConfigValue(string chave, string siglaCliente)
        {
            // For key Db and client X the name is the default code plus _X__Db; for the default
            // client it is the default code plus __Db.
            var nomeEnv = (siglaCliente != SiglaClientePadrao ? $"{SiglaClientePadrao}_{siglaCliente}__" : $"{SiglaClientePadrao}__") + chave;

         
            string valor = Environment.GetEnvironmentVariable(nomeEnv, EnvironmentVariableTarget.Machine);

            if (string.IsNullOrEmpty(valor))
            {
                valor = Environment.GetEnvironmentVariable(nomeEnv, EnvironmentVariableTarget.User);
            }

            if (string.IsNullOrEmpty(valor))
            {
                valor = Environment.GetEnvironmentVariable(nomeEnv, EnvironmentVariableTarget.Process);
            }

            // The recursive call uses the default code, so this branch cannot run again and
            // recursion stops after one level.
            if (string.IsNullOrEmpty(valor) && siglaCliente != SiglaClientePadrao)
            {
                valor = GetConfigValue(chave, SiglaClientePadrao);
            }

            if (string.IsNullOrEmpty(valor))
            {
                valor = GetConfigValue(chave);
            }

            return valor;
        }
    }
}
