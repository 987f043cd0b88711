/*
 * Checks that CollectionStringConverter joins a list's items with ", " and how it renders null and
 * a value that is not a collection.
 */
using System.Collections.Generic;
using System.Globalization;
using Velletra.Base.Collections;
using Xunit;

namespace Velletra.Base.Tests.Collections
{
    public class CollectionStringConverterTests
    {
        [Fact]
        public void ListConvertsToCommaSeparatedText()
        {
            var converter = new CollectionStringConverter();
            Assert.True(converter.CanConvertTo(null, typeof(string)));
            Assert.Equal("1, 2, 3", converter.ConvertTo(null, CultureInfo.InvariantCulture, new List<int> { 1, 2, 3 }, typeof(string)));
            Assert.Equal("<null>", converter.ConvertTo(null, CultureInfo.InvariantCulture, null, typeof(string)));
            // A plain int is not a collection and converts to empty text, while null gives
            // "<null>".
            Assert.Equal("", converter.ConvertTo(null, CultureInfo.InvariantCulture, 5, typeof(string)));
        }
    }
}
