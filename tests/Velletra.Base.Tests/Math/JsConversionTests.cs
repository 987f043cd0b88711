/*
 * Moves math values between C# and a Jint Engine through ToJs and the *_AutoJsConversions classes,
 * aliased as F2, F3, F4, C4 and Sp. JsIs reports whether a script value would convert, and FromJs
 * either converts it or throws FormatException. The tests check defaults for missing fields,
 * rejection of non-number fields and the handling of undefined.
 */
using System;
using Jint;
using Jint.Native;
using Velletra.Base.Math;
using Xunit;
using C4 = Velletra.Base.Math.Color4F_AutoJsConversions;
using F2 = Velletra.Base.Math.Float2_AutoJsConversions;
using F3 = Velletra.Base.Math.Float3_AutoJsConversions;
using F4 = Velletra.Base.Math.Float4_AutoJsConversions;
using Sp = Velletra.Base.Math.Sphere_AutoJsConversions;

namespace Velletra.Base.Tests.Math
{
    public class JsConversionTests
    {
        [Fact]
        public void ValuesCrossIntoScriptAndBack()
        {
            using var engine = new Engine();
            engine.SetValue("v", new Float3(1, 2, 3).ToJs(engine));
            // ToJs gives a plain object with lowercase x, y and z properties.
            Assert.Equal("{\"x\":1,\"y\":2,\"z\":3}", engine.Evaluate("JSON.stringify(v)").AsString());
            Assert.Equal(new Float3(4, 5, 6), F3.FromJs(engine.Evaluate("({x:4,y:5,z:6})"), engine));
            // For Float4, a missing z becomes 0 and a missing w becomes 1.
            Assert.Equal(new Float4(1, 2, 0, 1), F4.FromJs(engine.Evaluate("({x:1,y:2})"), engine));
            // A missing alpha becomes 1.
            Assert.Equal(new Color4F(1, .5f, 0, 1), C4.FromJs(engine.Evaluate("({r:1,g:0.5,b:0})"), engine));
            var sphere = Sp.FromJs(new Sphere(new Float3(1, 2, 3), 4).ToJs(engine), engine);
            Assert.Equal((new Float3(1, 2, 3), 4f), (sphere.Center, sphere.Radius));
            Assert.Equal(new Float2(-1, 7), F2.FromJs(new Float2(-1, 7).ToJs(engine), engine));
            Assert.False(F3.JsIs(engine.Evaluate("({x:1,y:2})")));
            Assert.Throws<FormatException>(() => F3.FromJs(engine.Evaluate("5"), engine));
        }

        [Fact]
        public void ChecksAgreeWithConversionErrors()
        {
            using var engine = new Engine();
            JsValue Js(string s) => engine.Evaluate("(" + s + ")");

            Assert.True(F3.JsIs(Js("{x:1,y:2,z:3}")));
            // Fields must be numbers; the string '2' is rejected.
            Assert.False(F3.JsIs(Js("{x:1,y:'2',z:3}")));
            Assert.False(F3.JsIs(JsValue.Undefined));
            // Float4 allows missing fields but not fields that are not numbers.
            Assert.True(F4.JsIs(Js("{x:1,y:2}")));
            Assert.False(F4.JsIs(Js("{x:1,y:2,w:'a'}")));
            // A sphere's center must itself be a full Float3.
            Assert.False(Sp.JsIs(Js("{center:{x:1,y:2},radius:1}")));

            Assert.Throws<FormatException>(() => F3.FromJs(Js("{x:1,y:2}"), engine));
            Assert.Throws<FormatException>(() => F4.FromJs(Js("{x:1,y:2,z:'3'}"), engine));
            Assert.Throws<FormatException>(() => C4.FromJs(Js("null"), engine));
            Assert.Throws<FormatException>(() => Sp.FromJs(Js("{center:{x:1,y:2,z:3}}"), engine));

            // Undefined gives default(Float3) for Float3, but null for Sphere.
            Assert.Equal(default(Float3), F3.FromJs(JsValue.Undefined, engine));
            Assert.Null(Sp.FromJs(JsValue.Undefined, engine));
        }
    }
}
