/*
 * Exercises receipt documents end to end: payment XML fragments are wrapped into a full document
 * request, then parsed, validated, stored and read back as payment rows. WithPayments builds the
 * request around the Doc prefix imported from DocumentTests. TaxReceipt adds one item line and
 * matching main fields on top of it, so that each test varies only the payments, document type,
 * amount, customer or identity it cares about.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalApi.Document.Doc;
using DalApi.Document.Main;
using DalApi.Document.Receipts;
using Xunit;
using static DalApi.Tests.DocumentTests;

namespace DalApi.Tests
{
    public class ReceiptTests : HostTest
    {
        /// <summary>
        /// Without i:type a receipt parses as the plain base kind. Cash+Cheque+Credit sums to
        /// 3.4+10+10 = 23.4, which the tests pair with TaxReceipt's default amount 2, whose price
        /// before VAT is 20.
        /// </summary>
        public const string Cash = "<Receipt xmlns=\"\"><Sum>3.4</Sum></Receipt>";
        public const string Cheque = "<Receipt xmlns=\"\" i:type=\"Cheque\"><Sum>10</Sum><Bank>10</Bank><Branch>800</Branch><Number>55</Number></Receipt>";
        public const string Credit = "<Receipt xmlns=\"\" i:type=\"Credit\"><Sum>10</Sum><CreditNo>4580</CreditNo><SolekNo>7</SolekNo></Receipt>";

        public static string WithPayments(string lines, string main, string payments)
        {
            // A null lines argument omits the Details element entirely rather than writing an
            // empty one, which is how CreateAReceiptWithoutLines gets a document with no lines.
            return Doc + (lines == null ? "" : $"<Details>{lines}</Details>") + $"<Main>{main}</Main><Receipts>{payments}</Receipts></Document>";
        }

        /// <summary>
        /// amount sets both the line figures and PriceBeforeVat, so with the default 2 the line
        /// gets 2, 10 and 20 and PriceBeforeVat is 20. identity is raw XML placed between DocType
        /// and PriceBeforeVat.
        /// </summary>
        static string TaxReceipt(string payments, string type = "TAX_RECEIPT_INVOICE", double amount = 2, double customer = 1001, string identity = "")
        {
            return WithPayments(Line("A100", amount, 10, amount * 10),
                $"<m:CustomerNo>{customer}</m:CustomerNo><m:DocType>{type}</m:DocType>{identity}<m:PriceBeforeVat>{amount * 10}</m:PriceBeforeVat>", payments);
        }

        [Fact]
        public void CreateATaxReceiptInvoiceWithPayments()
        {
            var document = Request<Document.Doc.Document>(TaxReceipt(Cash + Cheque + Credit));
            Assert.IsType<ReceiptTax>(document.Main);
            // Only the cheque's 10 is counted when the sum is filtered by payment type.
            Assert.Equal(10, ((ReceiptTax)document.Main).GetSumByType(typeof(Cheque)));
            Assert.Empty(Errors(document));
            int number = DocumentAction.Create(document);
            Assert.True(number > 0);
            // Two rows come back with sums 10 and 10, so the 3.4 plain payment is not among the
            // rows Select returns.
            var lines = Receipt.Select(ReceiptDocTypeEnum.TAX_RECEIPT_INVOICE, number);
            Assert.Equal(new[] { "ש", "א" }, lines.Select(r => r.Type));
            Assert.Equal(new double?[] { 10, 10 }, lines.Select(r => r.Sum));

            var listed = new Document.Doc.Document();
            var none = new List<CustomFields>();
            // With empty custom-field lists, AddList puts the same Main instance and equal Details
            // onto the new document.
            document.Main.AddList(listed, document.Main, none, none, none, document.Details, none);
            Assert.Same(document.Main, listed.Main);
            Assert.Equal(document.Details, listed.Details);
        }

        [Fact]
        public void CreateAReceiptWithoutLines()
        {
            string eft = "<Receipt xmlns=\"\" i:type=\"EFT\"><Sum>5</Sum><Account>123</Account><Bank>12</Bank><Number>9</Number></Receipt>";
            // RECEIPT uses Price rather than PriceBeforeVat, and 15 equals cheque 10 plus EFT 5.
            var document = Request<Document.Doc.Document>(WithPayments(null, "<m:CustomerNo>1001</m:CustomerNo><m:DocType>RECEIPT</m:DocType><m:Price>15</m:Price>", Cheque + eft));
            Assert.Equal(typeof(ReceiptDoc), document.Main.GetType());
            Assert.Empty(Errors(document));
            int number = DocumentAction.Create(document);
            var lines = Receipt.Select(ReceiptDocTypeEnum.RECEIPT, number);
            Assert.Equal(new[] { "ש", "ה" }, lines.Select(r => r.Type));
            // Looks up the stored EFT row by its type letter and checks the bank name that was
            // written with it.
            Assert.Equal("בנק להעברות", Scalar($"SELECT BankName FROM ShekINF WHERE MismahSug = 2 AND MismahNumber = {number} AND ShuraType = 'ה'"));
        }

        [Fact]
        public void PaymentsTypeAndIdentityAreChecked()
        {
            // A cheque of 10 alone does not cover the 23.4 total.
            Assert.Contains("Sum payments is not match", Errors(Request<Document.Doc.Document>(TaxReceipt(Cheque))));
            // A TAX_INVOICE document type is rejected when payments are attached.
            Assert.Contains("Document Type Not Valid", Errors(Request<Document.Doc.Document>(TaxReceipt(Cash + Cheque + Credit, "TAX_INVOICE"))));
            // 7020 relates to the price 600*10 = 6000 as 23.4 relates to 20.
            string payment = "<Receipt xmlns=\"\"><Sum>7020</Sum></Receipt>";
            Assert.Contains("Main.IdentityCard is not valid", Errors(Request<Document.Doc.Document>(TaxReceipt(payment, amount: 600, customer: 2002, identity: "<m:IdentityCard>000000019</m:IdentityCard>"))));
            // The two identity numbers differ only in their last digit, and only the one ending in
            // 9 is reported.
            Assert.DoesNotContain("Main.IdentityCard is not valid", Errors(Request<Document.Doc.Document>(TaxReceipt(payment, amount: 600, customer: 2002, identity: "<m:IdentityCard>000000018</m:IdentityCard>"))));
        }

        [Fact]
        public void IdentityCardCheckDigit()
        {
            Assert.True(new ReceiptTax() { IdentityCard = "000000018" }.ValidateIdentityCard());
            // An 8-digit value is accepted as well as 9-digit ones.
            Assert.True(new ReceiptTax() { IdentityCard = "12345678" }.ValidateIdentityCard());
            Assert.True(new ReceiptTax() { IdentityCard = "999999999" }.ValidateIdentityCard());
            Assert.False(new ReceiptTax() { IdentityCard = "000000019" }.ValidateIdentityCard());
            Assert.False(new ReceiptTax() { IdentityCard = "000000000" }.ValidateIdentityCard());
        }

        [Fact]
        public void CreditPaymentsDefaultsAndSum()
        {
            // A credit payment with only a Sum receives defaults: one payment, FirstPay equal to
            // the Sum, GENERAL type, a company name and day 2 of the current month.
            var single = Request<Document.Doc.Document>(TaxReceipt(Credit)).Receipts.OfType<Credit>().Single();
            Assert.Equal(1, single.CountPay);
            Assert.Equal(10, single.FirstPay);
            Assert.Equal(TranTypeEnum.GENERAL, single.TransactionType);
            Assert.Equal("Isracard", single.SolekName);
            Assert.Equal(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 2), single.Date);

            // Giving ConstPay switches the type to PAYMENTS; 4 + (3-1)*3 = 10 matches the Sum, and
            // lowering FirstPay to 2 gives 8, which fails.
            var payments = Request<Document.Doc.Document>(TaxReceipt("<Receipt xmlns=\"\" i:type=\"Credit\"><Sum>10</Sum><ConstPay>3</ConstPay><CountPay>3</CountPay><FirstPay>4</FirstPay></Receipt>"));
            var credit = payments.Receipts.OfType<Credit>().Single();
            Assert.Equal(TranTypeEnum.PAYMENTS, credit.TransactionType);
            Assert.Empty(credit.Validate(null));
            credit.FirstPay = 2;
            Assert.Contains("Sum Payments Not Valid", credit.Validate(null).Select(r => r.ErrorMessage));
        }
    }
}
