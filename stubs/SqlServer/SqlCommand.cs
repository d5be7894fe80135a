// Stands in for SQL Server's Microsoft.Data.SqlClient.SqlCommand: hands on to SQLite (Microsoft.Data.Sqlite).
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient
{
    /// <summary>
    /// A SQLite command that rewrites the T-SQL constructs the events module writes into SQLite, and binds values
    /// so that they compare as in SQL Server.
    /// </summary>
    public class SqlCommand : SqliteCommand
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        private static readonly Regex Top = new Regex(@"\bSELECT\s+TOP\s+(\d+)\s+", Options);
        private static readonly Regex OffsetFetch = new Regex(@"\bOFFSET\s+(@\w+)\s+ROWS\s+FETCH\s+NEXT\s+(@\w+)\s+ROWS\s+ONLY\b", Options);
        private static readonly Regex Offset = new Regex(@"\bOFFSET\s+(@\w+)\s+ROWS\b", Options);
        private static readonly Regex DatePart = new Regex(@"\b(DATEDIFF|DATEADD)\s*\(\s*(\w+)\s*,", Options);
        private static readonly Regex ScopeIdentity = new Regex(@"\bSCOPE_IDENTITY\s*\(\s*\)", Options);
        private static readonly Regex CreateTable = new Regex(@"^\s*CREATE\s+TABLE\b", Options | RegexOptions.Multiline);
        private static readonly Regex Identity = new Regex(@"\bint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+(NOT\s+NULL\s+)?PRIMARY\s+KEY\b", Options);
        private static readonly Regex GuidType = new Regex(@"(?<=\]\s+)uniqueidentifier\b", Options);
        private static readonly Regex DateTimeType = new Regex(@"(?<=\]\s+)datetime2?\b", Options);
        private static readonly Regex Max = new Regex(@"(?<=\]\s+n?varchar)\(\s*max\s*\)", Options);
        private static readonly Regex Length = new Regex(@"\[(\w+)\]\s+n?varchar\s*\(\s*(\d+)\s*\)", Options);

        /// <summary>
        /// Gets or sets the command text; T-SQL set here is kept translated into SQLite.
        /// </summary>
        public override string CommandText
        {
            get => base.CommandText;
            set => base.CommandText = Translate(value);
        }

        /// <inheritdoc />
        public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
        {
            BindAsSqlServer();
            return base.ExecuteReader(behavior);
        }

        /// <inheritdoc />
        public override int ExecuteNonQuery()
        {
            BindAsSqlServer();
            return base.ExecuteNonQuery();
        }

        /// <inheritdoc />
        public override object ExecuteScalar()
        {
            BindAsSqlServer();
            return base.ExecuteScalar();
        }

        /// <summary>
        /// Translates the T-SQL constructs that the events module writes; any other text is left as it is.
        /// </summary>
        /// <param name="sql">The T-SQL text.</param>
        /// <returns>The SQLite text.</returns>
        internal static string Translate(string sql)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return sql;
            }

            sql = TranslateTop(sql);
            sql = OffsetFetch.Replace(sql, "LIMIT $2 OFFSET $1");
            sql = Offset.Replace(sql, "LIMIT -1 OFFSET $1");
            // The date part is a keyword in T-SQL; the SQLite functions (see SqlConnection) take it as text.
            sql = DatePart.Replace(sql, "$1('$2',");
            sql = ScopeIdentity.Replace(sql, "last_insert_rowid()");

            if (CreateTable.IsMatch(sql))
            {
                sql = Identity.Replace(sql, "INTEGER $1PRIMARY KEY AUTOINCREMENT");
                // Guids are text (EF Core writes them upper-case, the module's literals are lower-case).
                sql = GuidType.Replace(sql, "TEXT COLLATE NOCASE");
                sql = DateTimeType.Replace(sql, "TEXT");
                sql = Max.Replace(sql, string.Empty);
                // SQL Server refuses a string longer than its column.
                sql = Length.Replace(sql, "[$1] TEXT CHECK (length([$1]) <= $2)");
            }

            return sql;
        }

        /// <summary>
        /// SELECT TOP n ... becomes SELECT ... LIMIT n, the LIMIT closing the SELECT (at its derived table's closing
        /// parenthesis, a semicolon or the end).
        /// </summary>
        private static string TranslateTop(string sql)
        {
            for (var match = Top.Match(sql); match.Success; match = Top.Match(sql))
            {
                var end = match.Index + match.Length;
                for (var depth = 0; end < sql.Length; end++)
                {
                    var c = sql[end];
                    if (c == '\'')
                    {
                        end = sql.IndexOf('\'', end + 1);
                        if (end < 0)
                        {
                            end = sql.Length;
                            break;
                        }
                    }
                    else if (c == '(')
                    {
                        depth++;
                    }
                    else if ((c == ')' && depth-- == 0) || (c == ';' && depth == 0))
                    {
                        break;
                    }
                }

                sql = sql.Substring(0, match.Index) + "SELECT " + sql.Substring(match.Index + match.Length, end - match.Index - match.Length).TrimEnd()
                    + " LIMIT " + match.Groups[1].Value + " " + sql.Substring(end);
            }

            return sql;
        }

        /// <summary>
        /// Guids bind as text, so that they match the module's '{guid}' literals and EF Core's text; decimals bind as
        /// doubles, so that they compare as numbers.
        /// </summary>
        private void BindAsSqlServer()
        {
            foreach (SqliteParameter parameter in Parameters)
            {
                if (parameter.Value is Guid)
                {
                    parameter.SqliteType = SqliteType.Text;
                }
                else if (parameter.Value is decimal value)
                {
                    parameter.Value = (double)value;
                    parameter.SqliteType = SqliteType.Real;
                }
            }
        }
    }
}
