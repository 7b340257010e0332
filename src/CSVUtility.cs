using System.Linq;

public static class CSVUtility
{

    #region static methods

    /// <summary>
    /// Combine the columns with "," of CSV.
    /// </summary>
    /// <param name="columns">A row of table data.</param>
    /// <returns>String combined data.</returns>
    public static string JoinCSV (string [] columns)
    {
        // Every cell is quoted, so commas and quotes inside a cell survive the join.
        return string.Join (",", columns.Select (n => EscapeCSV (n)).ToArray ());
    }


    /// <summary>
    /// Split the CSV according to ",".
    /// </summary>
    /// <param name="text">CSV text.</param>
    /// <returns>Columns in a row.</returns>
    public static string [] SplitCSV (string text)
    {
        var cells = new System.Collections.Generic.List<string> ();
        string cell = string.Empty;
        bool inQuotes = false;
        char prev = '\0';
        // A quote character toggles quoted mode, so a comma inside quotes stays part of the cell;
        // a doubled quote inside quotes is copied into the cell as one quote.
        foreach (char c in text) {
            if (c == '"') {
                if (!inQuotes && prev == '"') {
                    cell += c;
                }
                inQuotes = !inQuotes;
            }
            else if (c == ',' && !inQuotes) {
                cells.Add (cell);
                cell = string.Empty;
            }
            else {
                cell += c;
            }
            prev = c;
        }
        // The last cell is always added, so empty text gives one empty cell and a trailing comma
        // gives a trailing empty cell.
        cells.Add (cell);
        return cells.ToArray ();
    }

    /// <summary>
    /// Unescape the CSV.
    /// </summary>
    /// <param name="csv">Strings surrounded by CSV "".</param>
    public static string UnescapeCSV (string csv)
    {
        // Outer quotes are stripped only when both are present; then each doubled quote becomes
        // one.
        if (csv.StartsWith ("\"") && csv.EndsWith ("\"")) {
            csv = csv.Substring (1, csv.Length - 2);
        }
        csv = csv.Replace ("\"\"", "\"");
        return csv;
    }

    /// <summary>
    /// Escape the string to CSV.
    /// </summary>
    /// <param name="raw">Original strings.</param>
    public static string EscapeCSV (string raw)
    {
        // Quotes are doubled, then the whole value is wrapped even without special characters: a"b
        // becomes "a""b".
        raw = raw.Replace ("\"", "\"\"");
        raw = '"' + raw + '"';
        return raw;
    }

    #endregion
}
