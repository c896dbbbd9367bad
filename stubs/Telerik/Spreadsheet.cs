// Stand-in for Telerik Document Processing's spreadsheet model and CSV format provider: Import reads CSV text
// (RFC 4180: commas, quoted fields, doubled quotes; unquoted cells trimmed) into a workbook of rows of cells,
// Export writes a workbook as CSV, quoting the cells that need it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    public class Workbook
    {
        /// <summary>
        /// The real Workbook holds worksheets of typed cells with formats and formulas; this stub
        /// keeps only the text of each cell, row by row.
        /// </summary>
        internal List<List<string>> Rows { get; } = new List<List<string>>();
    }
}

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders.TextBased.Csv
{
    public class CsvFormatProvider
    {
        public IEnumerable<string> SupportedExtensions => new[] {".csv"};

        public Workbook Import(string input)
        {
            var book = new Workbook();
            var row = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false, wasQuoted = false;

            void EndCell()
            {
                row.Add(wasQuoted ? cell.ToString() : cell.ToString().Trim());
                cell.Clear();
                wasQuoted = false;
            }

            for (var i = 0; i < input.Length; i++)
            {
                var c = input[i];
                if (quoted)
                {
                    if (c != '"') cell.Append(c);
                    else if (i + 1 < input.Length && input[i + 1] == '"') cell.Append(input[++i]);
                    else quoted = false;
                }
                else if (c == '"' && cell.ToString().Trim().Length == 0)
                {
                    cell.Clear();
                    quoted = wasQuoted = true;
                }
                else if (c == ',') EndCell();
                else if (c == '\n')
                {
                    EndCell();
                    book.Rows.Add(row);
                    row = new List<string>();
                }
                else if (c != '\r') cell.Append(c);
            }

            if (cell.Length > 0 || row.Count > 0)
            {
                EndCell();
                book.Rows.Add(row);
            }

            return book;
        }

        public void Export(Workbook workbook, Stream output)
        {
            var writer = new StreamWriter(output, new UTF8Encoding(false));
            foreach (var row in workbook.Rows)
                writer.Write(string.Join(",", row.Select(Quote)) + "\r\n");
            writer.Flush();
        }

        private static string Quote(string cell) =>
            cell.IndexOfAny(new[] {',', '"', '\r', '\n'}) < 0 && cell.Trim() == cell ? cell : "\"" + cell.Replace("\"", "\"\"") + "\"";
    }
}
