/*
 * Decrypts a stored Base64 AES ciphertext into the SQL Server connection string each time a
 * database call is made. Login uses it to look for a row matching both username and password and
 * reports the outcome through a callback. UpdateInfo uses it to write the caller's public IP,
 * fetched by GetIP from a JSON web service, onto that same row. Both methods overwrite the shared
 * static connectionString before opening their own connection.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace LeagueOfSinged.Login
{
    public class LoginModule
    {
        static public string connectionString;

        static public string emc = "IDycIWjaaGprQjQuYKN5CBFUdTtJWI6d2yWNDXj8+jVOAzCpm6SYZTkjghwC0/xCm9UgnQLckwL6QSIchsNaW+yMPKACsYGrDzVYOu3J2ck0wPmpS+5EvNfeKJ7njIUhQjysQqrmNR1QBdG0MtN4TfMWeK0uXJ83mlRFCpRzQOOJuTwufF5Juf38GcYMCs2y";

        static public string ipUrl = "https://api.myip.com/";

        /// <summary>
        /// Derives a 32-byte key and a 16-byte IV from key and a fixed ASCII salt with
        /// Rfc2898DeriveBytes, decrypts the Base64 input, and decodes the plaintext bytes as
        /// UTF-16.
        /// </summary>
        static public String Decrypt(string cipherText, string key)
        {
            
            // Turns spaces back into '+' so text whose plus signs became spaces still parses as
            // Base64.
            cipherText = cipherText.Replace(" ", "+");
            byte[] cipherBytes = Convert.FromBase64String(cipherText);

            using (Aes encryptor = Aes.Create())
            {
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(key, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
                // Key and IV come from one derivation stream in order, so taking the IV first
                // would yield different bytes for both.
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(cipherBytes, 0, cipherBytes.Length);
                        // Closing the CryptoStream flushes the final padded block into ms before
                        // ToArray reads it.
                        cs.Close();
                    }
                    cipherText = Encoding.Unicode.GetString(ms.ToArray());
                }
            }

            return cipherText;
        }
        public delegate void LoginDelegate(bool login);
        /// <summary>
        /// The callback gets false when no row matches, and true once for each returned row whose
        /// username is non-empty; errors from Open or ExecuteReader propagate before any callback
        /// runs.
        /// </summary>
        static public void Login(string username, string password, LoginDelegate loginNotifyer)
        {
            connectionString = Decrypt(emc, "");

            String sql = "SELECT Username,Password FROM USERS WHERE Username = @username AND Password = @password";



            using (SqlConnection conn = new SqlConnection(connectionString))
            {

                SqlCommand command = new SqlCommand(sql, conn);

                command.Parameters.AddWithValue("@username", username);
                command.Parameters.AddWithValue("@password", password);
                
                conn.Open();

                SqlDataReader reader = command.ExecuteReader();

                try
                {
                    if (reader.HasRows == false)
                    {
                        loginNotifyer(false);
                    }

                    while (reader.Read())
                    {
                        Console.WriteLine(String.Format("{0}", reader["username"]));
                        if (reader["username"].ToString().Length > 0)
                        {
                            loginNotifyer(true);
                        }
                    }
                }
                finally
                {
                    reader.Close();
                }


            }
        }
        /// <summary>
        /// Returns without touching the database when the IP lookup throws a WebException.
        /// </summary>
        static public void UpdateInfo(string username, string password)
        {

            string IP;
            try
            {
                IP = GetIP();
            }
            catch (WebException)
            {
                return;
            }

            connectionString = Decrypt(emc, "");

            String sql = "UPDATE USERS SET IPAddress= @ip WHERE USERNAME = @username AND PASSWORD = @password";


            using (SqlConnection conn = new SqlConnection(connectionString))
            {

                SqlCommand command = new SqlCommand(sql, conn);

                command.Parameters.AddWithValue("@ip", IP);
                command.Parameters.AddWithValue("@username", username);
                command.Parameters.AddWithValue("@password", password);
            
                conn.Open();

                // The reader is opened only to run the UPDATE and is closed at once without
                // reading.
                SqlDataReader reader = command.ExecuteReader();
                
                reader.Close();
               
            }




        }
        /// <summary>
        /// Expects a JSON object with an "ip" property; if it is absent the indexer yields null and
        /// ToString throws.
        /// </summary>
        static public string GetIP()
        {
            using (WebClient client = new WebClient())
            {
                string json = client.DownloadString(ipUrl);

                JObject IP = JObject.Parse(json);

                return IP["ip"].ToString();
            }
        }
    }
}
