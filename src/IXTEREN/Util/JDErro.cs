using System;

namespace IXTEREN.Util
{
    /// <summary>
    /// Erro de regra de tela, com o campo que o causou
    /// </summary>
    public class JDErro : Exception
    {
        public string Campo { get; set; }

        public JDErro(string pMensagem) : base(pMensagem)
        {
        }

        public JDErro(string pMensagem, string pCampo) : base(pMensagem)
        {
            Campo = pCampo;
        }
    }
}
