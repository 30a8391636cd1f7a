/*
 * Runs the RgbIssue program's private CopyPaste method and its entry point through reflection. Two
 * tests build workbooks in memory, paste a block through a helper and check values, formulas,
 * comments, formats, sizes and merges at the destination. The third test copies input files into a
 * fresh temp folder, runs the entry point there and reads back Output.xlsx. That test changes the
 * process-wide current folder, so it restores the folder and deletes the temp folder in a finally
 * block.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Xunit;

namespace RgbIssue.Tests
{
    // One class, so the test that changes the current folder never runs beside the others.
    public class ProgramTests
    {
        /// <summary>
        /// Loaded once by name and shared by the CopyPaste helper and the entry-point test.
        /// </summary>
        private static readonly Assembly Program = Assembly.Load("RgbIssue");

        private static ExcelRange CopyPaste(ExcelRange source, ExcelRange destination, bool copyComments,
            bool copyFormatting, bool copyFormulas)
        {
            var method = Program.GetType("RgbIssue.Program")
                .GetMethod("CopyPaste", BindingFlags.NonPublic | BindingFlags.Static);
            // Passes the three flags under test and fixes the four trailing arguments to true;
            // Invoke returns object, so the result is cast back to ExcelRange.
            return (ExcelRange)method.Invoke(null,
                new object[] { source, destination, copyComments, copyFormatting, copyFormulas, true, true, true, true });
        }

        [Fact]
        public void CopyPasteCopiesTheBlockWithFormulasCommentsFormatsSizesAndInnerMerges()
        {
            using (var package = new ExcelPackage())
            {
                var source = package.Workbook.Worksheets.Add("Source");
                var target = package.Workbook.Worksheets.Add("Target");
                source.Cells["B2"].Value = 5;
                source.Cells["B2"].Style.Numberformat.Format = "0.00";
                source.Cells["C2"].Value = "text";
                source.Cells["C2"].AddComment("note", "Ann");
                source.Cells["B3"].Formula = "B2+C4";
                source.Cells["C4"].Value = 1;
                source.Column(3).Width = 20;
                source.Row(3).Height = 30;
                // C3:D3 lies inside the copied block B2:D4, D4:E5 crosses its edge, and B5:C5 is
                // merged then unmerged outside it.
                source.Cells["C3:D3"].Merge = true;
                source.Cells["D4:E5"].Merge = true;
                source.Cells["B5:C5"].Merge = true;
                source.Cells["B5:C5"].Merge = false;
                // These target-side items sit where the paste lands, so the test sees whether they
                // are replaced.
                target.Cells["G10"].AddComment("old", "Bob");
                target.Cells["H11:I11"].Merge = true;

                // B2 maps to F10, an offset of four columns and eight rows, so D4 maps to H12.
                var pasted = CopyPaste(source.Cells["B2:D4"], target.Cells["F10"], true, true, true);

                Assert.Equal("F10:H12", pasted.Address);
                Assert.Equal(5, Convert.ToInt32(target.Cells["F10"].Value));
                Assert.Equal("text", target.Cells["G10"].Value);
                // Each reference shifts by the same offset: B2 becomes F10 and C4 becomes G12.
                Assert.Equal("F10+G12", target.Cells["F11"].Formula);
                Assert.Equal("note", target.Cells["G10"].Comment.Text);
                Assert.Equal("Ann", target.Cells["G10"].Comment.Author);
                Assert.Equal("0.00", target.Cells["F10"].Style.Numberformat.Format);
                // Source column C (3) maps to G (7), and source row 3 maps to 11.
                Assert.Equal(20, target.Column(7).Width);
                Assert.Equal(30, target.Row(11).Height);
                // Only the inner merge C3:D3, shifted to G11:H11, is expected; null entries are
                // dropped before comparing.
                Assert.Equal(new[] { "G11:H11" }, target.MergedCells.Where(address => address != null));
            }
        }

        [Fact]
        public void CopyPasteClampsToTheUsedAreaAndSkipsFormulasCommentsAndFormatsWhenNotWanted()
        {
            using (var package = new ExcelPackage())
            {
                var source = package.Workbook.Worksheets.Add("Source");
                var target = package.Workbook.Worksheets.Add("Target");
                source.Cells["B1"].Value = 7;
                source.Cells["B1"].AddComment("note", "Ann");
                source.Cells["B1"].Style.Numberformat.Format = "0.00";
                source.Cells["B2"].Formula = "B1*2";

                var pasted = CopyPaste(source.Cells["B1:D3"], target.Cells["A10"], false, false, false);

                // B1:D3 spans three rows but only rows 1 and 2 hold data, so the result ends at
                // row 11.
                Assert.Equal("A10:B11", pasted.Address);
                Assert.Equal(7, Convert.ToInt32(target.Cells["A10"].Value));
                Assert.Null(target.Cells["A10"].Comment);
                // With formatting off, A10 keeps the default format instead of "0.00"; with
                // formulas off, A11 gets no formula.
                Assert.Equal("General", target.Cells["A10"].Style.Numberformat.Format);
                Assert.Equal("", target.Cells["A11"].Formula);
            }
        }

        [Fact]
        public void MainLeavesC5OfTheFirstSheetLeftAligned()
        {
            // A random name keeps each run in its own folder.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            var previous = Directory.GetCurrentDirectory();
            foreach (var name in new[] { "Template.xlsx", "appsettings.json" })
            {
                // Main runs with the temp folder as the current directory, so the two files are
                // copied there from the test output folder.
                File.Copy(Path.Combine(AppContext.BaseDirectory, name), Path.Combine(folder.FullName, name));
            }

            try
            {
                Directory.SetCurrentDirectory(folder.FullName);
                // Main takes a string array, so an empty one is wrapped as the single argument.
                Program.EntryPoint.Invoke(null, new object[] { new string[0] });

                using (var package = new ExcelPackage(new FileInfo("Output.xlsx")))
                {
                    // Index 1 is the first sheet here.
                    Assert.Equal(ExcelHorizontalAlignment.Left,
                        package.Workbook.Worksheets[1].Cells["C5"].Style.HorizontalAlignment);
                }
            }
            finally
            {
                // Restored before the delete, so the temp folder is no longer the current
                // directory when it is removed.
                Directory.SetCurrentDirectory(previous);
                folder.Delete(true);
            }
        }
    }
}
