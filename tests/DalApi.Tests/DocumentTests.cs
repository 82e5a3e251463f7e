/*
 * Builds document XML in the DataContract shape the web service receives, reads it with
 * HostTest.Request, validates it the same way, and writes it with DocumentAction.Create. It then
 * checks what the database and Document.Select give back. Line and Order are string builders that
 * EditTests and ItemTests reuse through a static using. Create chains the read, validate and write
 * steps. The tests cover totals and VAT computed while a request is read, tree items adding
 * sub-lines, inventory lines, validation messages, engine refusals, and totals kept apart across
 * threads.
 */
using System;
using System.Linq;
using DalApi.Document.Doc;
using DalApi.Document.Details;
using Xunit;

namespace DalApi.Tests
{
    public class DocumentTests : HostTest
    {
        /// <summary>
        /// Opens a Document element in the Doc contract namespace and declares the i, m and d
        /// prefixes that Line and Order use for main and detail members.
        /// </summary>
        public const string Doc = "<Document xmlns=\"http://schemas.datacontract.org/2004/07/DalApi.Document.Doc\"" + Namespaces + ">";

        public static string Line(string itemNo, double amount, double priceUnit, double price, string addFld = "")
        {
            // Elements go in alphabetical order because DataContractSerializer reads unordered
            // members that way, and AddFld sorts before Amount. Numbers are formatted with the
            // current culture, which is he-IL from HostTest and writes a dot.
            return $"<d:DocsDetails>{addFld}<d:Amount>{amount}</d:Amount><d:ItemName>item</d:ItemName><d:ItemNo>{itemNo}</d:ItemNo><d:Price>{price}</d:Price><d:PriceUnit>{priceUnit}</d:PriceUnit></d:DocsDetails>";
        }

        public static string Order(string lines, double priceBeforeVat, string type = "ORDER", double customer = 1001, string main = "", double docNo = 0)
        {
            // Main members are alphabetical too, so anything passed in main must sort between
            // DocType and PriceBeforeVat. A nonzero docNo names an existing document, which
            // EditTests uses to edit it.
            return Doc + $"<Details>{lines}</Details><Main><m:CustomerNo>{customer}</m:CustomerNo><m:DocNo>{docNo}</m:DocNo><m:DocType>{type}</m:DocType>{main}<m:PriceBeforeVat>{priceBeforeVat}</m:PriceBeforeVat></Main></Document>";
        }

        /// <summary>Reads, validates and creates a request as the web service does.</summary>
        public static int Create(string xml)
        {
            var document = Request<Document.Doc.Document>(xml);
            // A refused request stops the test here with its messages, so a caller of this helper
            // fails at validation, not later at the write.
            Assert.Empty(Errors(document));
            return DocumentAction.Create(document);
        }

        [Fact]
        public void CreateAnOrderAndListIt()
        {
            // The first line carries a line custom field, and Main carries a form field and a 10
            // percent discount. PriceBeforeVat 45 is the sum of the line prices 20 + 25.
            var document = Request<Document.Doc.Document>(Doc +
                "<Details>" + Line("A100", 2, 10, 20, "<d:AddFld><m:CustomFields><m:FieldNo>3</m:FieldNo><m:Value>line note</m:Value></m:CustomFields></d:AddFld>") + Line("B200", 1, 25, 25) + "</Details>" +
                "<Main><m:CustomerNo>1001</m:CustomerNo><m:DiscountPercent>10</m:DiscountPercent><m:DocType>ORDER</m:DocType>" +
                "<m:FormFields><m:CustomFields><m:FieldNo>2</m:FieldNo><m:Value>urgent</m:Value></m:CustomFields></m:FormFields><m:PriceBeforeVat>45</m:PriceBeforeVat></Main></Document>");
            // Customer name, type name, VAT percent and price are already filled by reading,
            // before validation or any write.
            Assert.Equal("לקוח א", document.Main.CustomerName);
            Assert.Equal("הזמנה", document.Main.DocTypeName);
            Assert.Equal(17, document.Main.VatPercent);
            // 45 less the 10% discount is 40.5, and adding 17% VAT gives 47.385, which is expected
            // as 47.38.
            Assert.Equal(47.38, document.Main.Price);
            Assert.Empty(Errors(document));

            int number = DocumentAction.Create(document);
            Assert.True(number > 0);
            // Numbers run on: the next document written gets number + 1.
            Assert.Equal(number + 1, Create(Order(Line("A100", 1, 10, 10), 10)));

            // Given a specific document number, Select narrows the list for type "100" in the date
            // range to that one document.
            var listed = Document.Doc.Document.Select("100", DateTime.Today.AddDays(-1), DateTime.Today, number, 0).Single();
            Assert.Equal(number, listed.Main.DocNo);
            Assert.Equal(1001, listed.Main.CustomerNo);
            Assert.Equal(47.38, listed.Main.Price);
            Assert.Equal("urgent", listed.Main.FormFields.Single().Value);
            // Lines come back in the order sent, with their stored prices.
            Assert.Equal(new[] { "A100", "B200" }, listed.Details.Select(d => d.ItemNo));
            Assert.Equal(new[] { 20.0, 25.0 }, listed.Details.Select(d => d.Price));
            Assert.Equal("line note", listed.Details[0].AddFld.Single().Value);
            // Number 0 lists every order in the range, which includes at least the two written
            // above; a 1 in the last place lists none.
            Assert.True(Document.Doc.Document.Select("100", DateTime.Today.AddDays(-1), DateTime.Today, 0, 0).Count >= 2);
            Assert.Empty(Document.Doc.Document.Select("100", DateTime.Today.AddDays(-1), DateTime.Today, 0, 1));
            // An unknown type number throws a plain Exception with this message.
            Assert.Equal("DocType is not valid", Assert.Throws<Exception>(() => Document.Doc.Document.Select("999", DateTime.Today, DateTime.Today, 0, 0)).Message);
        }

        [Fact]
        public void ATreeItemBringsItsSubItems()
        {
            // Reading expands T300 into itself followed by C1 and C2. For one T300 the sub-lines
            // have amounts 2 and 1.
            var document = Request<Document.Doc.Document>(Order(Line("T300", 1, 50, 50), 50));
            Assert.Equal(new[] { "T300", "C1", "C2" }, document.Details.Select(d => d.ItemNo));
            Assert.Equal(new[] { 1.0, 2.0, 1.0 }, document.Details.Select(d => d.Amount));
            Assert.Empty(Errors(document));
            int number = DocumentAction.Create(document);
            var listed = Document.Doc.Document.Select("100", DateTime.Today, DateTime.Today, number, 0).Single();
            // The sub-lines are stored and listed back as ordinary lines.
            Assert.Equal(new[] { "T300", "C1", "C2" }, listed.Details.Select(d => d.ItemNo));
        }

        [Fact]
        public void AnInventoryLineIsInsertedThroughItsOwnInsert()
        {
            // The note is written as SHIPPING, whose stored MismahIDNumber is 200, the key the
            // query below uses.
            var document = Request<Document.Doc.Document>(Order(Line("A100", 1, 10, 10), 10, "SHIPPING"));
            // The line is built in code; its constructor values 5 and 7 are looked for below in
            // the arguments handed to the engine.
            var line = new DocsDtlsInvntry(true, 0, 5, false, 7) { ItemNo = "B200", ItemName = "Gadget", Amount = 3 };
            line.SetDefault();
            document.Details.Add(line);
            int number = DocumentAction.Create(document);
            // The stored amount 3 shows that Create wrote the added line.
            Assert.Equal(3.0, Scalar($"SELECT Amount FROM ShivukMismah WHERE MismahIDNumber = 200 AND MismahNumber = {number} AND ParitNumber = 'B200'"));
            // HostTest's Engine keeps the argument array of the last Create_Line_Doc call, so
            // calling Insert on it shows what the line hands over.
            var engine = new Engine();
            line.Insert(engine, document.Main);
            // The values 5 and 7 sit third and second from the end of that array, in that order.
            Assert.Equal(new object[] { 5.0, 7.0 }, engine.Line.Skip(engine.Line.Length - 3).Take(2));
        }

        [Fact]
        public void WrongSumsAndEngineRefusalsAreReported()
        {
            // The lines sum to 20 but Main says 30, so the main total is refused.
            Assert.Contains("PriceBeforeVat is not valid", Errors(Request<Document.Doc.Document>(Order(Line("A100", 2, 10, 20), 30))));
            // 2 × 10 is 20, not 25, so the line price is refused, with the item number in the
            // message.
            Assert.Contains("A100 Price is not valid", Errors(Request<Document.Doc.Document>(Order(Line("A100", 2, 10, 25), 25))));
            // A zero amount counts as missing.
            Assert.Contains("Amount is required", Errors(Request<Document.Doc.Document>(Order(Line("A100", 0, 10, 0), 0))));
            // ZZ-9 yields exactly one message, whose text is not checked.
            Assert.NotEmpty(Errors(Request<Document.Doc.Document>(Order(Line("ZZ-9", 2, 6, 12), 12))).Single());
            var unknown = Request<Document.Doc.Document>(Order(Line("A100", 1, 10, 10), 10, main: "<m:DocTypeName>no such type</m:DocTypeName>"));
            // A DocTypeName matching no type makes Create return 0 instead of throwing.
            Assert.Equal(0, DocumentAction.Create(unknown));
            // An answer other than the default "Create" is a refusal, and both CreateDetails and
            // CreatePayments turn it into DocumentException.
            var refused = new Engine() { Answer = "Disk full" };
            Assert.Throws<DocumentException>(() => unknown.CreateDetails(refused));
            // The receipt carries a cheque, so CreatePayments has a payment to hand to the
            // refusing engine.
            var receipt = Request<Document.Doc.Document>(ReceiptTests.WithPayments(null, "<m:CustomerNo>1001</m:CustomerNo><m:DocType>RECEIPT</m:DocType><m:Price>10</m:Price>", ReceiptTests.Cheque));
            Assert.Throws<DocumentException>(() => receipt.CreatePayments(refused));
        }

        [Fact]
        public void EachRequestKeepsItsOwnTotals()
        {
            // This order's totals are computed while it is read on this thread. A second request
            // is then read on another thread before this one is written.
            var order = Request<Document.Doc.Document>(Order(Line("A100", 1, 10, 10), 10));
            var other = new System.Threading.Thread(() => Request<Document.Doc.Document>(Order(Line("B200", 1, 25, 25), 25)));
            other.Start();
            other.Join();
            int number = DocumentAction.Create(order);
            // TotalMaam 1.7 is 17% of this order's 10, not of the other thread's 25, so the other
            // read did not overwrite these totals.
            Assert.Equal(1.7, Scalar($"SELECT TotalMaam FROM MainMismah WHERE MismahIDNumber = 100 AND MismahNumber = {number}"));

            // ItemMustVat false is inserted before ItemName to keep alphabetical order. It takes
            // the line out of VAT, so Price stays 10.
            var exempt = Request<Document.Doc.Document>(Order(Line("A100", 1, 10, 10).Replace("<d:ItemName>", "<d:ItemMustVat>false</d:ItemMustVat><d:ItemName>"), 10));
            Assert.Equal(10, exempt.Main.Price);
            // With no discount in the XML, DiscountPercent stays null.
            Assert.Null(exempt.Main.DiscountPercent);

            // With a null rate in Maam, reading any request fails. The finally block restores 17
            // so later tests keep their VAT.
            Sql(Ari, "UPDATE Maam SET MaamAhuz = NULL");
            try
            {
                Assert.ThrowsAny<Exception>(() => Request<Document.Doc.Document>(Order(Line("A100", 1, 10, 10), 10)));
            }
            finally
            {
                Sql(Ari, "UPDATE Maam SET MaamAhuz = 17");
            }
        }
    }
}
