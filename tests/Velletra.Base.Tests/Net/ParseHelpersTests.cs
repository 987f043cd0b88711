/*
 * Checks that query parsing folds keys to lowercase, keeps every value of a repeated key in order,
 * decodes percent escapes, skips pairs with no '=' and splits a pair only at its first '='.
 */
using System;
using Velletra.Base.Net;
using Xunit;

namespace Velletra.Base.Tests.Net
{
    public class ParseHelpersTests
    {
        [Fact]
        public void QueryStringGathersLowercaseKeys()
        {
            var q = ParseHelpers.ParseQueryString("?A=1&a=2&b=x%20y");
            Assert.Equal(new[] { "a", "b" }, q.Keys);
            Assert.Equal(new[] { "1", "2" }, q["a"]);
            Assert.Equal(new[] { "x y" }, q["b"]);

            // Pairs without '=' are skipped; the Uri form reads the query part.
            q = ParseHelpers.ParseQueryString(new Uri("http://localhost/p?flag&&k=v=w"));
            Assert.Equal(new[] { "k" }, q.Keys);
            Assert.Equal(new[] { "v=w" }, q["k"]);
        }
    }
}
