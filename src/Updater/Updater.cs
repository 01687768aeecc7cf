/*
 * At startup downloads a version JSON file into the working directory and compares its "version"
 * value with the running assembly's version string. Any difference launches a separate updater
 * executable and exits with code 1. A WebException during download skips the check.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;


namespace LeagueOfSinged.Updater
{
    public class Updater
    {
        public static string versionUrl = "http://localhost:8000/version.json";

        static string currentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        static void Update()
        {
            ProcessStartInfo Info = new ProcessStartInfo();
            Info.FileName = "LOS Updater.exe";
            Process.Start(Info);

        }
        public static void Check()
        {


            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(versionUrl, "version.json");

                }
            }
            catch (WebException)
            {
                return;
            }

            string updateVersion = GetNewVersion();

            if (currentVersion != updateVersion)
            {

                Update();
                Environment.Exit(1);
            }

        }
        static string GetNewVersion()
        {
            string json = File.ReadAllText("version.json");

            JObject version = JObject.Parse(json);

            return version["version"].ToString();

        }


    }
}
