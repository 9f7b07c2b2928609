/*
 * These tests cover the string extensions GetLines, TokenList and RTrim, Util.CoerceValue,
 * PropertiesCollection and the PropertiesContractResolver for Json.NET. Each test runs on literal
 * inputs, without a model run.
 */
using System;
using Newtonsoft.Json;
using TeltaLix.Common.JsonDotNet.CustomContractResolvers;
using TeltaLix.Extensions;
using TeltaLix.Utils;
using Xunit;

namespace TeltaLix.Tests
{
    public class TextAndValueTests
    {
        [Fact]
        public void GetLinesDropsTrailingNewlinesAndPadsOrTruncates()
        {
            // CRLF and LF both end a line, and trailing empty lines are dropped. A count pads with
            // empty strings or cuts the list short, and null gives no lines.
            Assert.Equal(new[] { "a", "b" }, "a\r\nb\n\n".GetLines());
            Assert.Equal(new[] { "line1", "line2", "", "" }, "line1\nline2".GetLines(4));
            Assert.Equal(new[] { "line1" }, "line1\nline2".GetLines(1));
            Assert.Empty(((string)null).GetLines());
        }

        [Fact]
        public void TokenListSkipsEmptyTokensBeforePadding()
        {
            // Empty tokens are kept unless the third argument is true. Padding comes after that
            // skip, so "a,,b" becomes a, b and one padded empty string.
            Assert.Equal(new[] { "a", "", "b" }, "a,,b".TokenList(","));
            Assert.Equal(new[] { "a", "b", "" }, "a,,b".TokenList(",", 3, true));
            // An empty input with a count of 2 still yields two empty strings.
            Assert.Equal(new[] { "", "" }, "".TokenList(",", 2));
            // A null separator splits "a.b" at the dot.
            Assert.Equal(new[] { "a", "b" }, "a.b".TokenList(null));
        }

        [Fact]
        public void RTrimRemovesWholeRepeatsFromTheEnd()
        {
            // Only whole copies of the suffix are removed: "xxx" loses one "xx" and keeps "x",
            // "abab" loses both "ab", and an empty suffix removes nothing.
            Assert.Equal("x", "xxx".RTrim("xx"));
            Assert.Equal("", "abab".RTrim("ab"));
            Assert.Equal("ba", "ba".RTrim(""));
        }

        [Fact]
        public void CoerceValueReadsBoolWordsNullableEmptyAndEnums()
        {
            // "ja" and "Yes" read as true; "no" and an empty string read as false.
            Assert.True(Util.CoerceValue<bool>(typeof(string), null, "ja"));
            Assert.True(Util.CoerceValue<bool>(typeof(string), null, "Yes"));
            Assert.False(Util.CoerceValue<bool>(typeof(string), null, "no"));
            Assert.False(Util.CoerceValue<bool>(typeof(string), null, ""));
            // An empty string becomes null for int? and 0 for int.
            Assert.Null(Util.CoerceValue(typeof(int?), typeof(string), null, ""));
            Assert.Equal(0, Util.CoerceValue<int>(typeof(string), null, ""));
            // Enums convert from their name and from their integer value.
            Assert.Equal(DayOfWeek.Monday, Util.CoerceValue<DayOfWeek>(typeof(string), null, "Monday"));
            Assert.Equal(DayOfWeek.Monday, Util.CoerceValue<DayOfWeek>(typeof(int), null, 1));
        }

        [Fact]
        public void PropertiesCollectionSplitsOnCommaSpaceAndTabIgnoringCase()
        {
            // Commas, spaces and tabs all separate, and runs of them count as one. The duplicate
            // "name" differs only in case and is not added.
            var properties = new PropertiesCollection("Name, Speed\tId  name");
            Assert.Equal(3, properties.Count);
            Assert.Contains("speed", properties);
            // Adding splits on the same separators and returns false when the name is already
            // present in any case.
            Assert.False(properties.Add("ID"));
            Assert.True(properties.Add("a b"));
            // ToString joins the names with commas in the order they were added.
            Assert.Equal("Name,Speed,Id,a,b", properties.ToString());
            Assert.Throws<ArgumentNullException>(() => new PropertiesCollection((string)null));
        }

        [Fact]
        public void ResolverKeepsOnlyTheNamedProperties()
        {
            var value = new { A = 1, B = 2, C = 3 };
            // The second argument lists properties to ignore; an empty one ignores none, and names
            // added to Properties later are also kept.
            var resolver = new PropertiesContractResolver("A", string.Empty);
            resolver.Properties.Add("C");
            Assert.Equal("{\"A\":1,\"C\":3}", JsonConvert.SerializeObject(value, new JsonSerializerSettings { ContractResolver = resolver }));

            // A property that is both kept and ignored is left out.
            var ignoring = new PropertiesContractResolver("A C", "C");
            Assert.Equal("{\"A\":1}", JsonConvert.SerializeObject(value, new JsonSerializerSettings { ContractResolver = ignoring }));
        }
    }
}
