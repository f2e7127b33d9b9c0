// Stand-in for IXTERENControles.JDFaixa of the IXTERENControles control library: a range of two
// JDTextBox controls of one data type.
using System.Web.UI.WebControls;

namespace IXTERENControles
{
    public class JDFaixa : CompositeControl
    {
        private readonly JDTextBox inicial = new JDTextBox { ID = "Inicial" };
        private readonly JDTextBox final = new JDTextBox { ID = "Final" };

        public JDTextBox Inicial { get { return inicial; } }

        public JDTextBox Final { get { return final; } }

        public DataType Tipo { get; set; }

        protected override void CreateChildControls()
        {
            Controls.Add(inicial);
            Controls.Add(final);
        }
    }
}
