using System;
using TELVOVIO.WEB;
using Xunit;

namespace IXTEREN.Navigation.Tests
{
    public class ConfiguracaoTests
    {
        public ConfiguracaoTests()
        {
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
            }
            finally
            {
                Environment.SetEnvironmentVariable("LANLALOR__UrlMenu", null);
            }
        }
    }
}
