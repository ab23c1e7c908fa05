/*
 * Turns pasted text into points with attribute dictionaries: Parse takes the header row, then
 * checks each later row cell by cell against the layer's fields, adding one message per rejected
 * row to the caller's errors. Accepted rows become point–attribute pairs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Assets;

namespace Welnevel.Ted.Editor.Services
{
    /// <summary>
    /// Reads points from text: the first line names the columns ('x', 'y', optional 'z', the rest are
    /// attributes), every other line is one point. Columns are separated by spaces, tabs or ';', numbers
    /// use '.'. x and y are S-JTSK (shown as X: -Y, Y: -X on the map), so the map point is (-y, -x).
    /// Rejected lines are counted as invalid and described in errors.
    /// </summary>
    public static class PointParser
    {
        public static PointParsingResult Parse(string text, IList<Field> fields, ICollection<string> errors)
        {
            // Numbers are taken before blank lines are dropped, so messages cite lines as they
            // stand in the text; Trim also strips a trailing '\r'.
            var rows = (text ?? string.Empty).Split('\n')
                .Select((line, index) => new { Line = line.Trim(), Number = index + 1, Cells = Regex.Split(line.Trim(), @"[\s;]+") })
                .Where(row => row.Line.Length > 0).ToList();
            // With no non-blank line the header is empty and the x/y check below fails.
            var header = rows.Select(row => row.Cells).FirstOrDefault() ?? new string[0];
            // Names match ignoring case; only the first column of each name counts.
            int x = Array.FindIndex(header, name => name.Equals("x", StringComparison.OrdinalIgnoreCase));
            int y = Array.FindIndex(header, name => name.Equals("y", StringComparison.OrdinalIgnoreCase));
            int z = Array.FindIndex(header, name => name.Equals("z", StringComparison.OrdinalIgnoreCase));
            if (x < 0 || y < 0)
            {
                errors.Add(ImportTexts.NeedsXAndY);
                return new PointParsingResult();
            }

            var points = new List<KeyValuePair<MapPoint, IDictionary<string, object>>>();
            foreach (var row in rows.Skip(1))
            {
                // A row whose cell count differs from the header's is rejected whole.
                if (row.Cells.Length != header.Length)
                {
                    errors.Add(string.Format(Messages.M006, row.Line));
                    continue;
                }
                // Slot order follows the axis index below (0 x, 1 y, 2 z); z stays NaN without a z
                // column.
                var coordinates = new[] { 0, 0, double.NaN };
                var attributes = new Dictionary<string, object>();
                bool valid = true;
                // The loop stops at the first bad cell, so each rejected row adds one error.
                for (int column = 0; column < header.Length && valid; column++)
                {
                    string cell = row.Cells[column];
                    int axis = Array.IndexOf(new[] { x, y, z }, column);
                    // Other columns match a layer field by exact name; unmatched ones are kept as
                    // text.
                    Field field = axis < 0 ? fields.FirstOrDefault(f => f.FieldName == header[column]) : null;
                    bool integer = field?.Type == Field.FieldType.Integer || field?.Type == Field.FieldType.SmallInteger;
                    bool numeric = axis >= 0 || integer || field?.Type == Field.FieldType.Double || field?.Type == Field.FieldType.Single;
                    double number = 0;
                    // Integer fields reject '1.5', which axes and Double/Single fields accept; a
                    // cell with a comma gets its own message.
                    if (numeric && !double.TryParse(cell, integer ? NumberStyles.Integer : NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    {
                        errors.Add(cell.Contains(",") ? string.Format(Messages.M009, cell, row.Number, column + 1)
                            : string.Format(ImportTexts.InvalidValue, cell, row.Number, column + 1, integer ? "0" : "0.00"));
                        valid = false;
                    }
                    else if (field?.Type == Field.FieldType.String && cell.Length > field.Length)
                    {
                        errors.Add(string.Format(Messages.M008, cell, field.FieldName));
                        valid = false;
                    }
                    else if (axis >= 0) coordinates[axis] = number;
                    else attributes[header[column]] = numeric ? (object) number : cell;
                }
                if (valid)
                {
                    // Example: header 'x y z' and row '1000 700 5' give the map point (-700,
                    // -1000) with Z 5.
                    points.Add(new KeyValuePair<MapPoint, IDictionary<string, object>>(new MapPoint(-coordinates[1], -coordinates[0]) { Z = coordinates[2] }, attributes));
                }
            }

            // The count covers every non-blank line after the header, rejected rows included.
            return new PointParsingResult(rows.Count - 1, points);
        }
    }
}
