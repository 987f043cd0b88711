/*
 * Tests the Parse helpers on versions, separated lists, call arguments, enum names and array
 * accessors.
 */
using System;
using Velletra.Base.Collections;
using Xunit;

namespace Velletra.Base.Tests.Collections
{
    public class ParseTests
    {
        [Fact]
        public void ParsesVersionsListsArgsAndAccessors()
        {
            Assert.Equal(new Version(1, 2, 3), "1.2.3-beta".ParseVersion());
            Assert.Equal(new[] { "a", "b", "c(d,e)" }, Parse.SplitCommaAndSemiSeparated("a,b;c(d,e)"));
            // Only top-level commas split, so "g(b, c)" stays whole with its inner space, and the
            // name before the parenthesis comes out as func.
            Assert.Equal(new[] { "a", "g(b, c)", "d" }, Parse.SplitArgs("f(a, g(b, c), d)", out string func));
            Assert.Equal("f", func);
            Assert.Equal(DayOfWeek.Friday, "Friday".ParseEnum<DayOfWeek>());
            Assert.Equal(Tuple.Create("arr", "3"), Parse.SplitArrayAccessor("arr[3]"));
        }
    }
}
