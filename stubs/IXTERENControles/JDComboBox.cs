// Stand-in for IXTERENControles.JDComboBox of the IXTERENControles control library: a drop-down
// list that hands itself out as DropDownList.
using System.Web.UI.WebControls;

namespace IXTERENControles
{
    public class JDComboBox : DropDownList
    {
        public DropDownList DropDownList
        {
            get { return this; }
        }
    }
}
