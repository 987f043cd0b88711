/*
 * Parses and formats web color strings, converts HSV, blends alpha, maps indices to colors, and
 * checks channel clamping and packed int and RGBE forms for Color4, Color4F and Byte4.
 */
using System;
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Math
{
    public class ColorTests
    {
        [Fact]
        public void WebColorsHsvBlendAndIndexColors()
        {
            var orange = Color4.FromWebColor("#FF8000");
            // The green digits 80 give 128.
            Assert.Equal(new Color4(255, 128, 0, 255), orange);
            // Hue 90° lies halfway between yellow at 60° and green at 120°, so red falls to 0.5.
            Near.Eq(new Color4F(0.5f, 1, 0, 1), Color4F.HSV(90, 1, 1));
            // Red at alpha 0.25 over blue gives 0.25 red and 0.75 blue, and the alpha stays 0.25.
            Near.Eq(new Color4F(0.25f, 0, 0.75f, 0.25f), Color4F.AlphaBlend(new Color4F(1, 0, 0, 0.25f), Color4F.Blue));
            Assert.Equal("#FF8000", orange.ToColor4F().ToWebColor());
            Assert.Equal(new Color4(128, 128, 128, 255), Color4.IndexToColor(6));
            Near.Eq(new Color4F(128 / 255f, 0, 0, 1), Color4F.IndexToColor(0));
        }

        [Fact]
        public void WebColorFormatsAndErrors()
        {
            // The three-digit form doubles each digit: a → AA = 170, b → BB = 187, c → CC = 204.
            Assert.Equal(new Color4(170, 187, 204, 255), Color4.FromWebColor("abc"));
            // With eight digits the first pair is alpha, so 80 gives 128, and ToWebColor writes
            // alpha first too.
            Assert.Equal(new Color4(255, 0, 0, 128), Color4.FromWebColor("0x80FF0000"));
            Assert.Equal("#80FF0000", new Color4(255, 0, 0, 128).ToWebColor());
            Assert.Equal(Color4.White, Color4.IndexToColor(-1));
            Assert.Throws<FormatException>(() => Color4.FromWebColor("#12345"));
            Assert.Null(Color4.TryParseWebColor("#GG0000"));
            Assert.Equal(new Color4(0, 255, 0, 255), Color4.ParseWebColor(" #00FF00 "));
            // ParseWebColor trims spaces but throws the base Exception type, which Assert.Throws
            // matches exactly.
            Assert.Throws<Exception>(() => Color4.ParseWebColor("#12"));
        }

        [Fact]
        public void ChannelRulesAndPackedForms()
        {
            // Hue -30 wraps to 330, which gives full red and half blue.
            Near.Eq(new Color4F(1, 0, 0.5f, 1), Color4F.HSV(-30, 1, 1));
            // The float constructor clamps each channel to [0,1] and scales it by 255, so 2 → 255,
            // -1 → 0 and 0.5 → 128.
            Assert.Equal(new Color4(255, 0, 128, 255), new Color4(2f, -1f, 0.5f, 1f));
            // ToInt packs alpha, red, green and blue from high byte to low: FF, FF, 80, 00.
            Assert.Equal(unchecked((int)0xFFFF8000), new Color4F(1, 0.5f, 0, 1).ToInt());
            // Following RGBE, each channel is (value + 0.5)·2^(exponent − 136). Exponent 136 gives
            // a scale of 1, so 10 → 10.5 and 0 → 0.5, while exponent 0 gives Clear.
            Near.Eq(new Color4F(10.5f, 0.5f, 0.5f, 1), Colors.FromRGBE(10, 0, 0, 136));
            Assert.Equal(Color4F.Clear, Colors.FromRGBE(10, 0, 0, 0));
            var b4 = new Byte4(0x11223344);
            // Index 3 holds the low byte 0x44, and ToInt gives back the original int.
            Assert.Equal(((byte)0x44, 0x11223344), (b4[3], b4.ToInt()));
            Assert.Throws<IndexOutOfRangeException>(() => new Short4()[4]);
        }
    }
}
