/*
 * Loads item images from files on a server folder and uses a database query to find which file
 * belongs to which item. Both Select overloads build a WHERE clause and pass it to SelectByWhere.
 * SelectByWhere joins ScanTable to ShivukIndex and builds each file path from global settings and
 * the query's Path column. It then reads each existing file into an Images object together with
 * the file's extension.
 */
using DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization;

namespace DalApi.Get
{
    /// <summary>
    /// Iamges Of Item
    /// </summary>
    [DataContract]
    public class Images
    {
        /// <summary>
        /// Item No
        /// </summary>
        [DataMember]
        public string ItemNo { get; set; }
        /// <summary>
        /// Image
        /// </summary>
        [DataMember]
        public byte[] ByteImg { get; set; }
        /// <summary>
        /// Image Extension
        /// </summary>
        [DataMember]
        public string Extension { get; set; }


        public static List<Images> Select(DateTime fromDate)
        {
            // Only the date part of fromDate is written, between # signs as MM/dd/yy, so the time
            // of day is ignored and rows registered on or after that day match.
            string where = "WHERE ShivukIndex.RegDateTime>=#" + fromDate.ToString("MM/dd/yy") + "#";

            return SelectByWhere(where);
        }

        /// <summary>
        /// Select By Item Number
        /// </summary>
        /// <param name="itemNo"></param> 
        public static List<Images> Select(string itemNo)
        {
            // A null itemNo becomes an empty literal, and each apostrophe is doubled so it stays
            // inside the quoted value.
            string where = "WHERE ScanTable.CardNumber='" + (itemNo ?? "").Replace("'", "''") + "'";
            return SelectByWhere(where);
        }

        private static List<Images> SelectByWhere(string where)
        {
            Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod());

            var res = new List<Images>();
            using (IDataLayer Dal = DataLayer.GetInstance(GetConnection.OleDbAri()))
            {
                // Path joins PicNumber, a dash, CardNumber, a dot and ExtensionNameX; e.g.
                // PicNumber 3, CardNumber A1 and extension jpg give 3-A1.jpg.
                Dal.Sql = "SELECT ScanTable.CardNumber AS ItemNo,"
                + "ScanTable.PicNumber & '-' & ScanTable.CardNumber & '.' & ScanTable.ExtensionNameX AS Path "
                + "FROM ScanTable INNER JOIN ShivukIndex "
                + "ON ShivukIndex.CardNumber=ScanTable.CardNumber " + where;

                var dt = Dal.ExecuteDataTable();
                foreach (DataRow row in dt.Rows)
                {
                    var path = string.Format(@"{0}\{1}\{2}\indexPic\{3}", GlobalSetting.ServerPath, GlobalSetting.Company, GlobalSetting.Year, row["Path"]);
                    // Rows whose file does not exist are skipped without an error, so the result
                    // can have fewer entries than the query returned.
                    if (!File.Exists(path))
                        continue;

                    var item = new Images();
                    item.ItemNo = (string)row["ItemNo"];
                    var itemPath = (string)row["Path"];
                    // The extension keeps its leading dot, e.g. ".jpg" for 3-A1.jpg.
                    item.Extension = itemPath.Substring(itemPath.LastIndexOf('.'));
                    item.ByteImg = StaticFunc.PathToByteArray(path);

                    res.Add(item);
                }
            }
            return res;
        }
    }
}
