/*
 * Extension methods that place one grid of strings, held as a list of rows, into another. Copy
 * overwrites a rectangle and grows the destination with empty cells as needed. Insert first shifts
 * existing rows and cells to make room, then writes the rectangle.
 */
using System.Collections.Generic;
using System.Linq;

public static class TableExtensions
{
    #region static methods

    /// <summary>
    /// Copies the source table to the destination.
    /// </summary>
    public static void Copy (this List<List<string>> destination, List<List<string>> source, int startColumn, int startRow)
    {

        // Width is the longest source row; an empty source gives 0 through DefaultIfEmpty, so
        // nothing is written.
        int rangeX = source.Select (x => x.Count).DefaultIfEmpty ().Max ();
        int rangeY = source.Count ();

        foreach (var row in destination) {
            while (row.Count < startColumn + rangeX) {
                row.Add (string.Empty);
            }
        }

        while (destination.Count < rangeY + startRow) {
            destination.Add (Enumerable.Repeat (string.Empty, startColumn + rangeX).ToList ());
        }

        for (int y = startRow; y < startRow + rangeY; ++y) {
            for (int x = startColumn; x < startColumn + rangeX; ++x) {
                // A source row shorter than rangeX leaves the padded empty cells after its end
                // unchanged.
                if (source.Count > (y - startRow) && source [y - startRow].Count > (x - startColumn)) {
                    destination [y] [x] = source [y - startRow] [x - startColumn];
                }
            }
        }
    }

    /// <summary>
    /// Inserts the source table to the destination.
    /// </summary>
    public static void Insert (this List<List<string>> destination, List<List<string>> table, int startColumn, int startRow)
    {
        // The original width is read from the first row only.
        int origRangeX = destination.Any () ? destination [0].Count : 0;
        int origRangeY = destination.Count;

        int rangeX = table.Select (x => x.Count).DefaultIfEmpty ().Max ();
        int rangeY = table.Count ();

        // Create empty rows
        while (destination.Count < startRow) {
            destination.Add (new List<string> ());
        }

        // Insert more rows
        while (destination.Count < (startRow > origRangeY ? startRow : origRangeY) + rangeY) {
            // Inserting at startRow pushes existing rows down. For example, a table two rows high
            // placed at row 1 of 3 rows gives 5 rows, with old rows 1 and 2 moved to rows 3 and 4.
            destination.Insert (startRow, new List<string> ());
        }

        foreach (var row in destination) {
            // Add empty columns
            while (row.Count < startColumn) {
                row.Add (string.Empty);
            }

            // Insert more columns
            while (row.Count < (startColumn > origRangeX ? startColumn : origRangeX) + rangeX) {
                // Cells inserted at startColumn shift existing cells right, in the same way as
                // rows.
                row.Insert (startColumn, string.Empty);
            }
        }

        for (int y = startRow; y < startRow + rangeY; ++y) {
            for (int x = startColumn; x < startColumn + rangeX; ++x) {
                // Every table row must have rangeX cells, or this indexing throws.
                destination [y] [x] = table [y - startRow] [x - startColumn];
            }
        }
    }

    #endregion
}
