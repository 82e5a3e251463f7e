/*
 * Builds per-item, per-warehouse inventory rows from the ShivukMismah document lines. Select asks
 * GetWhere for a WHERE clause built from its filters. It then appends a condition on
 * MainMismah.CancelMismah, adds grouping and ordering, and passes that SQL tail to
 * FillObject.FromDBList with an empty first argument.
 */
using DB;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalApi.Get
{
    /// <summary>
    /// Inventory Object
    /// </summary>
    [DataContract]
    public class Inventory
    {
        /// <summary>
        /// Item No
        /// </summary>
        [DataMember]
        public string ItemNo { get; set; }
        /// <summary>
        /// Warehouse
        /// </summary>
        [DataMember]
        public int Warehouse { get; set; }
        /// <summary>
        /// Measure Unit
        /// </summary>
        [DataMember]
        public string MeasureUnit { get; set; }
        /// <summary>
        /// Inventory In
        /// </summary>
        [DataMember]
        public double InventoryIn { get; set; }
        /// <summary>
        /// Inventory Out
        /// </summary>
        [DataMember]
        public double InventoryOut { get; set; }
        /// <summary>
        /// FutureInventory In
        /// </summary>
        [DataMember]
        public double FutureInventoryIn { get; set; }
        /// <summary>
        /// Future Inventory Out
        /// </summary>
        [DataMember]
        public double FutureInventoryOut { get; set; }

        /// <summary>
        /// Select Inventory
        /// </summary>
        public static List<Inventory> Select(bool includeOrderOpen = false, bool onlyItemsManageInventory = false, int warehouse = 0, string itemNo = "")
        {
            Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod());

            // GetWhere always returns "WHERE" followed by a first condition, so this appended AND
            // always continues a valid clause. Rows whose CancelMismah equals 1 are excluded.
            var where = GetWhere(includeOrderOpen, onlyItemsManageInventory, warehouse, itemNo) + " AND MainMismah.CancelMismah <> 1";
            // One row is produced for each combination of warehouse, item number and Mida, and the
            // rows are ordered by item number.
            var groupBy = "GROUP BY ShivukMismah.Warehouse, ShivukMismah.ParitNumber, ShivukIndex.Mida";
            var orderBy = "ORDER BY ShivukMismah.ParitNumber";
            // With the default arguments the tail reads "WHERE ShivukMismah.MlayIdkun = 1 AND
            // MainMismah.CancelMismah <> 1 GROUP BY ... ORDER BY ShivukMismah.ParitNumber".
            return FillObject.FromDBList<Inventory>("", where + " " + groupBy + " " + orderBy);
        }

        /// <summary>
        /// Get Where depends On Condition
        /// </summary>
        public static string GetWhere(bool includeOrderOpen, bool onlyItemManageInventory, int warehouse, string itemNo)
        {
            Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod());

            var where = "WHERE";

            // With includeOrderOpen, a row also qualifies when its document type is ORDER or
            // PURCHASE_ORDER and Transfer is 0. The outer parentheses keep this OR together, so
            // each later AND applies to both branches.
            if (includeOrderOpen)
                where += string.Format(" ((ShivukMismah.MlayIdkun = 1) OR (ShivukMismah.MismahIDNumber IN({0},{1}) AND ShivukMismah.Transfer=0))", (int)DocTypeEnum.ORDER, (int)DocTypeEnum.PURCHASE_ORDER);
            else
                where += " ShivukMismah.MlayIdkun = 1";
            // Compares IdkunMlay with the fixed text literal shown.
            if (onlyItemManageInventory)
                where += " AND ShivukIndex.IdkunMlay = 'כן'";
            // A warehouse of 0 adds no filter, which means all warehouses; a warehouse of 2 adds "
            // AND ShivukMismah.Warehouse = 2".
            if (warehouse != 0)
                where += string.Format(" AND ShivukMismah.Warehouse = {0}", warehouse);
            // A null or empty itemNo adds no item filter. Otherwise apostrophes are doubled so the
            // value stays inside the quotes.
            if (!string.IsNullOrEmpty(itemNo))
                where += " AND ShivukMismah.ParitNumber = '" + itemNo.Replace("'", "''") + "'";

            return where;
        }
    }
}
