/*
 * Names ten kinds of data as enum members, starting with Text.
 */
namespace IXTEREN.Navigation
{
    public enum DataType
    {
        Text,
        Float,
        Integer,
        Taxa,
        Data,
        UperCase,  
        Mask,
        ZeroEsquerda,
        Email,
        Hora
    }
}
