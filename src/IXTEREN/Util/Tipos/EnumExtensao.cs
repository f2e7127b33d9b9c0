/*
 * Turns an enum value into a pair of its display text and its number as a decimal string, with the
 * number read through Convert.ToInt64.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IXTEREN.Util.Tipos
{
    public static class EnumExtensao
    {
        /// <summary>
        /// Descrição (DescriptionAttribute, ou o nome) e valor numérico do Enum
        /// </summary>
        public static KeyValuePair<string, string> ToDescriptionValuePair(this Enum pEnum)
        {
            // GetField returns null when ToString does not give a single member name, as for an
            // undefined number, and then that ToString text is the display text.
            var campo = pEnum.GetType().GetField(pEnum.ToString());
            var descricao = campo == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(campo, typeof(DescriptionAttribute));
            // E.g. a member marked Description("Em análise") with value 3 gives ("Em análise",
            // "3"); an unmarked member gives its own name.
            return new KeyValuePair<string, string>(descricao == null ? pEnum.ToString() : descricao.Description,
                Convert.ToInt64(pEnum).ToString());
        }
    }
}
