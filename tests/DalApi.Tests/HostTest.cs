/*
 * What the web service's host does before it calls DalApi: the app path and the hosted-application
 * flag (as the ASP.NET host sets them under Mono, so the settings come from the app's Web.config,
 * here the same file as App.config), the server's region, the data folder (created from stubs' scripts with this suite's
 * seed), the signed-in user, and reading a request as DataContractSerializer XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml;
using JetSqlite;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalApi.Tests
{
    public abstract class HostTest
    {
        public static readonly int Year = DateTime.Now.Year;
        public const string Data = "/tmp/DalApi.Tests";
        public static readonly string Ari = $"{Data}/Company1/{Year}/Ari1.mdb";
        public const string Namespaces = " xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:m=\"http://schemas.datacontract.org/2004/07/DalApi.Document.Main\"" +
            " xmlns:d=\"http://schemas.datacontract.org/2004/07/DalApi.Document.Details\"";

        static HostTest()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
            Directory.SetCurrentDirectory(dir);
            AppDomain.CurrentDomain.SetData(".appPath", dir);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("he-IL");
            if (Directory.Exists(Data))
                Directory.Delete(Data, true);
            JetDatabase.Create(Data + "/CB.db", "CB.sql");
            JetDatabase.Create(Ari, "Ari.sql", "seed.sql");
            Sql(Data + "/CB.db", $"INSERT INTO ApiUsersSetting VALUES ('tester', 'secret', {Year}, 'Company1', 1, 900, 1)");
            Sql(Data + "/CB.db", $"INSERT INTO ApiUsersSetting VALUES ('clerk', 'pass', {Year}, 'Company1', 1, 900, 1)");
        }

        protected HostTest()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("he-IL");
            SignIn("tester");
        }

        public static void SignIn(string user)
        {
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(user), new string[0]);
        }

        public static DataTable Sql(string file, string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                var table = new DataTable();
                using (var reader = new SqliteCommand(sql, connection).ExecuteReader())
                    table.Load(reader);
                return table;
            }
        }

        public static object Scalar(string sql)
        {
            var table = Sql(Ari, sql);
            return table.Rows.Count == 0 ? null : table.Rows[0][0];
        }

        /// <summary>Reads a request as the web service does.</summary>
        public static T Request<T>(string xml)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var reader = XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(xml))))
                return (T)serializer.ReadObject(reader);
        }

        /// <summary>The engine where a test reads what the project hands it: keeps the last line, answers as told.</summary>
        public class Engine
        {
            public string Answer = "Create";
            public object[] Line;
            public string Create_Line_Doc(params object[] a) { Line = a; return Answer; }
            public string Create_ShekINF(params object[] a) { return Answer; }
        }

        /// <summary>Validates a request as the web service does before it calls DalApi.</summary>
        public static List<string> Errors(object request)
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(request, new ValidationContext(request), results, true);
            return results.ConvertAll(r => r.ErrorMessage);
        }
    }
}
