/*
 * A document header that adds a list of payments to MainDocs and sums them by payment class.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using DalApi.Document.Receipts;

namespace DalApi.Document.Main
{
    /// <summary>
    /// The header of a document that carries payments.
    /// </summary>
    [DataContract]
    public class ReceiptDoc : MainDocs
    {
        public ReceiptDoc() { }

        public ReceiptDoc(MainDocs main)
        {
            // Copies every writable public MainDocs property from main; Receipts stays null.
            foreach (var prop in typeof(MainDocs).GetProperties().Where(p => p.CanWrite))
                prop.SetValue(this, prop.GetValue(main));
        }

        public List<Receipt> Receipts { get; set; }

        public override double GetSumByType(System.Type type)
        {
            // Only payments of exactly the given class count, not subclasses. A null list gives 0,
            // and a null Sum counts as 0.
            return Receipts?.Where(r => r.GetType() == type).Sum(r => r.Sum.GetValueOrDefault()) ?? 0;
        }
    }
}
