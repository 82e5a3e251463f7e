/*
 * Checks reading type settings, closing, editing and concatenating documents, using the
 * DocumentTests builders and HostTest's direct SQL to inspect the stored rows. Note builds a
 * SHIPPING request whose Concat part points at an existing ORDER by number and year. Reading fills
 * Concat from that order, validation compares the note with it, and Concat.Concat, called after
 * Create with the new note's number, closes the order and links the two.
 */
using System;
using System.Linq;
using DalApi.Document.Doc;
using Xunit;
using static DalApi.Tests.DocumentTests;

namespace DalApi.Tests
{
    public class EditTests : HostTest
    {
        /// <summary>
        /// The order type name as stored in MismahType; Close and the SQL checks below use it.
        /// </summary>
        const string Order100 = "הזמנה";

        static string Note(double docNo, string lines, double price, double customer = 1001)
        {
            // Concat comes before Details and Main, and its DocNo, DocType and DocYear are
            // alphabetical, as DataContractSerializer reads them. Year is HostTest's, so the order
            // is found in the current year's database.
            return Doc + "<Concat xmlns:c=\"http://schemas.datacontract.org/2004/07/DalApi.Document.Concat\">" +
                $"<c:DocNo>{docNo}</c:DocNo><c:DocType>ORDER</c:DocType><c:DocYear>{Year}</c:DocYear></Concat>" +
                $"<Details>{lines}</Details><Main><m:CustomerNo>{customer}</m:CustomerNo><m:DocType>SHIPPING</m:DocType><m:PriceBeforeVat>{price}</m:PriceBeforeVat></Main></Document>";
        }

        [Fact]
        public void DocSettingReadsTheTypeRow()
        {
            // The lookup takes a column name and a value; 100 is the order type.
            var order = DocumentAction.GetDocSetting("MismahIDNumber", 100);
            Assert.Equal(100, order.SerialNo);
            Assert.Equal(Order100, order.DocTypeName);
            Assert.False(order.IsAccountancy);
            Assert.False(order.IsInventory);
            // The same lookup works on the name column with a string value.
            var invoice = DocumentAction.GetDocSetting("MismahID", "חשבונית מס/קבלה");
            Assert.True(invoice.IsAccountancy);
            Assert.True(invoice.IsInventory);
            // A column argument that is not a bare column name is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => DocumentAction.GetDocSetting("MismahID=1 OR 1", 100));
        }

        [Fact]
        public void CloseAnOpenOrderOnce()
        {
            int order = Create(Order(Line("A100", 1, 10, 10), 10));
            // The first Close returns true, marks the main row closed, records the signed-in user
            // and sets Transfer to -1 on the lines.
            Assert.True(DocumentAction.Close(order, Order100, Year));
            Assert.Equal("סגור", Scalar($"SELECT MismahLocked FROM MainMismah WHERE MismahType = '{Order100}' AND MismahNumber = {order}"));
            Assert.Equal("tester", Scalar($"SELECT MefikName FROM MainMismah WHERE MismahType = '{Order100}' AND MismahNumber = {order}"));
            Assert.Equal(-1, Convert.ToInt32(Scalar($"SELECT Transfer FROM ShivukMismah WHERE MismahType = '{Order100}' AND MismahNumber = {order}")));
            // Closing the same order again returns false.
            Assert.False(DocumentAction.Close(order, Order100, Year));
            int note = Create(Order(Line("A100", 1, 10, 10), 10, "SHIPPING"));
            // Closing an open delivery note by its type name also returns false.
            Assert.False(DocumentAction.Close(note, "תעודת משלוח", Year));
        }

        [Fact]
        public void EditAnOpenOrderButNotAClosedOne()
        {
            int order = Create(Order(Line("A100", 1, 10, 10), 10));
            // Setting docNo to the existing order makes this an edit: Create returns the same
            // number and the lines become 3 and 1.
            var edit = Request<Document.Doc.Document>(Order(Line("A100", 3, 10, 30) + Line("B200", 1, 25, 25), 55, docNo: order));
            Assert.Empty(Errors(edit));
            Assert.Equal(order, DocumentAction.Create(edit));
            var listed = Document.Doc.Document.Select("100", DateTime.Today, DateTime.Today, order, 0).Single();
            Assert.Equal(new[] { 3.0, 1.0 }, listed.Details.Select(d => d.Amount));

            DocumentAction.Close(order, Order100, Year);
            // Once the order is closed, the same edit is refused at validation.
            Assert.Contains("Edit document is not valid", Errors(Request<Document.Doc.Document>(Order(Line("A100", 3, 10, 30), 30, docNo: order))));
        }

        [Fact]
        public void ConcatADeliveryNoteToItsOrder()
        {
            string lines = Line("A100", 2, 10, 20) + Line("B200", 1, 25, 25);
            int order = Create(Order(lines, 45));
            Sql(Ari, $"INSERT INTO ShivukMismah SELECT * FROM ShivukMismah WHERE MismahIDNumber = 100 AND MismahNumber = {order} AND ShuraNumber = 1");
            Sql(Ari, $"DELETE FROM ShivukMismah WHERE rowid = (SELECT MIN(rowid) FROM ShivukMismah WHERE MismahIDNumber = 100 AND MismahNumber = {order} AND ShuraNumber = 1)");
            var note = Request<Document.Doc.Document>(Note(order, lines, 45));
            // Reading fills Concat.CustomerNo from the order.
            Assert.Equal(1001, note.Concat.CustomerNo);
            Assert.Empty(Errors(note));
            int number = DocumentAction.Create(note);
            // Concat is a separate step after Create, taking the note's new number and its main
            // part.
            note.Concat.Concat(number, note.Main);

            // After Concat the order is closed and both of its lines carry Transfer -1.
            Assert.Equal("סגור", Scalar($"SELECT MismahLocked FROM MainMismah WHERE MismahType = '{Order100}' AND MismahNumber = {order}"));
            Assert.Equal(2, Convert.ToInt32(Scalar($"SELECT COUNT(*) FROM ShivukMismah WHERE MismahType = '{Order100}' AND MismahNumber = {order} AND Transfer = -1")));
            // The note's first line records the order number in BFMismahNumber.
            Assert.Equal((double)order, Scalar($"SELECT BFMismahNumber FROM ShivukMismah WHERE MismahIDNumber = 200 AND MismahNumber = {number} AND ShuraNumber = 1"));
            // UP_ShivukMismah holds two rows for the order with Amount equal to Amount2, and
            // UP_MainMismah holds one.
            Assert.Equal(2, Convert.ToInt32(Scalar($"SELECT COUNT(*) FROM UP_ShivukMismah WHERE MismahNumber = {order} AND Amount = Amount2")));
            Assert.Equal(1, Convert.ToInt32(Scalar($"SELECT COUNT(*) FROM UP_MainMismah WHERE MismahNumber = {order}")));
            Assert.Equal((double)number, Scalar($"SELECT ToMismahNumber FROM MismahLog WHERE MismahNumber = {order} AND MismahType = '{Order100}'"));
            // A second note against the now closed order is refused.
            Assert.Contains("Concat document is closed", Errors(Request<Document.Doc.Document>(Note(order, lines, 45))));
            // Concat with a note number that was never written fails with this message.
            Assert.Contains("Failed to update ShivukMismah BF", Assert.Throws<Exception>(() => note.Concat.Concat(9999, note.Main)).Message);
        }

        [Fact]
        public void ConcatChecksTheSourceDocument()
        {
            string lines = Line("A100", 2, 10, 20);
            int order = Create(Order(lines, 20));
            // Each source check is a validation message: a missing order, a different amount, a
            // different customer, a different item, and fewer lines than the order.
            Assert.Contains("Concat document does not exist", Errors(Request<Document.Doc.Document>(Note(9999, lines, 20))));
            Assert.Contains($"{order} Details are diffrent", Errors(Request<Document.Doc.Document>(Note(order, Line("A100", 1, 10, 10), 10))));
            Assert.Contains($"{order} CustomerNo is diffrent", Errors(Request<Document.Doc.Document>(Note(order, lines, 20, 1002))));
            Assert.Contains($"{order} Details are diffrent", Errors(Request<Document.Doc.Document>(Note(order, Line("B200", 1, 25, 25), 25))));
            int twoLines = Create(Order(lines + Line("B200", 1, 25, 25), 45));
            Assert.Contains($"{twoLines} Details are diffrent", Errors(Request<Document.Doc.Document>(Note(twoLines, lines, 20))));
            // A note with no Details element at all still gets at least one error.
            Assert.NotEmpty(Errors(Request<Document.Doc.Document>(Note(order, "", 20).Replace("<Details></Details>", ""))));
        }
    }
}
