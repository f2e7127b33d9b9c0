/*
 * Checks that ConfigurationHelper.GetConfigValue prefers environment variables to appSettings. A
 * variable named with both LANLALOR and CLIENTE outranks the one named with LANLALOR alone.
 */
using System;
using TELVOVIO.WEB;
using Xunit;

namespace IXTEREN.Navigation.Tests
{
    public class ConfiguracaoTests
    {
        public ConfiguracaoTests()
        {
            // Writes the example settings, so UrlMenu has its appSettings value before any
            // variable exists.
            Configuracao.Carregar();
        }

        [Fact]
        public void VariavelDeAmbienteVemAntesDoAppSettings()
        {
            Assert.Equal("http://menu.appsettings/", ConfigurationHelper.GetConfigValue("UrlMenu", "LANLALOR"));
            Environment.SetEnvironmentVariable("LANLALOR__UrlMenu", "http://menu.ambiente/");
            try
            {
                Assert.Equal("http://menu.ambiente/", ConfigurationHelper.GetConfigValue("UrlMenu", "LANLALOR"));
                // With only "LANLALOR__UrlMenu" set, the CLIENTE lookup also gets the shared
                // value.
                Assert.Equal("http://menu.ambiente/", ConfigurationHelper.GetConfigValue("UrlMenu", "CLIENTE"));
                Environment.SetEnvironmentVariable("LANLALOR_CLIENTE__UrlMenu", "http://menu.cliente/");
                // The variable naming CLIENTE now wins over the shared one for the CLIENTE lookup.
                Assert.Equal("http://menu.cliente/", ConfigurationHelper.GetConfigValue("UrlMenu", "CLIENTE"));
            }
            finally
            {
                // Setting a variable to null removes it from the process, so later tests that read
                // UrlMenu see appSettings again.
                Environment.SetEnvironmentVariable("LANLALOR__UrlMenu", null);
                Environment.SetEnvironmentVariable("LANLALOR_CLIENTE__UrlMenu", null);
            }
        }
    }
}
