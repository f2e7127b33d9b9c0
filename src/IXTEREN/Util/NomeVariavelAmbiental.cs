namespace IXTEREN.Util
{
    /// <summary>
    /// Nomes das variáveis de Application que o site define
    /// </summary>
    public static class NomeVariavelAmbiental
    {
        public const string NomeSistema = "AppWeb.NomeSistema";
        public const string NomeTecnicoSistema = "AppWeb.NomeTecnicoSistema";
    }
}
