/*
 * Builds an output workbook from a template file, sets the horizontal alignment of cell C5 twice
 * through its style and reads it back, then saves the result. A separate helper copies a
 * rectangular block of cells into another position. It can carry formulas or values, comments,
 * styles, column widths, row heights and merged areas. For merges it calls ClearMergeCellsInRange
 * first, so existing merges that overlap the target are undone before each new merge is set. The
 * helper returns the destination range, sized to the block it actually copied.
 */
using System.IO;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace RgbIssue
{
    internal class Program
    {
        /// <summary>
        /// Only the top-left corner of destination is used; the copied size comes from source,
        /// clipped to the source sheet's used dimension.
        /// </summary>
        private static ExcelRange CopyPaste(
            ExcelRange source, ExcelRange destination, bool copyComments,
            bool copyFormatting,
            bool copyFormulas, bool copyValues,
            bool copyColumnWidth, bool copyRowHeight,
            bool copyMergedCells)
        {
            // Both bounds are inclusive, so a source of B2:D5 gives 3 columns and 4 rows.
            int sourceColumnLength = source.End.Column - source.Start.Column + 1;
            int sourceRowLength = source.End.Row - source.Start.Row + 1;

            // The count is capped at the last used column number, not at the columns left after
            // the start. A 10-column source on a sheet whose used area ends at column 6 copies 6
            // columns.
            int copiedColumnLength = sourceColumnLength > source.Worksheet.Dimension.End.Column
                ? source.Worksheet.Dimension.End.Column
                : sourceColumnLength;

            int copiedRowLength = sourceRowLength > source.Worksheet.Dimension.End.Row
                ? source.Worksheet.Dimension.End.Row
                : sourceRowLength;

            for (int i = 0; i < copiedRowLength; i++)
            {
                for (int j = 0; j < copiedColumnLength; j++)
                {
                    var cell = source.Worksheet.Cells[i + source.Start.Row,
                        j + source.Start.Column];

                    var targetCell = destination.Worksheet.Cells[i + destination.Start.Row,
                        j + destination.Start.Column];

                    // A formula wins over a value. It is converted to R1C1 relative to the source
                    // cell, so its references keep the same offset at the target: "=A1" written in
                    // C3 points at C3's relative position and lands in E5 as a reference to C3.
                    if (copyFormulas && cell.Formula != "")
                    {
                        targetCell.FormulaR1C1 = ExcelCellBase.TranslateToR1C1(cell.Formula, cell.Start.Row,
                            cell.Start.Column);
                    }
                    else if (copyValues)
                    {
                        targetCell.Value = cell.Value;
                    }

                    if (copyComments && cell.Comment != null)
                    {
                        // A cell holds at most one comment, so any existing one on the target is
                        // removed before the copy is added.
                        if (targetCell.Comment != null)
                        {
                            targetCell.Worksheet.Comments.Remove(targetCell.Comment);
                        }

                        targetCell.AddComment(cell.Comment.Text, cell.Comment.Author);
                    }

                    if (copyFormatting)
                    {
                        // Assigning the StyleID shares the source cell's whole style.
                        targetCell.StyleID = cell.StyleID;
                        // The number format is assigned again after the style is shared.
                        targetCell.Style.Numberformat.Format = cell.Style.Numberformat.Format;
                    }
                }
            }

            // Widths, like heights below, follow the clipped counts, not the full source size.
            if (copyColumnWidth)
            {
                for (int i = 0; i < copiedColumnLength; i++)
                {
                    destination.Worksheet.Column(i + destination.Start.Column).Width =
                        source.Worksheet.Column(i + source.Start.Column).Width;
                }
            }

            if (copyRowHeight)
            {
                for (int i = 0; i < copiedRowLength; i++)
                {
                    destination.Worksheet.Row(i + destination.Start.Row).Height =
                        source.Worksheet.Row(i + source.Start.Row).Height;
                }
            }

            if (copyMergedCells)
            {
                var mergedCells = source.Worksheet.MergedCells.Where(address => address != null).ToArray();

                foreach (var mergedCell in mergedCells)
                {
                    var address = new ExcelAddress(mergedCell);

                    // Only merged areas lying wholly inside the unclipped source range are copied;
                    // partly overlapping ones are skipped.
                    if (address.Start.Row >= source.Start.Row
                        && address.End.Row <= source.End.Row
                        && address.Start.Column >= source.Start.Column
                        && address.End.Column <= source.End.Column)
                    {
                        // Add original template row/column to start destination row/column amounts to paste row/column amounts
                        var destinationRow = destination.Start.Row + address.Start.Row - source.Start.Row;

                        // With the source at C3, a merge at D5:E6 and the destination at H10, the
                        // row is 10+5-3=12 and the column is 8+4-3=9, giving I12:J13.
                        var destinationColumn =
                            destination.Start.Column + address.Start.Column - source.Start.Column;

                        var mergeRange = destination.Worksheet.Cells[destinationRow, destinationColumn,
                            destinationRow + address.Rows - 1, destinationColumn + address.Columns - 1];

                        // Merged areas already overlapping the target are removed before the new
                        // merge is set.
                        ClearMergeCellsInRange(mergeRange);
                        mergeRange.Merge = true;
                    }
                }
            }

            // The returned range has the clipped size, starting at the destination's corner.
            return destination.Worksheet.Cells[destination.Start.Row, destination.Start.Column,
                destination.Start.Row + copiedRowLength - 1,
                destination.Start.Column + copiedColumnLength - 1];
        }

        /// <summary>
        /// Unmerges every merged area that overlaps the given range, so that the range can be merged.
        /// </summary>
        private static void ClearMergeCellsInRange(ExcelRange mergeRange)
        {
            // A snapshot is iterated because unmerging changes the worksheet's merged list.
            var mergedCells = mergeRange.Worksheet.MergedCells.ToArray();

            foreach (var mergedCell in mergedCells)
            {
                if (mergedCell != null)
                {
                    var originalMergedRange = mergeRange.Worksheet.Cells[mergedCell];

                    // Rectangles overlap when each starts no later than the other ends on both
                    // axes, and shared edges count: A1:B2 and B2:C3 meet at B2.
                    if (originalMergedRange.Start.Row <= mergeRange.End.Row
                        && originalMergedRange.End.Row >= mergeRange.Start.Row
                        && originalMergedRange.Start.Column <= mergeRange.End.Column
                        && originalMergedRange.End.Column >= mergeRange.Start.Column)
                    {
                        mergeRange.Worksheet.Cells[mergedCell].Merge = false;
                    }
                }
            }
        }

        private static void Main(string[] args)
        {
            // The second file is the template the package loads; Save writes to the first.
            using (var package = new ExcelPackage(new FileInfo("Output.xlsx"), new FileInfo("Template.xlsx")))
            {
                var workbook = package.Workbook;

                var worksheet = workbook.Worksheets[1];

                var range = worksheet.Cells["C5"];

                // Right is set through the range, then Left through a kept reference to the same
                // style, and the final value is read back.
                range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                var style = range.Style;
                style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                var horizontalAlignment = style.HorizontalAlignment;

                package.Save();
            }
        }
    }
}
