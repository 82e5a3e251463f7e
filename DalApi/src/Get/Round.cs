using DB;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalApi.Get
{
    /// <summary>
    /// Round Object
    /// </summary>
    [DataContract]
    public class Round
    {
        /// <summary>
        /// Document Name
        /// </summary>
        [DataMember]
        public string DocumentName { get; set; }

        /// <summary>
        /// Document Number
        /// </summary>
        [DataMember]
        public int DocumentNumber { get; set; }

        public byte tmpAmountFormat { get; set; }

        /// <summary>
        /// Format Of AmountRound
        /// </summary>
        [DataMember]
        public string AmountFormat { get; set; }

        public byte tmpSumFormat { get; set; }

        /// <summary>
        /// Format Of SumRound
        /// </summary>
        [DataMember]
        public string SumFormat { get; set; }

        public byte tmpDocFormat { get; set; }
        /// <summary>
        ///doc format
        /// </summary>
        [DataMember]
        public bool DocFormat { get; set; }

        private static string[] format = new string[] { "1.000", "1.00", "1.0", "1" };

        /// <summary>
        /// Select Round By  Doc Type
        /// </summary>
        /// <param name="docType"></param>
        public static List<Round> Select(int docType)
        {
            Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod());

            var res = FillObject.FromDBList<Round>("Round", "", DalApi.Document.Main.DocTypeStr.DocTypeDic[docType]);

            foreach (var item in res)
            {
                item.AmountFormat = format[item.tmpAmountFormat];
                item.SumFormat = format[item.tmpSumFormat];
                if (item.tmpDocFormat == 0) item.DocFormat = true;
            }
            return res;
        }
    }
}
