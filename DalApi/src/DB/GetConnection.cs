/*
 * Picks a connection from the configuration's connectionStrings: MsSqlCB for the CB database, and
 * one entry per ConnectionTypeEnum member for the Access databases, where {0}, {1} and {2} stand for
 * ServerPath, Company and Year.
 */
using System.Configuration;

namespace DB
{
    public static class GetConnection
    {
        public static ConnectionStringSettings MsSqlCB()
        {
            return ConfigurationManager.ConnectionStrings["MsSqlCB"];
        }

        public static ConnectionStringSettings OleDbAri()
        {
            return OleDb(ConnectionTypeEnum.Ari);
        }

        public static ConnectionStringSettings OleDb(ConnectionTypeEnum type)
        {
            var setting = ConfigurationManager.ConnectionStrings[type.ToString()];
            return new ConnectionStringSettings(setting.Name,
                string.Format(setting.ConnectionString, GlobalSetting.ServerPath, GlobalSetting.Company, GlobalSetting.Year),
                setting.ProviderName);
        }
    }
}
