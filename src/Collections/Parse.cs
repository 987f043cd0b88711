/*
 * String parsing helpers: nullable-returning wrappers over the framework TryParse methods, and
 * splitters that cut text on a separator while keeping parenthesized, braced or bracketed groups
 * intact. The two group-aware splitters share one scheme: IndexOfOrEnd turns a missing character
 * into the string length, a separator found before any opening mark ends an entry, and an opening
 * mark found first is skipped past by counting until its group balances. SplitArgs applies a
 * similar count to a call written as name(args).
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velletra.Base.Collections
{
    public static class Parse
    {
        public static Version ParseVersion(this string s)
        {
            //sanitize version input (from git tag)
            if (String.IsNullOrWhiteSpace(s))
                return null;

            // Anything from the first dash on is dropped, so '1.2.3-beta' parses as 1.2.3.
            var indexOfDash = s.IndexOf('-');
            if (indexOfDash >= 0)
                s = s.Substring(0, indexOfDash);

            Version version;
            // Version.TryParse needs two to four numeric components, so '7' alone yields null.
            if (Version.TryParse(s, out version))
                return version;

            return null;
        }

        public static bool TryParseVersion(this string s, out Version v)
        {
            // Reuses ParseVersion, so blank text or a failed parse both give false with v null.
            v = ParseVersion(s);
            return v != null;
        }

        public static int? ParseInt(this string s)
        {
            // Null returns null up front; empty or non-numeric text returns null through the
            // failed TryParse.
            if (s == null) return null;

            int r;
            if(int.TryParse(s, out r))
            {
                return r;
            }

            return null;
        }

        public static long? ParseLong(this string s)
        {
            if (s == null) return null;

            long r;
            if(long.TryParse(s, out r))
            {
                return r;
            }

            return null;
        }

        public static float? ParseSingle(this string s)
        {
            if (s == null) return null;

            // float.TryParse without a culture argument uses the current culture, so the decimal
            // separator depends on the running thread.
            float r;
            if(float.TryParse(s, out r))
            {
                return r;
            }

            return null;
        }

        public static float? ParseSingleFinite(this string s)
        {
            if (s == null) return null;

            float r;
            if (float.TryParse(s, out r))
            {
                // Text that parses but gives an infinity or NaN returns null here, unlike
                // ParseSingle.
                if(float.IsInfinity(r) || float.IsNaN(r))
                    return null;
                return r;
            }

            return null;
        }

        public static T? ParseEnum<T>(this string s) where T : struct
        {
            if (String.IsNullOrWhiteSpace(s)) return null;

            // Enum.TryParse also accepts numeric text, so '7' parses even when no member has that
            // value.
            T r;
            //make case insensitive, it's confusing for customers if we don't
            if(Enum.TryParse<T>(s, true, out r))
            {
                return r;
            }

            return null;
        }

        public static List<string> SplitCommaAndSemiSeparated(string effects)
        {
            // Empty semicolon pieces are dropped, but each piece is then split on commas outside
            // parentheses, where empty entries are kept: 'a,;b' gives 'a', '' and 'b'.
            return effects.Split(new [] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .SelectMany(s => SplitCommaSeparated(s)).ToList();
        }

        public static List<string> SplitCommaSeparated(string effects)
        {
            return SplitSeparatedAroundParenthesis(effects, ',');
        }

        public static List<string> SplitSeparatedAroundParenthesis(string effects, char splitter)
        {
            var stack = new List<string>();

            // Example with ',': 'a(b,c),d' gives 'a(b,c)' and 'd'; the comma inside the group is
            // skipped because start moves past the closing parenthesis while str still holds the
            // whole entry.
            var str = effects;
            var start = 0;
            while (true)
            {
                // start only limits the search; each entry is cut from index 0 of str, so group
                // text ahead of start stays in the entry.
                var firstComma = str.IndexOfOrEnd(splitter, start);
                var firstParenthesis = str.IndexOfOrEnd('(', start);


                //If neither is found, the rest is the last entry
                if (firstComma == firstParenthesis)
                {
                    // Empty input yields one empty entry, and a trailing separator yields a final
                    // empty entry: 'a,' gives 'a' and ''.
                    stack.Add(str);
                    return stack;
                }

                //If the splitter comes first, split there and continue with the rest
                if (firstComma < firstParenthesis)
                {
                    stack.Add(str.Substring(0, firstComma));
                    str = str.Substring(firstComma + 1);

                    start = 0;
                }
                else
                {
                    //we need to continue until the balances are restored..
                    var numberOpen = 1;
                    var startIndex = firstParenthesis + 1;
                    // numberOpen counts unclosed '(' from firstParenthesis; nested groups such as
                    // 'f(g(x)),y' raise it to 2 and back before the outer group ends.
                    while (numberOpen > 0)
                    {
                        if (startIndex > str.Length)
                            return stack;

                        var nextParenOpen = str.IndexOfOrEnd('(', startIndex);
                        var nextParenClosed = str.IndexOfOrEnd(')', startIndex);

                        //If the paren close is the end of the string, we have a mismatch paren.  Throw
                        if (nextParenClosed == str.Length)
                            throw new FormatException("Mismatched Parenthesis in '" + str + "'.");

                        //If we find a closing parenthesis before an opening one.
                        if (nextParenClosed < nextParenOpen)
                        {
                            numberOpen--;
                            startIndex = nextParenClosed + 1;
                            continue;
                        }


                        //If we find an open parenthesis before a close, we have to go through another cycle of parsing until those close
                        numberOpen++;                        
                        startIndex = nextParenOpen + 1;
                    }

                    // Scanning resumes just past the balancing ')', so a later separator still
                    // ends the entry.
                    start = startIndex;
                }
            }
        }

        //Splits on the splitter, keeping braced sections together
        public static List<string> SplitSeparatedAroundBraces(string effects, char splitter)
        {
            // Same scheme as SplitSeparatedAroundParenthesis with '{' and '}': 'x{a,b},y' split on
            // ',' gives 'x{a,b}' and 'y', and an unclosed '{' throws FormatException.
            var stack = new List<string>();

            var str = effects;
            var start = 0;
            while (true)
            {
                var firstComma = str.IndexOfOrEnd(splitter, start);
                var firstBrace = str.IndexOfOrEnd('{', start);


                //If neither is found, the rest is the last entry
                if (firstComma == firstBrace)
                {
                    stack.Add(str);
                    return stack;
                }

                //If the splitter comes first, split there and continue with the rest
                if (firstComma < firstBrace)
                {
                    stack.Add(str.Substring(0, firstComma));
                    str = str.Substring(firstComma + 1);

                    start = 0;
                }
                else
                {
                    //we need to continue until the balances are restored..
                    var numberOpen = 1;
                    var startIndex = firstBrace + 1;
                    while (numberOpen > 0)
                    {
                        if (startIndex > str.Length)
                            return stack;

                        var nextBraceOpen = str.IndexOfOrEnd('{', startIndex);
                        var nextBraceClosed = str.IndexOfOrEnd('}', startIndex);

                        //If the brace close is the end of the string, we have a mismatch brace.  Throw
                        if (nextBraceClosed == str.Length)
                            throw new FormatException("Mismatched Braces in '" + str + "'.");

                        //If we find a closing brace before an opening one.
                        if (nextBraceClosed < nextBraceOpen)
                        {
                            numberOpen--;
                            startIndex = nextBraceClosed + 1;
                            continue;
                        }


                        //If we find an open brace before a close, we have to go through another cycle of parsing until those close
                        numberOpen++;
                        startIndex = nextBraceOpen + 1;                        
                    }

                    start = startIndex;
                }
            }
        }

        public static Tuple<string, string> SplitArrayAccessor(string sin)
        {
            // Example: ' arr[3] ' trims to 'arr[3]' and gives ('arr', '3'); splitting is at the
            // first '[', so 'a[b][c]' gives ('a', 'b][c'). Blank text, text not ending in ']' or
            // text without '[' return null.
            var s = sin.Trim();
            if (string.IsNullOrWhiteSpace(s))
                return null;

            if(!s.EndsWith("]"))
                return null;

            if (!TrySplitAcross(s, "[", out var left, out var right))
                return null;

            return Tuple.Create(left, right.Substring(0, right.Length - 1));
        }

        public static int IndexOfOrEnd(this string s, char c)
        {
            // Returning the length for a missing character lets callers compare positions
            // directly: a missing mark sorts after every real one, and two marks tie only when
            // both are missing.
            var r = s.IndexOf(c);
            if (r == -1)
                return s.Length;

            return r;
        }
        public static int IndexOfOrEnd(this string s, char c, int startind)
        {
            var r = s.IndexOf(c, startind);
            if (r == -1)
                return s.Length;

            return r;
        }

        public static string[] SplitArgs(string call)
        {
            string func;
            return SplitArgs(call, out func);
        }
        public static string[] SplitArgs(string call, out string func)
        {
            //Find the parens..
            int lparen = call.IndexOf('(');
            // The first '(' and the last ')' bound the argument text, so anything after the final
            // ')' is ignored and func is everything before the first '('.
            int rparen = call.LastIndexOf(')');

            if (lparen == -1) throw new FormatException("SplitArgs: No left parenthesis found");
            if (rparen == -1) throw new FormatException("SplitArgs: No right parenthesis found");

            func = call.Substring(0, lparen);

            var innards = call.Substring(lparen + 1, rparen - lparen - 1);

            var args = new List<string>();

            // Example: 'f(a, g(b,c), d)' gives func 'f' and args 'a', 'g(b,c)', 'd'; 'f()' gives
            // an empty array, and a trailing comma as in 'f(a,)' adds no empty argument.
            while (innards.Length > 0)
            {
                //Properly handle nesting
                var comma = innards.IndexOf(',');
                var innerParen = innards.IndexOf('(');

                // With no comma left the remainder is the last argument, even if it holds
                // parentheses.
                if(comma == -1)
                {
                    args.Add(innards.Trim());
                    break;
                }
                else if (innerParen == -1)
                {
                    args.Add(innards.Substring(0, comma).Trim());
                    innards = innards.Substring(comma + 1);
                }
                else
                {
                    //Find the first of either
                    if (comma < innerParen)
                    {
                        args.Add(innards.Substring(0, comma).Trim());
                        innards = innards.Substring(comma + 1);
                    }
                    else
                    {
                        //Inner paren occurs before the comma.  Therefore, we need to gather till the next close before
                        //the innards will get handled another time..
                        var startSearchIndex = innerParen + 1;
                        var parenCount = 1;

                        // parenCount tracks depth from innerParen; the loop ends just past the ')'
                        // that closes it, and a missing ')' throws FormatException.
                        while(parenCount > 0)
                        {
                            //if there isnt a right paren, the whole system is hosed.  Lets bail
                            var nextParenClose = innards.IndexOf(')', startSearchIndex);
                            var nextParenOpen = innards.IndexOf('(', startSearchIndex);

                            if (nextParenClose == -1)
                                throw new FormatException("Imbalanced parenthesis in args parsing.");

                            if (nextParenOpen == -1 || nextParenOpen > nextParenClose)
                            {
                                startSearchIndex = nextParenClose + 1;
                                parenCount--;
                            }
                            else if(nextParenOpen < nextParenClose)
                            {
                                startSearchIndex = nextParenOpen + 1;
                                parenCount++;
                            }
                        }

                        // The next comma after the balanced group ends this argument; if there is
                        // none, the rest of innards is the final argument.
                        var nextComma = innards.IndexOf(',', startSearchIndex);

                        if(nextComma == -1)
                        {
                            args.Add(innards.Trim());
                            break;
                        }
                        else
                        {
                            args.Add(innards.Substring(0, nextComma).Trim());
                            innards = innards.Substring(nextComma + 1);
                        }
                    }
                }
            }

            return args.ToArray();
        }

        public static string ParseBraceArgs(string el, out string[] braced)
        {
            //Find the brackets..
            int lbrace = el.IndexOf('[');
            // Square brackets are used here: 'name[a, b c]' returns 'name' with braced 'a', 'b',
            // 'c', since spaces and commas both separate and empties are dropped. Without both
            // brackets the trimmed input is returned with an empty array; text after the last ']'
            // is dropped.
            int rbrace = el.LastIndexOf(']');

            if (lbrace == -1 || rbrace == -1)
            {
                braced = new string[] { };
                return el.Trim();
            }

            var innards = el.Substring(lbrace + 1, rbrace - lbrace - 1);
            braced = innards.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

            return el.Substring(0, lbrace).Trim();
        }

        public static bool TrySplitAcross(string input, string splitAcross, out string left, out string right)
        {
            left = ""; right = "";
            // Splits at the first occurrence and drops the separator; on failure both outputs are
            // empty strings, not null.
            var splitter = input.IndexOf(splitAcross);
            if (splitter == -1)
                return false;

            left = input.Substring(0, splitter);
            right = input.Substring(splitter + splitAcross.Length);

            return true;
        }


        public static bool TrySplitAcrossLast(string input, string splitAcross, out string left, out string right)
        {
            left = ""; right = "";
            // Uses the last occurrence: 'a.b.c' across '.' gives 'a.b' and 'c'.
            var splitter = input.LastIndexOf(splitAcross);
            if (splitter == -1)
                return false;

            left = input.Substring(0, splitter);
            right = input.Substring(splitter + splitAcross.Length);

            return true;
        }

        //If there isnt a split, give the whole string, with an empty right side
        public static void SplitAcrossAllowNoRight(string input, string splitAcross, out string left, out string right)
        {
            left = ""; right = "";
            var splitter = input.IndexOf(splitAcross);
            if (splitter == -1)
            {
                left = input;
                right = "";
                return;
            }

            // A multi-character separator is removed whole: 'k==v' across '==' gives left 'k' and
            // right 'v'.
            left = input.Substring(0, splitter);
            right = input.Substring(splitter + splitAcross.Length);
        }

    }
}
