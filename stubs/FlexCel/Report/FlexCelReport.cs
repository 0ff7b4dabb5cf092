// Stand-in for FlexCel.Report.FlexCelReport: fills a template's <#...> tags from values, SQL data sets and user functions.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace FlexCel.Report
{
    /// <summary>
    /// Templates: a sheet named "&lt;#Config&gt;" lists data sets as a name cell followed by a
    /// "connection.SELECT ..." cell; a name "__Table__" over whole rows repeats those rows once per
    /// record; tags are &lt;#Value&gt;, &lt;#Table.Field&gt; and &lt;#Function(arg;arg)&gt;. A tag that gives
    /// image bytes puts the picture over its cell.
    /// </summary>
    public class FlexCelReport : IDisposable
    {
        private static readonly Regex SourceRegex = new Regex(@"^\s*(\w+)\.(.+)$", RegexOptions.Singleline);
        private static readonly Regex BandRegex = new Regex(@"^(?:'?(.+?)'?!)?\$?[A-Z]*\$?(\d+):\$?[A-Z]*\$?(\d+)$", RegexOptions.IgnoreCase);
        private readonly bool _allowOverwritingFiles;
        private readonly Dictionary<string, (IDbDataAdapter Adapter, CultureInfo Locale)> _connections = new Dictionary<string, (IDbDataAdapter, CultureInfo)>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, IDbDataParameter> _sqlParameters = new Dictionary<string, IDbDataParameter>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, TFlexCelUserFunction> _functions = new Dictionary<string, TFlexCelUserFunction>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, DataTable> _tables = new Dictionary<string, DataTable>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, DataRow> _currentRows = new Dictionary<string, DataRow>(StringComparer.OrdinalIgnoreCase);

        public FlexCelReport(bool allowOverwritingFiles)
        {
            _allowOverwritingFiles = allowOverwritingFiles;
        }

        /// <summary>
        /// This is stored but never read: each SQL text from the config sheet goes to the adapter
        /// unchecked, whereas FlexCel validates template SQL unless this property is set.
        /// </summary>
        public bool DisableSQLValidation { get; set; }

        public void AddConnection(string name, IDbDataAdapter adapter, CultureInfo locale)
        {
            _connections[name] = (adapter, locale);
        }

        public void AddSqlParameter(string name, IDbDataParameter parameter)
        {
            _sqlParameters[name] = parameter;
        }

        public void SetValue(string name, object value)
        {
            _values[name] = value;
        }

        public void SetUserFunction(string name, TFlexCelUserFunction function)
        {
            _functions[name] = function;
        }

        public void Run(string templateFile, string outFile)
        {
            if (File.Exists(outFile) && !_allowOverwritingFiles)
            {
                throw new FlexCelException("File " + outFile + " already exists.");
            }
            var xls = new XlsFile(true);
            xls.Open(templateFile);
            Fill(xls);
            xls.Save(outFile);
        }

        public void Run(Stream templateStream, Stream outStream)
        {
            var xls = new XlsFile(true);
            xls.Open(templateStream);
            Fill(xls);
            xls.Save(outStream, xls.Workbook is NPOI.HSSF.UserModel.HSSFWorkbook ? TFileFormats.Xls : TFileFormats.Xlsx);
        }

        public void Dispose()
        {
        }

        private void Fill(XlsFile xls)
        {
            var workbook = xls.Workbook;
            int configIndex = -1;
            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                if (string.Equals(workbook.GetSheetName(i), "<#Config>", StringComparison.OrdinalIgnoreCase))
                {
                    configIndex = i;
                    LoadTables(workbook.GetSheetAt(i));
                }
            }
            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                if (i == configIndex)
                {
                    continue;
                }
                xls.ActiveSheet = i + 1;
                var sheet = workbook.GetSheetAt(i);
                var bands = new List<(int First, int Last, DataTable Table)>();
                foreach (var name in workbook.GetAllNames())
                {
                    var match = BandRegex.Match(name.RefersToFormula ?? string.Empty);
                    var tableName = name.NameName.Trim('_');
                    if (name.NameName.StartsWith("__") && match.Success && _tables.TryGetValue(tableName, out var table)
                        && (!match.Groups[1].Success || match.Groups[1].Value == sheet.SheetName))
                    {
                        bands.Add((int.Parse(match.Groups[2].Value) - 1, int.Parse(match.Groups[3].Value) - 1, table));
                    }
                }
                // Only names starting with "__" whose reference spans whole rows, matches a loaded
                // table and lies on this sheet become bands here. They are filled one by one from
                // the lowest band up, with no master-detail link between tables. FlexCel also
                // supports column ranges and nested related bands.
                bands.Sort((a, b) => b.First.CompareTo(a.First));
                foreach (var band in bands)
                {
                    FillBand(xls, sheet, band.First, band.Last, band.Table);
                }
                FillRows(xls, sheet, 0, sheet.LastRowNum);
            }
            if (configIndex >= 0)
            {
                workbook.RemoveSheetAt(configIndex);
                workbook.SetActiveSheet(0);
                xls.ActiveSheet = 1;
            }
        }

        private void LoadTables(ISheet config)
        {
            for (int r = 0; r <= config.LastRowNum; r++)
            {
                var row = config.GetRow(r);
                if (row == null)
                {
                    continue;
                }
                // Here any two string cells side by side on the config sheet make a name and
                // source pair. FlexCel's config sheet instead lists data sets in fixed columns for
                // name, source, filter and sort.
                for (int c = row.FirstCellNum; c >= 0 && c < row.LastCellNum - 1; c++)
                {
                    var nameCell = row.GetCell(c);
                    var sourceCell = row.GetCell(c + 1);
                    if (nameCell?.CellType != CellType.String || sourceCell?.CellType != CellType.String)
                    {
                        continue;
                    }
                    var match = SourceRegex.Match(sourceCell.StringCellValue);
                    if (match.Success && _connections.TryGetValue(match.Groups[1].Value, out var connection))
                    {
                        _tables[nameCell.StringCellValue.Trim()] = Query(connection.Adapter, connection.Locale, match.Groups[2].Value);
                    }
                }
            }
        }

        private DataTable Query(IDbDataAdapter adapter, CultureInfo locale, string sql)
        {
            var command = adapter.SelectCommand;
            command.CommandText = sql;
            command.Parameters.Clear();
            foreach (var parameter in _sqlParameters)
            {
                if (Regex.IsMatch(sql, "[@:$]" + Regex.Escape(parameter.Key) + @"\b", RegexOptions.IgnoreCase))
                {
                    command.Parameters.Add(parameter.Value);
                }
            }
            var dataSet = new DataSet { Locale = locale ?? CultureInfo.InvariantCulture };
            adapter.Fill(dataSet);
            command.Parameters.Clear();
            return dataSet.Tables.Count > 0 ? dataSet.Tables[0] : new DataTable();
        }

        private void FillBand(XlsFile xls, ISheet sheet, int first, int last, DataTable table)
        {
            int height = last - first + 1;
            int count = table.Rows.Count;
            if (count == 0)
            {
                for (int r = first; r <= last; r++)
                {
                    var row = sheet.GetRow(r);
                    if (row != null)
                    {
                        sheet.RemoveRow(row);
                    }
                }
                for (int m = sheet.NumMergedRegions - 1; m >= 0; m--)
                {
                    if (sheet.GetMergedRegion(m).FirstRow >= first && sheet.GetMergedRegion(m).LastRow <= last)
                    {
                        sheet.RemoveMergedRegion(m);
                    }
                }
                if (last < sheet.LastRowNum)
                {
                    sheet.ShiftRows(last + 1, sheet.LastRowNum, -height);
                }
                return;
            }
            for (int k = 1; k < count; k++)
            {
                for (int j = 0; j < height; j++)
                {
                    sheet.CopyRow(first + j, first + k * height + j);
                }
            }
            for (int k = 0; k < count; k++)
            {
                _currentRows[TableName(table)] = table.Rows[k];
                FillRows(xls, sheet, first + k * height, first + k * height + height - 1);
            }
            _currentRows.Remove(TableName(table));
        }

        private string TableName(DataTable table)
        {
            foreach (var pair in _tables)
            {
                if (pair.Value == table)
                {
                    return pair.Key;
                }
            }
            return string.Empty;
        }

        private void FillRows(XlsFile xls, ISheet sheet, int first, int last)
        {
            for (int r = first; r <= last; r++)
            {
                var row = sheet.GetRow(r);
                if (row == null)
                {
                    continue;
                }
                foreach (var cell in new List<ICell>(row.Cells))
                {
                    if (cell.CellType != CellType.String || !cell.StringCellValue.Contains("<#"))
                    {
                        continue;
                    }
                    var value = EvaluateText(cell.StringCellValue);
                    if (value is byte[] image)
                    {
                        cell.SetBlank();
                        var bounds = xls.CellMergedBounds(r + 1, cell.ColumnIndex + 1);
                        if (image.Length > 0)
                        {
                            xls.AddImage(image, bounds.Top, bounds.Left, bounds.Bottom, bounds.Right);
                        }
                    }
                    else
                    {
                        XlsFile.WriteValue(cell, value is DBNull ? null : value);
                    }
                }
            }
        }

        #region Tags

        /// <summary>
        /// Text made of one tag only keeps the tag's value and type; mixed text is joined as a string.
        /// </summary>
        private object EvaluateText(string text)
        {
            var parts = new List<object>();
            var literal = new StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                if (string.CompareOrdinal(text, i, "<#", 0, 2) == 0)
                {
                    int end = FindTagEnd(text, i);
                    if (literal.Length > 0)
                    {
                        parts.Add(literal.ToString());
                        literal.Clear();
                    }
                    parts.Add(EvaluateExpression(text.Substring(i + 2, end - i - 2)));
                    i = end + 1;
                }
                else
                {
                    literal.Append(text[i++]);
                }
            }
            if (literal.Length > 0)
            {
                parts.Add(literal.ToString());
            }
            if (parts.Count == 1)
            {
                return parts[0];
            }
            var result = new StringBuilder();
            foreach (var part in parts)
            {
                result.Append(Convert.ToString(part is DBNull ? null : part, CultureInfo.CurrentCulture));
            }
            return result.ToString();
        }

        private static int FindTagEnd(string text, int start)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = start; i < text.Length; i++)
            {
                if (text[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && string.CompareOrdinal(text, i, "<#", 0, 2) == 0)
                {
                    depth++;
                    i++;
                }
                else if (!quoted && text[i] == '>' && --depth == 0)
                {
                    return i;
                }
            }
            throw new FlexCelException("Unclosed tag in \"" + text + "\".");
        }

        private object EvaluateExpression(string expression)
        {
            expression = expression.Trim();
            int open = expression.IndexOf('(');
            if (open > 0 && expression.EndsWith(")"))
            {
                var name = expression.Substring(0, open).Trim();
                if (!_functions.TryGetValue(name, out var function))
                {
                    throw new FlexCelException("Unknown function \"" + name + "\".");
                }
                var arguments = new List<object>();
                foreach (var argument in SplitArguments(expression.Substring(open + 1, expression.Length - open - 2)))
                {
                    arguments.Add(EvaluateArgument(argument));
                }
                return function.Evaluate(arguments.ToArray());
            }
            if (_values.TryGetValue(expression, out var value))
            {
                return value;
            }
            int dot = expression.IndexOf('.');
            if (dot > 0)
            {
                var tableName = expression.Substring(0, dot);
                var field = expression.Substring(dot + 1);
                if (_tables.TryGetValue(tableName, out var table) && table.Columns.Contains(field))
                {
                    if (!_currentRows.TryGetValue(tableName, out var row))
                    {
                        row = table.Rows.Count > 0 ? table.Rows[0] : null;
                    }
                    return row == null || row[field] is DBNull ? null : row[field];
                }
            }
            // Built-in FlexCel tags are not known here. Tags with parentheses, such as <#if(...)>
            // or <#evaluate(...)>, fail as unknown functions unless set with SetUserFunction.
            // Others, such as <#delete row>, end at this exception.
            throw new FlexCelException("Tag \"<#" + expression + ">\" is not defined.");
        }

        private object EvaluateArgument(string argument)
        {
            var trimmed = argument.Trim();
            if (trimmed.Length >= 2 && trimmed.StartsWith("\"") && trimmed.EndsWith("\""))
            {
                return trimmed.Substring(1, trimmed.Length - 2).Replace("\"\"", "\"");
            }
            return trimmed.Contains("<#") ? EvaluateText(trimmed) : trimmed;
        }

        private static List<string> SplitArguments(string text)
        {
            var result = new List<string>();
            int depth = 0;
            bool quoted = false;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && (c == '(' || string.CompareOrdinal(text, i, "<#", 0, 2) == 0))
                {
                    depth++;
                }
                else if (!quoted && (c == ')' || c == '>') && depth > 0)
                {
                    depth--;
                }
                else if (!quoted && depth == 0 && c == ';')
                {
                    result.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            if (text.Trim().Length > 0)
            {
                result.Add(text.Substring(start));
            }
            return result;
        }

        #endregion
    }
}
