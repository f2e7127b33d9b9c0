// Stand-in for IXTERENControles.JDTextBox of the IXTERENControles control library: a text box
// with the data type IXTEREN.Navigation reads.
using System.Web.UI.WebControls;

namespace IXTERENControles
{
    public class JDTextBox : TextBox
    {
        public DataType Tipo { get; set; }
    }
}
