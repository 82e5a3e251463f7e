/*
 * The signed-in user and the settings of their row in ApiUsersSetting (database CB), and the
 * server's paths from appSettings.
 */
using System;
using System.Configuration;
using System.Threading;

namespace DB
{
    public static class GlobalSetting
    {
        /// <summary>
        /// Null when the thread has no principal or identity.
        /// </summary>
        public static string GetCurrentUser()
        {
            return Thread.CurrentPrincipal?.Identity?.Name;
        }

        /// <summary>
        /// Each property runs its own query on every read. When the user has no row, ExecuteScalar
        /// gives null, and the numbers read as 0 and Company as an empty text.
        /// </summary>
        public static int Year => Convert.ToInt32(UserSetting("Year"));

        public static string Company => Convert.ToString(UserSetting("Company"));

        public static int WareHouse => Convert.ToInt32(UserSetting("WareHouse"));

        public static int SalesCard => Convert.ToInt32(UserSetting("SalesCard"));

        public static int PriceList => Convert.ToInt32(UserSetting("PriceList"));

        public static string ServerPath => ConfigurationManager.AppSettings["ServerPath"];

        public static string AppPath => ConfigurationManager.AppSettings["AppPath"];

        private static object UserSetting(string column)
        {
            using (IDataLayer data = DataLayer.GetInstance(GetConnection.MsSqlCB()))
            {
                // The column name is put into the text, so only the fixed names from these
                // properties reach it; the user name is bound as a parameter.
                data.Sql = $"SELECT {column} FROM ApiUsersSetting WHERE UserName=@Name";
                data.AddParameter("@Name", GetCurrentUser());
                return data.ExecuteScalar();
            }
        }
    }
}
