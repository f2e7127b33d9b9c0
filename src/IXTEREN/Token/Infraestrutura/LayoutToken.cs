using System;

namespace IXTEREN.Token.Infraestrutura
{
    /// <summary>
    /// Conteúdo do token: o usuário e a data e hora em que foi gerado
    /// </summary>
    public class LayoutToken
    {
        public string Usuario { get; set; }
        public DateTime DataHora { get; set; }
    }
}
