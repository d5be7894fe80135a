using System.Data.Common;
using System.Globalization;
using System.Text;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Writes SQL text line by line, indenting each new line by the current level.
    /// </summary>
    public sealed class SqlCommandBuilder
    {
        private const string IndentText = "    ";
        private readonly StringBuilder text = new StringBuilder();
        private int indentation;
        private bool atLineStart = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlCommandBuilder"/> class.
        /// </summary>
        /// <param name="provider">The database provider factory the text is written for.</param>
        public SqlCommandBuilder(DbProviderFactory provider)
        {
            ValidationHelper.IsNotNull(provider, nameof(provider));
        }

        /// <summary>
        /// Appends literal text.
        /// </summary>
        /// <param name="text">The text.</param>
        public void Write(string text)
        {
            if (this.atLineStart)
            {
                for (var level = 0; level < this.indentation; level++)
                {
                    this.text.Append(IndentText);
                }

                this.atLineStart = false;
            }

            this.text.Append(text);
        }

        /// <summary>
        /// Appends text formatted with the invariant culture; with no arguments the format is literal text.
        /// </summary>
        /// <param name="format">The composite format.</param>
        /// <param name="args">The arguments.</param>
        public void Write(string format, params object[] args)
        {
            this.Write(args is null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args));
        }

        /// <summary>
        /// Ends the line; the next text starts at the current indentation.
        /// </summary>
        public void WriteLine()
        {
            this.text.AppendLine();
            this.atLineStart = true;
        }

        /// <summary>
        /// Appends literal text, then ends the line.
        /// </summary>
        /// <param name="text">The text.</param>
        public void WriteLine(string text)
        {
            this.Write(text);
            this.WriteLine();
        }

        /// <summary>
        /// Increases the indentation of the next lines.
        /// </summary>
        public void Indent()
        {
            this.indentation++;
        }

        /// <summary>
        /// Decreases the indentation of the next lines.
        /// </summary>
        public void Unindent()
        {
            if (this.indentation > 0)
            {
                this.indentation--;
            }
        }

        /// <summary>
        /// Returns the SQL text written so far.
        /// </summary>
        /// <returns>The SQL text.</returns>
        public override string ToString()
        {
            return this.text.ToString();
        }
    }
}
