/*
 * STAND-IN for the accounting program's COM engine "SyveRix.MainReportClass" (a whole host program,
 * not rebuilt). It keeps what the project sends and writes it to the database that BeginShowGlobal
 * names, so the project's own queries read a created document or item back: header, lines, payments
 * and custom values are collected, and Create_End_doc numbers the document (the next free one of its
 * type and year, or the given one on edit) and writes the rows. Every parameter is a COM variant.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SyveRix
{
    public class MainReportClass
    {
        private string database;
        private int year;
        private object[] header;
        private readonly List<object[]> lines = new List<object[]>();
        private readonly List<object[]> payments = new List<object[]>();
        private readonly List<object[]> fields = new List<object[]>();

        public object OutSide_MainMismah_HenNox { get; set; }
        public object OutSide_MM_MatTotalCashX { get; set; }
        public object OutSide_MM_MatTotalMaamNoX { get; set; }
        public object OutSide_MM_MatTotalMaamX { get; set; }
        public object OutSide_MM_MatHanachCashX { get; set; }
        public object OutSide_MM_MatTotalMismahX { get; set; }

        /// <summary>a[12]: the database file, a[13]: the year.</summary>
        public string BeginShowGlobal(params object[] a)
        {
            database = Convert.ToString(a[12]).Replace('\\', '/');
            year = Convert.ToInt32(a[13]);
            return "Create";
        }

        /// <summary>a[2]: the document type's name; the engine refuses a type it does not know.</summary>
        public string Create_Main_Doc(params object[] a)
        {
            using (var connection = Open())
                if (Command(connection, "SELECT COUNT(*) FROM HgdarotMismah WHERE MismahID=@p0", a[2]).ExecuteScalar().Equals(0L))
                    return "Unknown document type " + a[2];
            header = a;
            lines.Clear();
            payments.Clear();
            fields.Clear();
            return "Create";
        }

        public string Create_Line_Doc(params object[] a)
        {
            lines.Add(a);
            return "Create";
        }

        public string Create_ShekINF(params object[] a)
        {
            payments.Add(a);
            return "Create";
        }

        /// <summary>(type, line number, field number, value)</summary>
        public string Create_AddFld(params object[] a)
        {
            fields.Add(a);
            return "Create";
        }

        /// <summary>a[0]: 1 on edit, a[1]: the document's number, a[12]: the identity card.</summary>
        public string Create_End_doc(params object[] a)
        {
            using (var connection = Open())
            {
                string type = (string)header[2];
                int idNumber = 0, sugMlay = 0;
                using (var reader = Command(connection, "SELECT MismahIDNumber, SugMlay FROM HgdarotMismah WHERE MismahID=@p0", type).ExecuteReader())
                    if (reader.Read()) { idNumber = Convert.ToInt32(reader[0]); sugMlay = Convert.ToInt32(reader[1]); }

                double number = Convert.ToDouble(a[1]);
                if (Convert.ToInt32(a[0]) == 1)
                    foreach (var table in new[] { "MainMismah", "ShivukMismah", "ShekINF", "MismahAddFld" })
                        Command(connection, $"DELETE FROM {table} WHERE MismahType=@p0 AND MismahNumber=@p1 AND {(table == "MainMismah" ? "Year" : "YearNo")}=@p2", type, number, year).ExecuteNonQuery();
                else
                    number = Convert.ToDouble(Command(connection, "SELECT IFNULL(MAX(MismahNumber), 0) + 1 FROM MainMismah WHERE MismahType=@p0 AND Year=@p1", type, year).ExecuteScalar());

                var h = header;
                Command(connection, "INSERT INTO MainMismah VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18, @p19, @p20, @p21, @p22, @p23, @p24)",
                    number, type, idNumber, year, year, Date(h[5]), Convert.ToDouble(h[3]), h[4], h[9], h[10], h[11], h[12], h[14], h[15],
                    Convert.ToDouble(h[16]) + Convert.ToDouble(h[17]), h[18], h[19], h[25], h[23], h[33],
                    Convert.ToInt32(h[35]) == 1 ? "סגור" : "פתוח", null, 0, 1, a[12]).ExecuteNonQuery();
                foreach (var l in lines)
                    Command(connection, "INSERT INTO ShivukMismah VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18, @p19, @p20, @p21, @p22)",
                        number, type, idNumber, year, l[9], l[4], l[5], l[1], l[6], l[7], l[8], l[16], h[43], 0, l[1], 1,
                        Convert.ToString(l[1], CultureInfo.InvariantCulture), l[8], null, null, null, sugMlay > 1 ? 1 : 0, sugMlay).ExecuteNonQuery();
                foreach (var p in payments)
                    Command(connection, "INSERT INTO ShekINF VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12)",
                        p[9], type, year, number, p[0], p[6], p[1], Date(p[2]), p[3], Convert.ToString(p[4]), p[5], p[7], p[8]).ExecuteNonQuery();
                foreach (var f in fields)
                    Command(connection, "INSERT INTO MismahAddFld VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                        type, year, number, f[1], f[0], f[2], f[3]).ExecuteNonQuery();
                return "Create " + number;
            }
        }

        /// <summary>Writes a new item, or renumbers and updates the item a[48] when a[47] is false; 0 is success.</summary>
        public int OS_CreateParitRecord(params object[] a)
        {
            using (var connection = Open())
            {
                var values = new[] { a[0], a[1], a[2], a[3], a[4], a[6], a[7], a[15], a[16], a[42], a[43], a[44], a[46], DateTime.Now };
                string sql = Convert.ToBoolean(a[47])
                    ? "INSERT INTO ShivukIndex (CardNumber, CardName, KvuAm, Mida, BuyCash, SelCash, WareHouse, WarePos, IdkunMlay, Group2, Group3, Group4, BarcodeX, RegDateTime, MaamPatur, NotActive) " +
                      "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, 0, 0)"
                    : "UPDATE ShivukIndex SET CardNumber=@p0, CardName=@p1, KvuAm=@p2, Mida=@p3, BuyCash=@p4, SelCash=@p5, WareHouse=@p6, WarePos=@p7, " +
                      "IdkunMlay=@p8, Group2=@p9, Group3=@p10, Group4=@p11, BarcodeX=@p12, RegDateTime=@p13 WHERE CardNumber=@p14";
                var renumber = new List<object>(values) { a[48] };
                return Command(connection, sql, Convert.ToBoolean(a[47]) ? values : renumber.ToArray()).ExecuteNonQuery() == 1 ? 0 : 1;
            }
        }

        private SqliteConnection Open()
        {
            var connection = new SqliteConnection("Data Source=" + database);
            connection.Open();
            return connection;
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, params object[] values)
        {
            var command = new SqliteCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command;
        }

        private static object Date(object text)
        {
            return DateTime.TryParseExact(Convert.ToString(text), "dd/MM/yy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? (object)date : DBNull.Value;
        }
    }
}
