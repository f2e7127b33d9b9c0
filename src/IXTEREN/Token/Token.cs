using System;
using System.Globalization;
using IXTEREN.Token.Infraestrutura;
using IXTEREN.Util.BLL;

namespace IXTEREN.Token
{
    /// <summary>
    /// Token de acesso externo: usuário e data e hora de geração, criptografados
    /// </summary>
    public class Token
    {
        /// <summary>
        /// Minutos em que o token vale a partir de sua geração
        /// </summary>
        public const int ValidadeMinutos = 5;

        private readonly LayoutToken layout;

        public string TokenBase64 { get; private set; }

        /// <param name="pUsuario">usuário do token</param>
        /// <param name="pDataHora">data e hora de geração; nulo para agora</param>
        public Token(string pUsuario, DateTime? pDataHora)
        {
            layout = new LayoutToken { Usuario = pUsuario, DataHora = pDataHora ?? DateTime.Now };
        }

        public bool GerarToken()
        {
            if (string.IsNullOrEmpty(layout.Usuario))
                return false;

            TokenBase64 = new Crip3DESJD().Criptografar(layout.DataHora.ToString("o", CultureInfo.InvariantCulture) + "|" + layout.Usuario);
            return true;
        }

        /// <summary>
        /// Lê o token para pLayout; falso sem token ou sem usuário; gera exceção para um token
        /// ilegível ou, com pValidarExpiracao, vencido
        /// </summary>
        public static bool ValidarToken(string pToken, ref LayoutToken pLayout, bool pValidarExpiracao)
        {
            if (string.IsNullOrEmpty(pToken))
                return false;

            string conteudo = new Crip3DESJD().Descriptografar(pToken);
            int separador = conteudo.IndexOf('|');

            pLayout.DataHora = DateTime.ParseExact(conteudo.Substring(0, separador), "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            pLayout.Usuario = conteudo.Substring(separador + 1);

            if (pValidarExpiracao && pLayout.DataHora.AddMinutes(ValidadeMinutos) < DateTime.Now)
                throw new InvalidOperationException("Token expirado");

            return !string.IsNullOrEmpty(pLayout.Usuario);
        }
    }
}
