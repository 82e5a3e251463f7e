/*
 * Exercises DalApi's account and helper calls against the data folder and signed-in user that
 * HostTest prepares. The calls covered are password checks, filling a customer from its card, the
 * per-user year, the server region check, log output, polling waits and document type names. Each
 * test inherits HostTest's constructor, so it starts on he-IL culture with tester signed in. The
 * tests that switch culture or user put it back themselves or rely on the next constructor.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using DalApi.Get;
using Xunit;

namespace DalApi.Tests
{
    public class AccessTests : HostTest
    {
        [Fact]
        public void CheckMatchesNameAndPassword()
        {
            // Both the name and the password must match a row seeded by HostTest's static
            // constructor, so a right password fails for an unknown name.
            Assert.True(CheckAccess.Check("tester", "secret"));
            Assert.False(CheckAccess.Check("tester", "wrong"));
            Assert.False(CheckAccess.Check("nobody", "secret"));
        }

        [Fact]
        public void CustomerIsFilledFromCard()
        {
            // Request reads this with DataContractSerializer, so the element namespace must be the
            // Get contract one. Every field but Number is expected to be filled from card 1001.
            var customer = Request<Customer>("<Customer xmlns=\"http://schemas.datacontract.org/2004/07/DalApi.Get\"><Number>1001</Number></Customer>");
            Assert.Equal("לקוח א", customer.Name);
            Assert.Equal("הרצל 1", customer.Street);
            Assert.Equal("תל אביב", customer.City);
            Assert.Equal("6100000", customer.ZipCode);
            Assert.Equal("03-5555555", customer.Phone);
            // A number with no card, here 0, leaves Name null instead of throwing.
            Assert.Null(Request<Customer>("<Customer xmlns=\"http://schemas.datacontract.org/2004/07/DalApi.Get\"><Number>0</Number></Customer>").Name);
        }

        [Fact]
        public void SetYearStoresTheYearOfTheSignedInUser()
        {
            // SetYear acts on the signed-in user, here switched to clerk; the next test's
            // constructor signs tester in again.
            SignIn("clerk");
            CheckAccess.SetYear(2025);
            Assert.Equal(2025, DB.GlobalSetting.Year);
            // Passing null falls back to the current calendar year.
            CheckAccess.SetYear(null);
            Assert.Equal(DateTime.Now.Year, DB.GlobalSetting.Year);
        }

        [Fact]
        public void CheckRegionNeedsAHebrewServer()
        {
            // This passes under the he-IL culture that HostTest sets.
            CheckAccess.CheckRegion();
            try
            {
                // Both the default and the current thread culture are set, so code reading either
                // sees en-US. The finally block restores both for the later tests.
                CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                var fault = Assert.Throws<FaultException>(() => CheckAccess.CheckRegion());
                Assert.Equal("The region on the server is incorrect", fault.Message);
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture = new CultureInfo("he-IL");
            }
        }

        [Fact]
        public void LogWritesToTheFileOfBinAppConfig()
        {
            // A fresh GUID makes each expected entry unique, since the log file keeps entries from
            // earlier tests and runs.
            string id = Guid.NewGuid().ToString();
            Log4NetGlobal.Log.Info("info " + id);
            Log4NetGlobal.Log.Error("error " + id, new InvalidOperationException("broken " + id));
            Log4NetGlobal.Log.Fatal("fatal " + id, new Exception());
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "DalApi.log");
            // FileShare.ReadWrite lets the file open while the logger may still hold it for
            // writing.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string text = reader.ReadToEnd();
                Assert.Contains("INFO info " + id, text);
                Assert.Contains("ERROR error " + id, text);
                Assert.Contains("broken " + id, text);
                Assert.Contains("FATAL fatal " + id, text);
            }
            // GetCurrentMethod is expected to give the calling test's namespace, class and method
            // name.
            Assert.Equal("DalApi.Tests.AccessTests.LogWritesToTheFileOfBinAppConfig", Log4NetGlobal.Log.GetCurrentMethod());
        }

        [Fact]
        public async Task WaitUntilAndWaitWhileReturnWhenTheConditionTurns()
        {
            bool done = false;
            // The task is created while the flag is still false, so it can only finish by checking
            // the condition again after the flag flips.
            var wait = TaskEx.WaitUntil(() => done, 5, 5000);
            done = true;
            await wait;
            await TaskEx.WaitWhile(() => !done, 5, 5000);
            // With the last argument cut to 50, a condition that never turns ends in
            // TimeoutException, for both the until and the while form.
            await Assert.ThrowsAsync<TimeoutException>(() => TaskEx.WaitUntil(() => false, 5, 50));
            await Assert.ThrowsAsync<TimeoutException>(() => TaskEx.WaitWhile(() => true, 5, 50));
        }

        [Fact]
        public void DocTypeStrNamesTheTypes()
        {
            Assert.Equal("הזמנה", Document.Main.DocTypeStr.ConvertToDocTypeStr(DocTypeEnum.ORDER).Value);
            Assert.Equal("חשבונית מס/קבלה", Document.Main.DocTypeStr.ConvertToDocTypeStr(DocTypeEnum.TAX_RECEIPT_INVOICE).Value);
            // A type with no name in the table gives a null Value rather than an exception.
            Assert.Null(Document.Main.DocTypeStr.ConvertToDocTypeStr(DocTypeEnum.TAX_CREDIT_INVOICE).Value);
            // RETURN resolves to the same entry as key 210 of DocTypeDic.
            Assert.Equal(Document.Main.DocTypeStr.DocTypeDic[210], Document.Main.DocTypeStr.ConvertToDocTypeStr(DocTypeEnum.RETURN).Value);
            Assert.Equal("תעודת משלוח", Document.Main.DocTypeStr.DocTypeDic[200]);
        }
    }
}
