/*
 * Converts between two families of editor DataType enums and .NET types. Enum-to-type methods
 * index a fixed array by the enum's integer value, so a value outside the array throws
 * IndexOutOfRangeException. Type-to-enum methods test a few types and fall back to Text.
 * FormatDataTypeToISO rewrites float and date strings in an en-US form and returns other values
 * unchanged.
 */
using IXTERENControles;
using System;
using System.Globalization;

namespace IXTEREN.Navigation {
    /// <summary>
    /// Classe para conversão de tipos de dados
    /// </summary>
    public class ConvDataType {
        public static Type TypeEditPadraoToTypeSistem(DataType tipo) {
            // Ten entries: index 4 gives DateTime, 2 and 7 give int, 1 and 3 give double, and the
            // rest give string.
            return new[] { typeof(string),typeof(double),typeof(int),typeof(double),typeof(DateTime), typeof(string),typeof(string) ,typeof(int),
            typeof(string), typeof(string)}[(int)tipo];
        }

        public static Type TypeEditAjaxToTypeSistem(IXTERENControles.DataType tipo) {
            // Seventeen entries. Index 7 gives string here, where the other table gives int.
            return new[] { typeof(string),typeof(double),typeof(int),typeof(double),typeof(DateTime), typeof(string),typeof(string) ,typeof(string),
            typeof(string), typeof(string),typeof(string),typeof(string),typeof(string),typeof(string),typeof(string),typeof(string),typeof(string) }[(int)tipo];
        }

        public static string FormatDataTypeToISO(IXTEREN.Navigation.DataType pTipo, string pValor) {
            switch (pTipo) {
                case IXTEREN.Navigation.DataType.Float:
                    // Parses with the current culture and writes with en-US. Example: under a
                    // culture with a decimal comma, "1,5" becomes "1.5".
                    return Convert.ToDouble(pValor).ToString("G", new CultureInfo("en-US"));
                case IXTEREN.Navigation.DataType.Data:
                    // Any time of day is dropped; only year, month and day remain, each padded to
                    // its fixed width.
                    return Convert.ToDateTime(pValor).ToString("yyyy-MM-dd", new CultureInfo("en-US"));
                default:
                    return pValor;
            }
        }

        public static string FormatDataTypeToISO(IXTERENControles.DataType pTipo, string pValor)
        {
            switch (pTipo)
            {
                case IXTERENControles.DataType.Float:
                    return Convert.ToDouble(pValor).ToString("G", new CultureInfo("en-US"));
                case IXTERENControles.DataType.Data:
                    return Convert.ToDateTime(pValor).ToString("yyyy-MM-dd", new CultureInfo("en-US"));
                default:
                    return pValor;
            }
        }

        /// <summary>
        /// Both float and double map to Float. Any type not tested here, such as decimal or long,
        /// falls back to Text.
        /// </summary>
        public static IXTEREN.Navigation.DataType TypeSistemToTypeEditPadrao(Type pTipo) {
            if (pTipo == typeof(string))
                return IXTEREN.Navigation.DataType.Text;
            if (pTipo == typeof(float) || pTipo == typeof(double))
                return IXTEREN.Navigation.DataType.Float;
            if (pTipo == typeof(DateTime))
                return IXTEREN.Navigation.DataType.Data;
            if (pTipo == typeof(int))
                return IXTEREN.Navigation.DataType.Integer;

            return IXTEREN.Navigation.DataType.Text;
        }
        /// <summary>
        /// Uses the same mapping as TypeSistemToTypeEditPadrao, but returns the other enum.
        /// </summary>
        public static IXTERENControles.DataType TypeSistemToTypeEditAjax(Type pTipo) {
            if (pTipo == typeof(string))
                return IXTERENControles.DataType.Text;
            if (pTipo == typeof(float) || pTipo == typeof(double))
                return IXTERENControles.DataType.Float;
            if (pTipo == typeof(DateTime))
                return IXTERENControles.DataType.Data;
            if (pTipo == typeof(int))
                return IXTERENControles.DataType.Integer;

            return IXTERENControles.DataType.Text;
        }
    }
}
