using System;
using System.Data;

namespace IXTEREN.Util.Tipos
{
    /// <summary>
    /// Percorre as linhas da primeira tabela de um DataSet pelo índice
    /// </summary>
    public class DataSetTipificadosBase
    {
        private readonly DataSet ds;

        public int indice;

        public DataSetTipificadosBase(DataSet pDs)
        {
            ds = pDs;
        }

        public int Count
        {
            get { return ds.Tables[0].Rows.Count; }
        }

        public string GetConteudoString(string pCampo)
        {
            return Convert.ToString(ds.Tables[0].Rows[indice][pCampo]);
        }
    }
}
