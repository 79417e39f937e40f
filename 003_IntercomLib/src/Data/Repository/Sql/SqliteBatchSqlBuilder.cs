/*
 * Keeps each statement twice: semicolon-terminated for the batch that ToString returns, and as
 * given, one per line, for ToSqlStrings.
 */
using System.Text;

namespace IntercomLib.Data.Repository.Sql
{
    public class SqliteBatchSqlBuilder
    {
        private readonly StringBuilder _sb = new StringBuilder();
        private readonly StringBuilder _sbRaw = new StringBuilder();


        public void AddSqlStatement(string query)
        {
            _sbRaw.AppendLine(query);
            // Only trailing spaces are trimmed before the check. Example: "CREATE TABLE X (a)"
            // becomes "CREATE TABLE X (a);" with no newline.
            if (query.TrimEnd(' ').EndsWith(";"))
                _sb.AppendLine(query);
            else
                _sb.Append(query + ";");
        }

        public override string ToString()
        {
            return _sb.ToString();
        }

        public string ToSqlStrings()
        {
            return _sbRaw.ToString();
        }
    }
}
