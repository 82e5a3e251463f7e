/*
 * The caller's part of one web service operation, run against the stand-ins: prepare a data folder,
 * check and sign in an API user, create an order from order.xml and print it as Document.Select
 * returns it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Threading;
using System.Xml;
using DalApi;
using DalApi.Document.Doc;
using DB;
using JetSqlite;

namespace Example
{
    static class Program
    {
        static int Main()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Relative paths such as data, CB.sql and order.xml resolve against the executable's
            // folder.
            Directory.SetCurrentDirectory(dir);
            AppDomain.CurrentDomain.SetData(".appPath", dir);
            // The Hebrew culture also applies to threads started later. The SQL translation parses
            // date-time texts with the current culture, so this decides the day and month order.
            CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture = new CultureInfo("he-IL");

            // Removing data gives fresh databases on each run. The year folder uses
            // DateTime.Now.Year, the same Year stored for the user, so GetConnection builds a path
            // to this file.
            if (Directory.Exists("data"))
                Directory.Delete("data", true);
            JetDatabase.Create("data/CB.db", "CB.sql");
            JetDatabase.Create($"data/Company1/{DateTime.Now.Year}/Ari1.mdb", "Ari.sql", "seed.sql");
            using (IDataLayer data = DataLayer.GetInstance(GetConnection.MsSqlCB()))
            {
                // Values are positional and must follow the column order of ApiUsersSetting. This
                // creates the row that GlobalSetting later reads for user demo.
                data.Sql = "INSERT INTO ApiUsersSetting VALUES (@User, @Password, @Year, 'Company1', 1, 1, 1)";
                data.AddParameter("@User", "demo");
                data.AddParameter("@Password", "demo-password");
                data.AddParameter("@Year", DateTime.Now.Year);
                data.ExecuteNonQuery();
            }

            if (!CheckAccess.Check("demo", "demo-password"))
                return 1;
            // GetCurrentUser reads Thread.CurrentPrincipal, so this must be set before any setting
            // is read or any document is created.
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("demo"), new string[0]);

            var serializer = new DataContractSerializer(typeof(Document));
            Document request;
            using (var reader = XmlReader.Create("order.xml"))
                request = (Document)serializer.ReadObject(reader);
            var errors = new List<ValidationResult>();
            // Passing true checks every validation attribute, not only Required.
            if (!Validator.TryValidateObject(request, new ValidationContext(request), errors, true))
            {
                errors.ForEach(error => Console.WriteLine(error.ErrorMessage));
                return 1;
            }

            int number = DocumentAction.Create(request);
            Console.WriteLine($"Created order {number}");
            var order = Document.Select("100", DateTime.Today, DateTime.Today, number, 0)[0];
            using (var writer = XmlWriter.Create(Console.Out, new XmlWriterSettings() { Indent = true }))
                serializer.WriteObject(writer, order);
            Console.WriteLine();
            // The exit code is 0 only when a positive document number came back.
            return number > 0 ? 0 : 1;
        }
    }
}
