// Stand-in for IXTERENControles.DataType of the IXTERENControles control library: only the values
// IXTEREN.Navigation names, at the indexes of ConvDataType's table.
namespace IXTERENControles
{
    public enum DataType
    {
        Text = 0,
        Float = 1,
        Integer = 2,
        Data = 4
    }
}
