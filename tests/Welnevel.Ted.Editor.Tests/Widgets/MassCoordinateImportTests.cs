/*
 * PointParser.Parse reads point text under a header row. It converts each line's attributes by the
 * field definitions, counts records and invalid records, and writes one error per rejected line.
 * CoordinateImportPreviewViewModel then takes the parsed points, marks repeated points as
 * duplicates and excludes them from the import counts.
 */
using System.Collections.Generic;
using ESRI.ArcGIS.Client;
using Welnevel.Ted.Editor.Services;
using Welnevel.Ted.Editor.Widgets.ImportCoordinates;
using Xunit;

namespace Welnevel.Ted.Editor.Tests.Widgets
{
    public class MassCoordinateImportTests
    {
        /// <summary>
        /// NAZEV allows at most five characters and KOD must be numeric. A value breaking either
        /// makes its line invalid.
        /// </summary>
        private static readonly List<Field> Fields = new List<Field>
        {
            new Field { FieldName = "NAZEV", Type = Field.FieldType.String, Length = 5 },
            new Field { FieldName = "KOD", Type = Field.FieldType.Integer },
        };

        [Fact]
        public void ParsedLinesReachThePreviewWithBadLinesCountedAndTheDuplicateExcluded()
        {
            var errors = new List<string>();
            // Of seven non-empty data lines, the blank one being uncounted, four are rejected: the
            // comma decimal, "TOOLONG", the non-numeric KOD "x" and the line missing its
            // attributes. Semicolon and tab separators are accepted.
            var result = PointParser.Parse(
                "y x z NAZEV KOD\r\n" +
                "700000.10 1045000.20 250.5 A 1\r\n" +
                "\r\n" +
                "700010;1045010;251;B;2\r\n" +
                "700000.10\t1045000.20\t250.5\tC\t3\r\n" +
                "700020,5 1045020 252 D 4\r\n" +
                "700030 1045030 253 TOOLONG 5\r\n" +
                "700040 1045040 254 E x\r\n" +
                "700050 1045050 255\r\n", Fields, errors);

            Assert.Equal(7, result.TotalRecords);
            Assert.Equal(4, result.InvalidRecords);
            Assert.Equal(4, errors.Count);
            // Errors follow line order, each quoting the offending value or line.
            Assert.Contains("700020,5", errors[0]);
            Assert.Contains("TOOLONG", errors[1]);
            Assert.Contains("'x'", errors[2]);
            Assert.Contains("700050 1045050 255", errors[3]);

            var first = result.Points[0];
            // The y column becomes X and the x column becomes Y, both negated: 700000.10 in y
            // gives X = -700000.10.
            Assert.Equal(-700000.10, first.Key.X);
            Assert.Equal(-1045000.20, first.Key.Y);
            Assert.Equal(250.5, first.Key.Z);
            // KOD is an Integer field, yet its value is stored as the double 1.0.
            Assert.Equal(new Dictionary<string, object> { { "NAZEV", "A" }, { "KOD", 1.0 } }, first.Value);

            var preview = new CoordinateImportPreviewViewModel(result);
            // PointReverseCoordinates gives back the positive x column value, 1045000.20.
            Assert.Equal(1045000.20, preview.ImportPoints[0].PointReverseCoordinates.X);
            Assert.Equal(3, preview.TotalRecordsCount);
            // Of the three valid points, the third (C) repeats A's x, y and z. It is marked as a
            // duplicate, leaving two to import.
            Assert.Equal(2, preview.RecordsForImportCount);
            Assert.Equal(1, preview.RecordsExcludedFromImportCount);
            Assert.True(preview.ImportPoints[2].HasDuplicity);
            Assert.False(preview.ImportPoints[2].IncludeToImport);
        }

        [Fact]
        public void AnExactPairBehindAPointOfAnotherHeightIsExcluded()
        {
            // Lines split on "\n" alone. The second point differs from the first only in height,
            // and the third repeats the second exactly.
            var result = PointParser.Parse("y x z\n0 0 1\n0 0 2\n0 0 2", Fields, new List<string>());

            var preview = new CoordinateImportPreviewViewModel(result);
            // Only the third point is excluded, so a point with a different height counts as
            // distinct.
            Assert.Equal(1, preview.RecordsExcludedFromImportCount);
            Assert.True(preview.ImportPoints[2].HasDuplicity);
        }

        [Fact]
        public void TextWithoutXAndYColumnsGivesAnEmptyResult()
        {
            var errors = new List<string>();
            // With no x or y column, the header gives one error and no data line is counted, even
            // though the row holds three numbers.
            var result = PointParser.Parse("a b z\n1 2 3", Fields, errors);

            Assert.Single(errors);
            Assert.Equal(0, result.TotalRecords);
            Assert.Empty(result.Points);
        }
    }
}
