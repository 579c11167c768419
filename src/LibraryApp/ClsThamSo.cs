using Npgsql;
using PELBETOR.ClsPostgres;

namespace LibraryApp
{
    public static class ClsThamSo
    {
        /// <summary>A setting from current.thamso; "" when absent.</summary>
        public static string GetThamSo(string key) =>
            CmdPgSQL.GetString("SELECT giatri FROM current.thamso WHERE ma = @ma;", new NpgsqlParameter("ma", key));
    }
}
