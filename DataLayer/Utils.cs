using System;
using System.Collections.Generic;
using System.Text;

namespace Galtarix.GALNEREL.DataLayer
{
    public static class Utils
    {
        /// <summary>
        /// URL-encodes a text for the client (as JavaScript's encodeURIComponent does); null stays null.
        /// </summary>
        public static string EncodeValue(string value)
        {
            return value == null ? null : Uri.EscapeDataString(value);
        }

        /// <summary>
        /// Decodes a text URL-encoded by the client; null stays null.
        /// </summary>
        public static string DecodeValue(string value)
        {
            return value == null ? null : Uri.UnescapeDataString(value);
        }

        /// <summary>
        /// Turns a form designer text into display text: a single '&amp;' marks an access key and is
        /// dropped, "&amp;&amp;" stands for one '&amp;'. For example "Save &amp;&amp; &amp;Close" gives
        /// "Save &amp; Close".
        /// </summary>
        public static string DecodeText(this string text)
        {
            if (text == null)
            {
                return null;
            }

            StringBuilder result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '&' && i + 1 < text.Length)
                {
                    i++;
                }
                result.Append(text[i]);
            }
            return result.ToString();
        }

        /// <summary>
        /// Decodes the values and forced-valid descriptions of fields and changed table cells sent
        /// by the client.
        /// </summary>
        public static void DecodeChangedFields(IEnumerable<FieldData> changedFields)
        {
            if (changedFields == null)
            {
                return;
            }

            foreach (FieldData field in changedFields)
            {
                DecodeField(field);
                if (field.Table != null && field.Table.ChangedCells != null)
                {
                    foreach (FieldTableDataCell cell in field.Table.ChangedCells)
                    {
                        DecodeField(cell);
                    }
                }
            }
        }

        public static Guid GenerateGUID()
        {
            return Guid.NewGuid();
        }

        private static void DecodeField(FieldDataBase field)
        {
            field.Value = DecodeValue(field.Value);
            field.ForcedValidDescription = DecodeValue(field.ForcedValidDescription);
        }
    }
}
