/*
 * Starts the accounting engine for the signed-in user and sets the totals the engine reads for a
 * document. BeginShowGlobal creates the engine from the class an appSetting names, or else by its
 * COM ProgID. It passes the engine the user, the server and application paths and the path of the
 * user's company-year Ari1.mdb, and returns the engine as an object for dynamic calls.
 * DocParameters then copies the sales card and the document's totals onto an engine document
 * object.
 */
using DalApi.Document.Main;
using System;
using System.Collections.Generic;
using static DalApi.Document.Doc.Document;

namespace DalApi.Document
{
    public static class SyveRix
    {
        public static object BeginShowGlobal()
        {
            try
            {
                Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod());

                // The appSetting names a class to create instead of the COM ProgID (where there is no COM).
                string typeName = System.Configuration.ConfigurationManager.AppSettings["SyveRix.MainReportClass"];
                // Passing true makes Type.GetType throw when the named class cannot be found.
                Type t = typeName != null ? Type.GetType(typeName, true) : Type.GetTypeFromProgID("SyveRix.MainReportClass");
                Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod() + " - 1");
                string userName = DB.GlobalSetting.GetCurrentUser();
                Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod() + " - 2");
                dynamic RP = Activator.CreateInstance(t);

                // Every GlobalSetting read queries the CB database, so Company and Year are
                // fetched several times in this method.
                Log4NetGlobal.Log.Info($"{Log4NetGlobal.Log.GetCurrentMethod()} Properties sent - ServerPath: {DB.GlobalSetting.ServerPath}, AppPath: {DB.GlobalSetting.AppPath}, userName: {userName}, Company: {DB.GlobalSetting.Company}, Year: {DB.GlobalSetting.Year}");
                // The database path is ServerPath\Company\Year\Ari1.mdb; for company Company1 this
                // is ServerPath\Company1\<year>\Ari1.mdb.
                RP.BeginShowGlobal(0, 0, 0, 0, "", "api", DB.GlobalSetting.ServerPath, DB.GlobalSetting.AppPath, userName, "", "", "", $@"{DB.GlobalSetting.ServerPath}\{DB.GlobalSetting.Company}\{DB.GlobalSetting.Year}\Ari1.mdb", DB.GlobalSetting.Year, DB.GlobalSetting.Company, "ניסוי API", "", "");
                Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod() + " - 3");
                return RP;
            }
            catch (Exception ex)
            {
                Log4NetGlobal.Log.Error(Log4NetGlobal.Log.GetCurrentMethod(), ex);
                throw ex;
            }
        }

        public static void DocParameters(dynamic doc, MainDocs main)
        {
            doc.OutSide_MainMismah_HenNox = DB.GlobalSetting.SalesCard;
            // sumMustVat, sumExemptVat and sumVat come from Document through the using static
            // directive.
            doc.OutSide_MM_MatTotalCashX = sumMustVat;
            doc.OutSide_MM_MatTotalMaamNoX = sumExemptVat;
            doc.OutSide_MM_MatTotalMaamX = sumVat;
            doc.OutSide_MM_MatHanachCashX = main.DiscountSum;

            // A null Price is sent as 0.
            doc.OutSide_MM_MatTotalMismahX = main.Price.GetValueOrDefault();
        }
    }
}
