/*
 * Covers item cards, customer price lists, item images, inventory totals, round formats, PDFs and
 * list validation. Each is read or built as the web service would and checked against what DalApi
 * stores and selects. NewItem and NewPrice write ItemsIndex and PriceList requests in the Get
 * contract namespace, with elements in alphabetical order. Reading a request already queries the
 * database, trimming the item number, copying an old item's price or resolving a barcode. For that
 * reason several checks come right after Request, before Add.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DalApi.Att;
using DalApi.Document.Details;
using DalApi.Get;
using Xunit;
using static DalApi.Tests.DocumentTests;

namespace DalApi.Tests
{
    public class ItemTests : HostTest
    {
        /// <summary>
        /// The default namespace for the Get contract elements, placed inside each opening tag.
        /// </summary>
        const string Get = "xmlns=\"http://schemas.datacontract.org/2004/07/DalApi.Get\"";

        /// <summary>
        /// When oldItemNo is given, the request renumbers that existing item to itemNo.
        /// </summary>
        static ItemsIndex NewItem(string itemNo, string barcode, string oldItemNo = null)
        {
            return Request<ItemsIndex>($"<ItemsIndex {Get}><Barcode>{barcode}</Barcode><ItemGroup1>1</ItemGroup1><ItemName>New item</ItemName>" +
                $"<ItemNo>{itemNo}</ItemNo>{(oldItemNo == null ? "" : $"<OldItemNo>{oldItemNo}</OldItemNo>")}<SalePrice>12.5</SalePrice></ItemsIndex>");
        }

        static PriceList NewPrice(string itemNo, double percent, double price = 0, bool isNew = true)
        {
            // IsNew is lowered because XML booleans are written true or false.
            return Request<PriceList>($"<PriceList {Get}><CustomerNo>1001</CustomerNo><CustomerPercent>{percent}</CustomerPercent><CustomerPrice>{price}</CustomerPrice>" +
                $"<IsNew>{isNew.ToString().ToLower()}</IsNew><ItemNo>{itemNo}</ItemNo></PriceList>");
        }

        [Fact]
        public void AddAnItemAndRenumberIt()
        {
            // The 16-character item number is cut to its first 12 characters while reading.
            var item = NewItem("NEW1234567890XYZ", "1111111111111");
            Assert.Equal("NEW123456789", item.ItemNo);
            Assert.Empty(Errors(item));
            Assert.Equal("NEW123456789", item.Add());
            var added = ItemsIndex.SelectItem("NEW123456789").Single();
            Assert.Equal("New item", added.ItemName);
            Assert.Equal("1111111111111", added.Barcode);
            Assert.Equal(12.5, added.SalePrice);
            // InventoryUpdate is stored as true although the request does not set it.
            Assert.True(added.InventoryUpdate);
            Assert.Contains("NEW123456789", ItemsIndex.Select(DateTime.Today).Select(i => i.ItemNo));

            // A duplicate item number and a duplicate barcode each give one message.
            Assert.Contains("An identical ItemNo already exists", Errors(NewItem("A100", "2222222222222")).Single());
            Assert.Contains("An identical Barcode already exists", Errors(NewItem("NEW2", "1111111111111")).Single());

            // Reading a renumber request copies the old item's sale price 12.5 into OldIndexCash
            // under the new number, before validation or Add.
            var renumber = NewItem("NEW2", "3333333333333", "NEW123456789");
            Assert.Equal(12.5, Scalar("SELECT SelCash FROM OldIndexCash WHERE CardNumber = 'NEW2'"));
            Assert.Empty(Errors(renumber));
            // Add moves the card: NEW2 exists afterwards and NEW123456789 no longer does.
            Assert.Equal("NEW2", renumber.Add());
            Assert.Single(ItemsIndex.SelectItem("NEW2"));
            Assert.Empty(ItemsIndex.SelectItem("NEW123456789"));
            // An OldItemNo with no card fails, while OLD1, inserted with no barcode, passes.
            Assert.Contains("OldItemNo does not exist", Errors(NewItem("NEW3", "4444444444444", "NOSUCH")).Single());
            Sql(Ari, "INSERT INTO ShivukIndex (CardNumber, CardName) VALUES ('OLD1', 'No barcode')");
            Assert.Empty(Errors(NewItem("NEW4", "5555555555555", "OLD1")));
        }

        [Fact]
        public void ItemsOfThePriceListWithTheirCustomFields()
        {
            // Exactly one item is selected by price list from 2020-01-01: A100, with sale price
            // 9.5 and its custom field values in order.
            var item = ItemsIndex.SelectByPriceList(new DateTime(2020, 1, 1)).Single();
            Assert.Equal("A100", item.ItemNo);
            Assert.Equal(9.5, item.SalePrice);
            Assert.Equal(new object[] { true, true, 4.0, 1 }, new object[] { item.Active, item.InventoryUpdate, item.BuyPrice, item.ItemGroup1 });
            Assert.Equal(new[] { "red", "large" }, item.CustomFields);
            // A date from tomorrow lists no items.
            Assert.Empty(ItemsIndex.Select(DateTime.Today.AddDays(1)));
        }

        [Fact]
        public void CustomerPriceList()
        {
            // A percent of 150 is lowered to 100 while reading, and CurrencyNo defaults to 1.
            var first = NewPrice("A100", 150);
            Assert.Equal(1, first.CurrencyNo);
            Assert.Equal(100, first.CustomerPercent);
            Assert.Empty(Errors(first));
            Assert.True(first.Add());

            // A second price for the same item and customer is read with IsNew false, so Add
            // updates the row, and listing then shows 20.
            var again = NewPrice("A100", 20);
            Assert.Empty(Errors(again));
            Assert.False(again.IsNew);
            Assert.True(again.Add());
            Assert.Empty(Errors(NewPrice("A100", 20, isNew: false)));
            var listed = PriceList.Select(new DateTime(2020, 1, 1)).Single(p => p.ItemNo == "A100");
            Assert.Equal(20, listed.CustomerPercent);
            Assert.Equal(1001, listed.CustomerNo);

            // The 13-digit barcode resolves to A100 and the 12-digit one to B200; the latter
            // leaves CurrencyNo null.
            var byBarcode = NewPrice("7290000000011", 5);
            Assert.Empty(Errors(byBarcode));
            Assert.Equal("A100", byBarcode.ItemNo);
            Assert.False(byBarcode.IsNew);
            var byShortBarcode = NewPrice("729000000002", 0, 30);
            Assert.Empty(Errors(byShortBarcode));
            Assert.Equal("B200", byShortBarcode.ItemNo);
            Assert.Null(byShortBarcode.CurrencyNo);
            // A RegDateTime set after reading is stored as given.
            byShortBarcode.RegDateTime = new DateTime(Year, 3, 5);
            Assert.True(byShortBarcode.Add());
            Assert.Equal(new DateTime(Year, 3, 5), Scalar("SELECT RegDateTime FROM Mehiron WHERE CardNumber = 'B200'"));
            var update = NewPrice("B200", 0, 35);
            Assert.Empty(Errors(update));
            // With CurrencyNo cleared before Add, the update still changes MheirLak to 35.
            update.CurrencyNo = null;
            Assert.True(update.Add());
            Assert.Equal(35.0, Scalar("SELECT MheirLak FROM Mehiron WHERE CardNumber = 'B200'"));
            // The messages are joined because this request may give more than one.
            Assert.Contains("This PriceList already exists", string.Join(",", Errors(NewPrice("C1", 5, isNew: false))));
            Assert.Contains("ItemNo not valid, Item does not exist", Errors(NewPrice("NOSUCH", 5)));
            // Zero percent with zero price counts as no value.
            Assert.Contains("CustomerPercent or CustomerPrice must have a value", Errors(NewPrice("C2", 0)));
        }

        [Fact]
        public void ImagesOfAnItemAsJpeg()
        {
            // Images are read from indexPic under the company's year folder, and the file name
            // 1-A100.png ties the file to A100.
            string folder = $"{Data}/Company1/{Year}/indexPic";
            Directory.CreateDirectory(folder);
            using (var bitmap = new Bitmap(4, 4))
                bitmap.Save(folder + "/1-A100.png", ImageFormat.Png);
            var image = Images.Select("A100").Single();
            Assert.Equal(".png", image.Extension);
            // The PNG comes back re-encoded as JPEG, seen from its leading FF D8 bytes, while
            // Extension still reports .png.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, image.ByteImg.Take(2));
            Assert.Empty(Images.Select("B200"));
            Assert.Equal("A100", Images.Select(new DateTime(2020, 1, 1)).Single().ItemNo);
        }

        [Fact]
        public void InventorySumsTheLinesPerItemAndWarehouse()
        {
            // RETURN adds 5 in and SHIPPING takes 3 out. The ORDER's 2 appears as
            // FutureInventoryOut only in the call with two true arguments.
            Create(Order(Line("INV1", 5, 2, 10), 10, "RETURN"));
            Create(Order(Line("INV1", 3, 2, 6), 6, "SHIPPING"));
            Create(Order(Line("INV1", 2, 2, 4), 4));
            var stock = Inventory.Select(itemNo: "INV1").Single();
            Assert.Equal(new object[] { 1, "ק\"ג", 5.0, 3.0, 0.0 }, new object[] { stock.Warehouse, stock.MeasureUnit, stock.InventoryIn, stock.InventoryOut, stock.FutureInventoryOut });
            Assert.Equal(2.0, Inventory.Select(true, true, 1, "INV1").Single().FutureInventoryOut);
            // Warehouse 2 holds no INV1 lines, and T300 gives no rows even with both flags set.
            Assert.Empty(Inventory.Select(warehouse: 2, itemNo: "INV1"));
            Assert.Empty(Inventory.Select(true, true, 0, "T300"));
        }

        [Fact]
        public void RoundFormatsOfADocumentType()
        {
            var round = Round.Select(100).Single();
            Assert.Equal("הזמנה", round.DocumentName);
            Assert.Equal("1.00", round.AmountFormat);
            Assert.Equal("1.00", round.SumFormat);
            Assert.True(round.DocFormat);
        }

        [Fact]
        public void PdfOfADocument()
        {
            Directory.CreateDirectory($"{Data}/Company1/{Year}");
            // Pdf.Select reads <DocNo>.pdf from the company's year folder. A missing file gives a
            // null BytePdf rather than an exception.
            File.WriteAllText($"{Data}/Company1/{Year}/77.pdf", "%PDF-1.4 test");
            var pdf = Pdf.Select(DateTime.Today, "77");
            Assert.Equal("77", pdf.DocNo);
            Assert.Equal("%PDF-1.4 test", System.Text.Encoding.ASCII.GetString(pdf.BytePdf));
            Assert.Null(Pdf.Select(DateTime.Today, "78").BytePdf);
        }

        public class Basket
        {
            /// <summary>
            /// ValidateList makes Validator check each element of the list.
            /// </summary>
            [ValidateList]
            public List<Item> Items { get; set; }
        }

        [Fact]
        public void AListIsValidWhenEachItemIs()
        {
            var valid = new Basket() { Items = new List<Item>() { new Item() { Number = "A100", Name = "Widget" } } };
            Assert.Empty(Errors(valid));
            // The null at index 0 and the valid item at index 2 give no error. Only B200 without a
            // Name, at index 1, does, and the single message names that index.
            var invalid = new Basket() { Items = new List<Item>() { null, new Item() { Number = "B200" }, new Item() { Number = "A100", Name = "Widget" } } };
            var error = Errors(invalid).Single();
            Assert.Contains("[1]", error);
            Assert.DoesNotContain("[0]", error);
            Assert.DoesNotContain("[2]", error);
        }
    }
}
