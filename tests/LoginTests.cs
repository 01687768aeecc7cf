/*
 * Integration test that runs LoginModule against the USERS table. It inserts a uniquely named
 * user, then logs in through the callback API with right, wrong and empty credentials, and checks
 * which IP address is stored. The IP lookup reads a temporary file, so the test controls its
 * contents and can later remove it.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using LeagueOfSinged.Login;
using Xunit;

namespace LeagueOfSinged
{
    public class LoginTests
    {
        // As MainWindow.CheckLoginCredentials: a match records the IP while the SELECT's reader is open.
        static bool? LogIn(string username, string password)
        {
            // Stays null if Login hasn't called back by the time it returns, so the true/false
            // asserts depend on a synchronous callback.
            bool? result = null;
            LoginModule.Login(username, password, login =>
            {
                if (login)
                {
                    LoginModule.UpdateInfo(username, password);
                }
                result = login;
            });
            return result;
        }

        [Fact]
        public void AddedUserLogsInAndRecordsIP()
        {
            string ipFile = Path.GetTempFileName();
            File.WriteAllText(ipFile, "{\"ip\":\"198.51.100.23\",\"country\":\"Unknown\",\"cc\":\"XX\"}");
            // A file URI makes the IP lookup read the JSON just written instead of a network
            // service.
            LoginModule.ipUrl = new Uri(ipFile).AbsoluteUri;
            // The "N" format gives 32 hex digits without hyphens, so each run inserts a fresh
            // username.
            string username = "user" + Guid.NewGuid().ToString("N");

            using (SqlConnection conn = new SqlConnection(LoginModule.Decrypt(LoginModule.emc, "")))
            {
                conn.Open();
                SqlCommand insert = new SqlCommand("INSERT INTO USERS (Username, Password) VALUES (@username, @password)", conn);
                insert.Parameters.AddWithValue("@username", username);
                insert.Parameters.AddWithValue("@password", "secret");
                insert.ExecuteNonQuery();

                Assert.Equal(true, LogIn(username, "secret"));
                Assert.Equal(false, LogIn(username, "wrong"));
                Assert.Equal(false, LogIn("", ""));

                // The IP service can't be reached: the user still logs in, and the recorded IP stays.
                File.Delete(ipFile);
                Assert.Equal(true, LogIn(username, "secret"));

                SqlCommand select = new SqlCommand("SELECT IPAddress FROM USERS WHERE Username = @username", conn);
                select.Parameters.AddWithValue("@username", username);
                Assert.Equal("198.51.100.23", select.ExecuteScalar());
            }
        }
    }
}
