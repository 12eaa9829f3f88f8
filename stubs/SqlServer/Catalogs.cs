// Stand-in for SQL Server: the catalogs, one SQLite database each in the data folder, the
// statements handed to SQLite with the few changes that the back end's SQL needs, and the two
// procedures that the back end calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>A statement's or procedure's failure, sent back as an ERROR token.</summary>
    public class SqlError : Exception
    {
        public int Number { get; private set; }

        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }
    }

    public class ResultSet
    {
        public List<string> Columns = new List<string>();
        public List<string[]> Rows = new List<string[]>();
    }

    public class Catalogs
    {
        private readonly string folder;
        private readonly string schema;
        private readonly object gate = new object();

        public Catalogs(string folder)
        {
            this.folder = folder;
            schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql"));
            Directory.CreateDirectory(folder);
            if (!Exists("master"))
                Create("master");
        }

        public bool Exists(string catalog)
        {
            return File.Exists(FileOf(catalog));
        }

        private string FileOf(string catalog)
        {
            return Path.Combine(folder, catalog.ToLowerInvariant() + ".db");
        }

        private void Create(string catalog)
        {
            using (SqliteConnection db = Open(catalog))
            using (SqliteCommand cmd = new SqliteCommand(schema, db))
                cmd.ExecuteNonQuery();
        }

        private SqliteConnection Open(string catalog)
        {
            SqliteConnection db = new SqliteConnection("Data Source=" + FileOf(catalog) + ";Version=3");
            db.Open();
            return db;
        }

        /// <summary>
        /// Runs a batch in the catalog; its result sets go into results.
        /// </summary>
        /// <returns>the rows that it changed, or -1 where it changed none</returns>
        public int Execute(string catalog, string sql, IDictionary<string, object> parameters, List<ResultSet> results)
        {
            // Statements from every connection run one at a time under this lock, unlike SQL
            // Server, which runs sessions concurrently.
            lock (gate)
            {
                Match create = Regex.Match(sql, @"^\s*CREATE\s+DATABASE\s+\[?(\w+)\]?\s*;?\s*$", RegexOptions.IgnoreCase);
                if (create.Success)
                {
                    if (Exists(create.Groups[1].Value))
                        throw new SqlError(1801, "Database '" + create.Groups[1].Value + "' already exists. Choose a different database name.");
                    Create(create.Groups[1].Value);
                    // Any database name that SQLite accepts as a file name is created at once,
                    // with none of SQL Server's file or size options.
                    return -1;
                }
                try
                {
                    using (SqliteConnection db = Open(catalog))
                    using (SqliteCommand cmd = Command(db, Translate(sql), parameters))
                    {
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount == 0)
                                    continue;
                                ResultSet set = new ResultSet();
                                for (int i = 0; i < reader.FieldCount; i++)
                                    set.Columns.Add(reader.GetName(i));
                                while (reader.Read())
                                {
                                    string[] row = new string[reader.FieldCount];
                                    for (int i = 0; i < row.Length; i++)
                                        row[i] = reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
                                    set.Rows.Add(row);
                                }
                                results.Add(set);
                            } while (reader.NextResult());
                            return reader.RecordsAffected;
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    // Every SQLite error comes back as number 50000, where SQL Server reports a
                    // specific number, such as 208 for an object that does not exist.
                    throw new SqlError(50000, ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs a procedure; arguments and outputs are keyed by parameter name without '@'.
        /// </summary>
        /// <returns>the procedure's return status</returns>
        public int ExecuteProcedure(string catalog, string name, IDictionary<string, object> args, IDictionary<string, object> outputs)
        {
            lock (gate)
            {
                using (SqliteConnection db = Open(catalog))
                {
                    // Only these two procedure names are known, and they run C# code and fixed SQL
                    // here instead of procedure bodies stored in the catalog as in SQL Server.
                    switch (name.ToLowerInvariant())
                    {
                        case "p_hh_createvipcard":
                            return CreateVipCard(db, args, outputs);
                        case "xw_sendmsg":
                            Command(db, "INSERT INTO Xw_Msg (SendID, ReciveID, MSG, MSGAddtion, MSGType) VALUES (@SendID, @ReciveID, @MSG, @MSGAddtion, @MSGType)", args).ExecuteNonQuery();
                            return 0;
                        default:
                            throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
                    }
                }
            }
        }

        /// <summary>
        /// 微信开卡：-99 where a card already holds the openid, -2 where no card type is bound to
        /// the WeChat card, else a new card with its id and number in the outputs, 0.
        /// </summary>
        private static int CreateVipCard(SqliteConnection db, IDictionary<string, object> args, IDictionary<string, object> outputs)
        {
            if (Convert.ToInt64(Command(db, "SELECT COUNT(*) FROM VIPCards WHERE wxopenid = @OpenID", args).ExecuteScalar()) > 0)
                return -99;
            object cardType = Command(db, "SELECT CardTypeID FROM WxPublicCardBind WHERE CardID = @wxCardID", args).ExecuteScalar();
            if (cardType == null)
                return -2;
            long cardId = Convert.ToInt64(Command(db, "SELECT IFNULL(MAX(CardID), 0) + 1 FROM VIPCards", null).ExecuteScalar());
            Dictionary<string, object> values = new Dictionary<string, object>(args, StringComparer.OrdinalIgnoreCase);
            values["NewCardID"] = cardId;
            values["NewCardNo"] = "WX" + cardId.ToString("D8");
            values["CardTypeID"] = cardType;
            Command(db, "INSERT INTO VIPCards (CardID, CardNo, HolderName, HolderTel, HandOutDate, ValidDate, CardTypeID, wxopenid, wxcardid, CardState) " +
                "VALUES (@NewCardID, @NewCardNo, @Name, @Mobile, @HandOutDate, @ValidDate, @CardTypeID, @OpenID, @wxCardID, 0)", values).ExecuteNonQuery();
            outputs["VipCardid"] = cardId.ToString();
            outputs["CardNo"] = values["NewCardNo"];
            return 0;
        }

        private static SqliteCommand Command(SqliteConnection db, string sql, IDictionary<string, object> parameters)
        {
            SqliteCommand cmd = new SqliteCommand(sql, db);
            if (parameters != null)
                foreach (KeyValuePair<string, object> p in parameters)
                    cmd.Parameters.Add(new SqliteParameter("@" + p.Key, p.Value ?? DBNull.Value));
            return cmd;
        }

        /// <summary>
        /// SQL Server's forms that SQLite lacks: the dbo. prefix dropped, ISNULL as IFNULL, and a
        /// select-list "alias = expression" as "expression AS alias". String literals stay as
        /// they are.
        /// </summary>
        public static string Translate(string sql)
        {
            List<string> literals = new List<string>();
            string code = Regex.Replace(sql, @"'(?:[^']|'')*'", m => { literals.Add(m.Value); return "\u0001" + (literals.Count - 1) + "\u0001"; });
            code = Regex.Replace(code, @"\bdbo\.", "", RegexOptions.IgnoreCase);
            code = Regex.Replace(code, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
            MatchCollection selects = Regex.Matches(code, @"\bselect\b", RegexOptions.IgnoreCase);
            for (int s = selects.Count - 1; s >= 0; s--)
                code = AliasAssignments(code, selects[s].Index + selects[s].Length);
            return Regex.Replace(code, "\u0001(\\d+)\u0001", m => literals[int.Parse(m.Groups[1].Value)]);
        }

        /// <summary>
        /// Rewrites the items of the select list that starts at start, up to its FROM.
        /// </summary>
        private static string AliasAssignments(string sql, int start)
        {
            List<int> bounds = new List<int> { start };
            int depth = 0, i = start;
            for (; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '(')
                    depth++;
                else if (c == ')' && depth-- == 0)
                    break;
                else if (depth == 0 && c == ',')
                    bounds.Add(i + 1);
                else if (depth == 0 && Regex.IsMatch(sql.Substring(i, Math.Min(5, sql.Length - i)), @"^from\b", RegexOptions.IgnoreCase) && !char.IsLetterOrDigit(sql[i - 1]) && sql[i - 1] != '_')
                    break;
            }
            bounds.Add(i + 1);
            StringBuilder result = new StringBuilder(sql.Substring(0, start));
            for (int b = 0; b + 1 < bounds.Count; b++)
            {
                string item = sql.Substring(bounds[b], bounds[b + 1] - 1 - bounds[b]);
                result.Append(Regex.Replace(item, @"^(\s*(?:DISTINCT\s+)?)(\w+)\s*=(?![=<>])([\s\S]*?)(\s*)$", "$1$3 AS $2$4", RegexOptions.IgnoreCase));
                result.Append(b + 2 < bounds.Count ? "," : "");
            }
            return result.Append(sql.Substring(i)).ToString();
        }
    }
}
