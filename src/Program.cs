using System.IO;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace RgbIssue
{
    internal class Program
    {
        private static ExcelRange CopyPaste(
            ExcelRange tempSource, ExcelRange tempDestination, bool copyComments,
            bool copyFormatting,
            bool copyFormulas, bool copyValues,
            bool copyColumnWidth, bool copyRowHeight,
            bool copyMergedCells)
        {
            int sourceColumnLength = tempSource.End.Column - tempSource.Start.Column + 1;
            int sourceRowLength = tempSource.End.Row - tempSource.Start.Row + 1;

            // Clamps the copied width to the sheet's used columns; Dimension is null on an empty
            // sheet, so the source sheet needs at least one used cell.
            int copiedColumnLength = sourceColumnLength > tempSource.Worksheet.Dimension.End.Column
                ? tempSource.Worksheet.Dimension.End.Column
                : sourceColumnLength;

            int copiedRowLength = sourceRowLength > tempSource.Worksheet.Dimension.End.Row
                ? tempSource.Worksheet.Dimension.End.Row
                : sourceRowLength;

            for (int i = 0; i < copiedRowLength; i++)
            {
                for (int j = 0; j < copiedColumnLength; j++)
                {
                    var cell = tempSource.Worksheet.Cells[i + tempSource.Start.Row,
                        j + tempSource.Start.Column];

                    var tempTargetRange = tempDestination.Worksheet.Cells[i + tempDestination.Start.Row,
                        j + tempDestination.Start.Column];

                    // A formula takes the place of the value; the value is only copied when there
                    // is no formula or formulas are not wanted.
                    if (copyFormulas && cell.Formula != "")
                    {
                        // The formula is stored in R1C1 form relative to the source cell, so
                        // relative references shift with the paste; e.g. "=A1" in B2 becomes
                        // R[-1]C[-1] and points one row up and one column left of the target.
                        tempTargetRange.FormulaR1C1 = ExcelCellBase.TranslateToR1C1(cell.Formula, cell.Start.Row,
                            cell.Start.Column);
                    }
                    else if (copyValues)
                    {
                        tempTargetRange.Value = cell.Value;
                    }

                    if (copyComments && cell.Comment != null)
                    {
                        if (tempTargetRange.Comment != null)
                        {
                            tempTargetRange.Worksheet.Comments.Remove(tempTargetRange.Comment);
                        }

                        tempTargetRange.AddComment(cell.Comment.Text, cell.Comment.Author);
                    }

                    if (copyFormatting)
                    {
                        // Assigning the StyleID shares the source cell's whole style.
                        tempTargetRange.StyleID = cell.StyleID;
                        tempTargetRange.Style.Numberformat.Format = cell.Style.Numberformat.Format;
                    }
                }
            }

            if (copyColumnWidth)
            {
                for (int i = 0; i < copiedColumnLength; i++)
                {
                    tempDestination.Worksheet.Column(i + tempDestination.Start.Column).Width =
                        tempSource.Worksheet.Column(i + tempSource.Start.Column).Width;
                }
            }

            if (copyRowHeight)
            {
                for (int i = 0; i < copiedRowLength; i++)
                {
                    tempDestination.Worksheet.Row(i + tempDestination.Start.Row).Height =
                        tempSource.Worksheet.Row(i + tempSource.Start.Row).Height;
                }
            }

            if (copyMergedCells)
            {
                var mergedCells = tempSource.Worksheet.MergedCells.Where(address => address != null).ToArray();

                foreach (var mergedCell in mergedCells)
                {
                    var address = new ExcelAddress(mergedCell);

                    // Only merged areas lying wholly inside the source block are copied; an area
                    // crossing its edge is skipped.
                    if (address.Start.Row >= tempSource.Start.Row
                        && address.End.Row <= tempSource.End.Row
                        && address.Start.Column >= tempSource.Start.Column
                        && address.End.Column <= tempSource.End.Column)
                    {
                        // Add original template row/column to start destination row/column amounts to paste row/column amounts
                        var destinationRow = tempDestination.Start.Row + address.Start.Row - tempSource.Start.Row;

                        var destinationColumn =
                            tempDestination.Start.Column + address.Start.Column - tempSource.Start.Column;

                        var mergeRange = tempDestination.Worksheet.Cells[destinationRow, destinationColumn,
                            destinationRow + address.Rows - 1, destinationColumn + address.Columns - 1];

                        // Merged areas already overlapping the target are removed before the new
                        // merge is set.
                        ClearMergeCellsInRange(mergeRange);
                        mergeRange.Merge = true;
                    }
                }
            }

            // The returned range covers the pasted block, using the clamped size, and starts at
            // the destination's top-left cell.
            return tempDestination.Worksheet.Cells[tempDestination.Start.Row, tempDestination.Start.Column,
                tempDestination.Start.Row + copiedRowLength - 1,
                tempDestination.Start.Column + copiedColumnLength - 1];
        }

        /// <summary>
        /// Unmerges every merged area that overlaps the given range, so that the range can be merged.
        /// </summary>
        private static void ClearMergeCellsInRange(ExcelRange mergedRange)
        {
            // The addresses are copied to an array first, so unmerging does not change the
            // collection during the loop.
            var mergedCells = mergedRange.Worksheet.MergedCells.ToArray();

            foreach (var mergedCell in mergedCells)
            {
                if (mergedCell != null)
                {
                    var originalMergedRange = mergedRange.Worksheet.Cells[mergedCell];

                    if (originalMergedRange.Start.Row <= mergedRange.End.Row
                        && originalMergedRange.End.Row >= mergedRange.Start.Row
                        && originalMergedRange.Start.Column <= mergedRange.End.Column
                        && originalMergedRange.End.Column >= mergedRange.Start.Column)
                    {
                        mergedRange.Worksheet.Cells[mergedCell].Merge = false;
                    }
                }
            }
        }

        private static void Main(string[] args)
        {
            // The template is loaded as the starting content, and Save writes the result to
            // Output.xlsx.
            using (var package = new ExcelPackage(new FileInfo("Output.xlsx"), new FileInfo("Template.xlsx")))
            {
                var workbook = package.Workbook;

                var worksheet = workbook.Worksheets[1];

                var range = worksheet.Cells["C5"];

                // Right is set first and Left afterwards, through a saved Style object, so reading
                // the value back shows which setting remains on C5.
                range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                var style = range.Style;
                style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                var mmp = style.HorizontalAlignment;

                package.Save();
            }
        }
    }
}
