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
            Assert.True(CheckAccess.Check("tester", "secret"));
            Assert.False(CheckAccess.Check("tester", "wrong"));
            Assert.False(CheckAccess.Check("nobody", "secret"));
        }

        [Fact]
        public void CustomerIsFilledFromCard()
        {
            var customer = Request<Customer>("<Customer xmlns=\"http://schemas.datacontract.org/2004/07/DalApi.Get\"><Number>1001</Number></Customer>");
            Assert.Equal("לקוח א", customer.Name);
            Assert.Equal("הרצל 1", customer.Street);
            Assert.Equal("תל אביב", customer.City);
            Assert.Equal("6100000", customer.ZipCode);
            Assert.Equal("03-5555555", customer.Phone);
            Assert.Null(Request<Customer>("<Customer xmlns=\"http://schemas.datacontract.org/2004/07/DalApi.Get\"><Number>0</Number></Customer>").Name);
        }
    }
}
