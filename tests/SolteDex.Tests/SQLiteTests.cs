using System.Data.SQLite;
using Xunit;

namespace SolteDex.Tests
{
    public class SQLiteTests
    {
        /// <summary>
        /// System.Data.SQLite loads the native e_sqlite3, mapped under Mono to Debian's libsqlite3.so.0
        /// (System.Data.SQLite.dll.config); the GC import needs window functions (SQLite 3.25 or later).
        /// </summary>
        [Fact]
        public void SQLite_CaricaLaLibreriaNativaConFunzioniFinestra()
        {
            using (var conn = new SQLiteConnection("Data Source=:memory:"))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand("SELECT ROW_NUMBER() OVER (ORDER BY x DESC) FROM (SELECT 1 AS x UNION SELECT 2) ORDER BY x", conn))
                {
                    Assert.Equal(2L, cmd.ExecuteScalar());
                }
            }
        }
    }
}
