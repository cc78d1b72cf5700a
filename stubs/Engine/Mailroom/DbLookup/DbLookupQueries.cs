// Stand-in for the capture engine's database lookups (Galtarix.Mailroom.Common.DbLookup): SQL, fuzzy and associative search on the SQLite table of the project's database entry.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using Galtarix.Cascade.Project;
using Mono.Data.Sqlite;

namespace Galtarix.Mailroom.Common.DbLookup
{
    public delegate void QueryErrorEventHandler(string errorMessage, string caption);

    /// <summary>Reads rows of the database entry's table (file, table and columns from the project).</summary>
    internal static class LookupTable
    {
        /// <summary>Runs SELECT of all columns with an optional WHERE whose values are the given parameters.</summary>
        public static List<string[]> Select(CscDatabase database, DbColumns columns, string where, IDictionary<string, object> parameters, int limit)
        {
            var rows = new List<string[]>();
            using (var connection = new SqliteConnection("Data Source=" + database.FileName + ";Read Only=True"))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT " + string.Join(", ", columns.Name.Select(Quote)) + " FROM " + Quote(database.TableName)
                    + (string.IsNullOrEmpty(where) ? string.Empty : " WHERE " + where) + " LIMIT @limit";
                foreach (var parameter in parameters)
                {
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                }
                command.Parameters.AddWithValue("@limit", limit > 0 ? limit : -1);
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new string[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                        {
                            row[i] = reader.IsDBNull(i) ? string.Empty : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
                        }
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        internal static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }
    }

    public class DbLookupRelational
    {
        public event QueryErrorEventHandler QueryError;

        /// <summary>
        /// Search in all columns: rows with the value anywhere in any column. Search per column: rows whose
        /// columns start with the given values. At most MaxResults rows; matching cells are search hits.
        /// </summary>
        public ResultTable ExecuteSingleQuery(CscDatabase database, SettingsRelational settings)
        {
            var table = ResultTable.ForColumns(settings.DbColumnInfo);
            var parameters = new Dictionary<string, object>();
            var conditions = new List<string>();
            var searched = new Dictionary<int, string>();
            string[] names = settings.DbColumnInfo.Name;
            bool allColumns = settings.SearchMode == CscValidationButtonSearchMode.bsmUseAllColumns;
            if (allColumns && !string.IsNullOrEmpty(settings.ImmediateSearchValueSearchedInAllColumns))
            {
                parameters["@value"] = "%" + settings.ImmediateSearchValueSearchedInAllColumns + "%";
                conditions.Add(string.Join(" OR ", names.Select(n => LookupTable.Quote(n) + " LIKE @value")));
                for (int i = 0; i < names.Length; i++)
                {
                    searched[i] = settings.ImmediateSearchValueSearchedInAllColumns;
                }
            }
            if (!allColumns)
            {
                foreach (var search in settings.ImmediateSearchValues)
                {
                    string name = "@p" + parameters.Count;
                    parameters[name] = search.Value + "%";
                    conditions.Add(LookupTable.Quote(search.Key) + " LIKE " + name);
                    searched[Array.IndexOf(names, search.Key)] = search.Value;
                }
            }
            try
            {
                string where = string.Join(" AND ", conditions.Select(c => "(" + c + ")"));
                foreach (var values in LookupTable.Select(database, settings.DbColumnInfo, where, parameters, settings.MaxResults))
                {
                    var row = new ResultRow { Confidence = 1.0 };
                    for (int i = 0; i < values.Length; i++)
                    {
                        string value;
                        bool hit = searched.TryGetValue(i, out value) && values[i].IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
                        row.Cells.Add(new ResultCell { Text = values[i], SearchHit = hit });
                    }
                    table.AddRow(row);
                }
            }
            catch (DbException ex)
            {
                QueryError?.Invoke(ex.Message, database.Name);
            }
            return table;
        }
    }

    /// <summary>Rows of a similarity search, best first, with their confidence.</summary>
    internal class ScoredRows : IQueryResults
    {
        /// <summary>Rows scoring below this are no match.</summary>
        internal const double MinConfidence = 0.4;

        readonly DbColumns columns;
        readonly List<ResultRow> rows;

        public ScoredRows(DbColumns columns, List<ResultRow> rows)
        {
            this.columns = columns;
            this.rows = rows;
        }

        public ResultTable GetResultTable(SettingsDbLookup settings)
        {
            var table = ResultTable.ForColumns(columns);
            foreach (var row in settings.MaxResults > 0 ? rows.Take(settings.MaxResults) : rows)
            {
                table.AddRow(row);
            }
            return table;
        }

        /// <summary>
        /// Scores every row of the table with the given function (confidence and hit cells), keeps the rows
        /// at or above MinConfidence, best first; null when none is left.
        /// </summary>
        public static ScoredRows Score(CscDatabase database, SettingsDbLookup settings, Func<string[], bool[], double> score)
        {
            var found = new List<ResultRow>();
            foreach (var values in LookupTable.Select(database, settings.DbColumnInfo, null, new Dictionary<string, object>(), 0))
            {
                var hits = new bool[values.Length];
                double confidence = score(values, hits);
                if (confidence >= MinConfidence)
                {
                    var row = new ResultRow { Confidence = confidence };
                    row.Cells.AddRange(values.Select((v, i) => new ResultCell { Text = v, SearchHit = hits[i] }));
                    found.Add(row);
                }
            }
            return found.Count == 0 ? null : new ScoredRows(settings.DbColumnInfo, found.OrderByDescending(r => r.Confidence).ToList());
        }

        /// <summary>
        /// 1 - Levenshtein distance / length of the longer text: 1 for equal texts, 0 with no character in common.
        /// Within b: 1 - distance from a to the closest part of b / length of a, so b holding a as it is gives 1.
        /// </summary>
        public static double Similarity(string a, string b, bool withinB = false)
        {
            if (a.Length == 0 || b.Length == 0)
            {
                return a.Length == b.Length ? 1.0 : 0.0;
            }
            var previous = withinB ? new int[b.Length + 1] : Enumerable.Range(0, b.Length + 1).ToArray();
            var current = new int[b.Length + 1];
            for (int i = 1; i <= a.Length; i++)
            {
                current[0] = i;
                for (int j = 1; j <= b.Length; j++)
                {
                    current[j] = Math.Min(Math.Min(current[j - 1], previous[j]) + 1, previous[j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1));
                }
                var swap = previous;
                previous = current;
                current = swap;
            }
            return withinB ? 1.0 - (double)previous.Min() / a.Length : 1.0 - (double)previous[b.Length] / Math.Max(a.Length, b.Length);
        }
    }

    public class DbLookupFuzzy
    {
        /// <summary>
        /// Looks for the search value within each cell (Similarity within the cell's text); the row's confidence
        /// is its best cell's similarity, and that cell is the search hit.
        /// </summary>
        public IQueryResults ExecuteSingleQuery(CscDatabase database, SettingsFuzzy settings)
        {
            string query = (settings.ImmediateSearchValueSearchedInAllColumns ?? string.Empty).Trim().ToLower(settings.Culture);
            if (query.Length == 0)
            {
                return null;
            }
            return ScoredRows.Score(database, settings, (values, hits) =>
            {
                var scores = values.Select(v => ScoredRows.Similarity(query, v.Trim().ToLower(settings.Culture), true)).ToArray();
                double best = scores.Max();
                for (int i = 0; i < scores.Length; i++)
                {
                    hits[i] = scores[i] == best && best >= ScoredRows.MinConfidence;
                }
                return best;
            });
        }
    }

    public class DbLookupAssociativeSearch
    {
        static readonly char[] Separators = { ' ', '\t', ',', ';', '.', '-', '/' };

        /// <summary>
        /// Word by word, in any order and any column: each search word takes the similarity of the most
        /// similar word in the row; the row's confidence is the mean over the search words. Cells holding
        /// such a best word are search hits.
        /// </summary>
        public IQueryResults ExecuteSingleQuery(CscDatabase database, SettingsAssociativeSearch settings)
        {
            var words = Words(settings.ImmediateSearchValueSearchedInAllColumns ?? string.Empty, settings);
            if (words.Length == 0)
            {
                return null;
            }
            return ScoredRows.Score(database, settings, (values, hits) =>
            {
                var cellWords = values.Select(v => Words(v, settings)).ToArray();
                double total = 0;
                foreach (var word in words)
                {
                    double best = cellWords.SelectMany(c => c).Select(w => ScoredRows.Similarity(word, w)).DefaultIfEmpty(0).Max();
                    total += best;
                    for (int i = 0; i < cellWords.Length; i++)
                    {
                        hits[i] |= best >= ScoredRows.MinConfidence && cellWords[i].Any(w => ScoredRows.Similarity(word, w) == best);
                    }
                }
                return total / words.Length;
            });
        }

        static string[] Words(string text, SettingsDbLookup settings)
        {
            return text.ToLower(settings.Culture).Split(Separators, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
