/*
 * Splits CSV text into rows of fields in one pass, tracking whether it is inside a quoted field.
 * Line breaks outside quotes end a row, and empty lines produce no row.
 */
using System.Collections.Generic;
using System.Text;

public static class CSV
{
    // rows of fields; quoted fields may hold commas, line breaks and doubled quotes
    public static List<List<string>> Decode(string text)
    {
        var rows = new List<List<string>>();
        if (string.IsNullOrEmpty(text)) return rows;
        var row = new List<string>();
        var field = new StringBuilder();
        bool quoted = false, rowHasData = false;
        // Skips a leading byte order mark.
        int i = text[0] == '\uFEFF' ? 1 : 0;
        for (; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                // Inside quotes, a doubled quote gives one quote. A single quote ends quoting, but
                // later characters still join the same field: "a"b gives ab.
                if (c != '"') field.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                else quoted = false;
            }
            else if (c == '"') { quoted = true; rowHasData = true; }
            else if (c == ',') { row.Add(field.ToString()); field.Length = 0; rowHasData = true; }
            else if (c == '\r' || c == '\n')
            {
                // A \r\n pair is consumed as one break.
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                // rowHasData keeps rows of empty fields: a line holding only "," gives two empty
                // fields, and a line holding only "" gives one, while an empty line gives no row.
                if (rowHasData || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
                row = new List<string>();
                field.Length = 0;
                rowHasData = false;
            }
            else { field.Append(c); rowHasData = true; }
        }
        // Adds a last row that has no line break after it. An unclosed quote puts the rest of the
        // text into one field.
        if (rowHasData || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
        return rows;
    }
}
