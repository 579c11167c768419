using Npgsql;

namespace PELBETOR.ClsPostgres
{
    public static class CmdPgSQL
    {
        /// <summary>Set by the calling program at start.</summary>
        public static string ConnectionString { get; set; }

        /// <summary>The first column of the first row as text; "" when there is none.</summary>
        public static string GetString(string sql, params NpgsqlParameter[] parameters)
        {
            using (var conn = new NpgsqlConnection(ConnectionString))
            using (var cmd = new NpgsqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                return cmd.ExecuteScalar()?.ToString() ?? "";
            }
        }
    }
}
