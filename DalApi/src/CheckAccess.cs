/*
 * Static checks for the service: Check matches a name and password against ApiUsersSetting,
 * CheckRegion rejects a server culture other than he-IL, and SetYear stores a year for the current
 * user. Each query opens and disposes its own data layer, and the static region field is the only
 * shared state.
 */
using DB;
using System;
using System.Linq;
using System.Globalization;
using System.ServiceModel;
using System.Threading;
using Log4NetGlobal;

namespace DalApi
{
    public class CheckAccess
    {
        public static CultureInfo region { get; set; }

        public static bool Check(string name, string password)
        {
           
            using (IDataLayer data = DataLayer.GetInstance(GetConnection.MsSqlCB()))
            {

                data.Sql = "SELECT * FROM ApiUsersSetting WHERE UserName=@User AND Password=@Password";
                data.AddParameter("@User", name);
                data.AddParameter("@Password", password);
                // ExecuteScalar returns the first column of the first matching row, so any match
                // yields true.
                return data.ExecuteScalar() != null;
            }
        }
        public static bool CheckAuthorization()
        {

            if (OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name == string.Empty)
                return true;
                return false;
            
        }

        static void CheckRegionHelper()
        {
            region = Thread.CurrentThread.CurrentCulture;
        }

        public static void CheckRegion()
        {
            Thread.CurrentThread.CurrentCulture.ClearCachedData();
            // A fresh thread gets the process default culture, so region reflects the server
            // setting rather than any culture set on the calling thread; Join makes sure region is
            // assigned before it is compared.
            var thread = new Thread(CheckRegionHelper);
            thread.Start();
            thread.Join();
            if (region.IetfLanguageTag != "he-IL")
            {
               
                Log4NetGlobal.Log.Error(Log4NetGlobal.Log.GetCurrentMethod(), new Exception());
                throw new FaultException("The region on the server is incorrect");
            }
        }

        public static void SetYear(int? year)
        {
            using (IDataLayer data = DataLayer.GetInstance(GetConnection.MsSqlCB()))
            {
                data.Sql = "UPDATE ApiUsersSetting SET Year=@Year WHERE UserName=@Name";
                data.AddParameter("@Name",GetCurrentUser());
                // A null year falls back to the current calendar year.
                data.AddParameter("@Year", year??DateTime.Now.Year);
                data.ExecuteNonQuery();
            }
        }

        public static string GetCurrentUser()
        {
            return GlobalSetting.GetCurrentUser();
        }
    }
}
