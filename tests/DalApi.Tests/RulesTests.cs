/*
 * Checks attribute-driven defaults and existence rules against the host's test database.
 * FillByDefualtAttribute fills each null property from the first source that yields a value: a
 * database lookup, then a custom value, then DefaultValue. It also cuts ItemNo to 12 characters
 * and swaps Hebrew gershayim and geresh for a double quote and a backtick. CheckExist validates a
 * value by searching a table with an optional extra condition.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using DalApi.Att;
using Xunit;

namespace DalApi.Tests
{
    public class RulesTests : HostTest
    {
        public class Sample
        {
            [DefaultValueDB("Card", "CardName", "CardNumber=@No"), CustomDefaultValue("@User"), DefaultValue("fallback")]
            public string Name { get; set; }

            [CustomDefaultValue("@WareHouse"), DefaultValue(5)]
            public int? Store { get; set; }

            [DefaultValue("default")]
            public string Given { get; set; }

            public string ItemNo { get; set; }

            public string Remark { get; set; }
        }

        [Fact]
        public void DefaultsComeFromTheDatabaseThenTheCustomValueOnlyWhereNull()
        {
            var found = new Sample() { Given = "given", ItemNo = "ABCDEFGHIJKLMNOP", Remark = "א״ב ג׳" };
            // Card 1001 exists, so Name comes from its CardName. Given already holds a value and
            // is kept.
            found.FillByDefualtAttribute(new Dictionary<string, object>() { { "@No", 1001 } });
            Assert.Equal("לקוח א", found.Name);
            Assert.Equal(1, found.Store);
            Assert.Equal("given", found.Given);
            Assert.Equal("ABCDEFGHIJKL", found.ItemNo);
            Assert.Equal("א\"ב ג`", found.Remark);

            var missing = new Sample();
            // Card 9999 is not found, so Name falls through to @User.
            missing.FillByDefualtAttribute(new Dictionary<string, object>() { { "@No", 9999 } });
            Assert.Equal("tester", missing.Name);
            Assert.Equal("default", missing.Given);
        }

        [Fact]
        public void DefaultValueDBGivesNullForDBNull()
        {
            var attr = new DefaultValueDBAttribute("ShivukIndex", "Loazi", "CardNumber = @ItemNo");
            // A DBNull column yields null rather than DBNull.
            Assert.Null(attr.GetValue(new Dictionary<string, object>() { { "@ItemNo", "A100" } }));
            Assert.Equal(10.0, new DefaultValueDBAttribute("ShivukIndex", "SelCash", "CardNumber = @ItemNo").GetValue(new Dictionary<string, object>() { { "@ItemNo", "A100" } }));
            // The Params variant returns its fourth argument when the column is null.
            Assert.Equal("none", new DefaultValueDBParamsAttribute("ShivukIndex", "Loazi", "CardNumber = @ItemNo", "none").GetValue(new Dictionary<string, object>() { { "@ItemNo", "A100" } }));
        }

        [Fact]
        public void CheckExistSearchesTheTableWithItsWhere()
        {
            var context = new ValidationContext(new object()) { MemberName = "CustomerNo" };
            var attr = new CheckExistAttribute("Card", "CardNumber", 0);
            // 0 matches the default passed to the attribute and passes without a lookup while
            // IgnoreDefault stays on. Turning it off makes 0 fail.
            Assert.Equal(ValidationResult.Success, attr.CheckIsValid(0, context));
            Assert.Equal(ValidationResult.Success, attr.CheckIsValid(1001, context));
            Assert.NotEqual(ValidationResult.Success, attr.CheckIsValid(5555, context));
            attr.IgnoreDefault = false;
            Assert.NotEqual(ValidationResult.Success, attr.CheckIsValid(0, context));

            // The extra clause is appended to the search, and the last argument replaces the error
            // message.
            var bank = new CheckExistAttribute("Card", "CardNumber", 0, "AND SugID='ב'", "not a bank");
            Assert.Equal(ValidationResult.Success, bank.CheckIsValid(12, context));
            Assert.Contains("not a bank", bank.CheckIsValid(1001, context).ErrorMessage);
            Assert.NotEqual(ValidationResult.Success, new CheckExistAttribute("Card", "CardNumber", "none").CheckIsValid(1001, context));
        }
    }
}
