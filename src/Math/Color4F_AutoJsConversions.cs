/*
 * Converts Color4F values to and from Jint JavaScript objects with numeric r, g and b properties
 * and an optional numeric a property. ToJs builds a plain object, JsIs checks the shape without
 * throwing, and FromJs reads the same shape back, throwing FormatException when a channel is
 * missing or not a number. For object input, JsIs returns true exactly when FromJs would succeed,
 * so a caller can test first and convert after. Only FromJs fills in a missing alpha, using 1.
 */
using System;
using System.Linq;
using Jint;
using Jint.Native;
using Jint.Native.Boolean;
using Jint.Native.Number;
using Jint.Native.Object;
using Jint.Native.String;
using Math = System.Math;
namespace Velletra.Base.Math
{
    public static class Color4F_AutoJsConversions
    {
        /// <summary>
        /// Each channel is written as a JsNumber, which is never undefined, so the guards always
        /// pass and all four properties are always set; (1, 0.5, 0, 1) becomes {r: 1, g: 0.5, b: 0,
        /// a: 1}.
        /// </summary>
        public static JsValue ToJs(this Color4F v, Engine e)
        {
            JsObject result = new JsObject(e);
            JsValue temp_0 = JsValue.Undefined;
            temp_0 = new JsNumber(v.R);
            if (!temp_0.IsUndefined())
            {
                result.Set("r", temp_0, true);
            }
            JsValue temp_1 = JsValue.Undefined;
            temp_1 = new JsNumber(v.G);
            if (!temp_1.IsUndefined())
            {
                result.Set("g", temp_1, true);
            }
            JsValue temp_2 = JsValue.Undefined;
            temp_2 = new JsNumber(v.B);
            if (!temp_2.IsUndefined())
            {
                result.Set("b", temp_2, true);
            }
            JsValue temp_3 = JsValue.Undefined;
            temp_3 = new JsNumber(v.A);
            if (!temp_3.IsUndefined())
            {
                result.Set("a", temp_3, true);
            }
            return result;
        }

        /// <summary>
        /// Returns false instead of throwing for undefined, for non-objects, for an object lacking
        /// an own r, g or b, and for any present channel that is not a number. Only own properties
        /// count, so channels inherited through the prototype chain make the value fail.
        /// </summary>
        public static Boolean JsIs(JsValue v)
        {
            if (v.IsUndefined())
            {
                return false;
            }
            if (!v.IsObject())
            {
                return false;
            }
            ObjectInstance raw = (ObjectInstance)v;
            if (!raw.HasOwnProperty("r"))
            {
                return false;
            }
            if (raw.HasOwnProperty("r") && !raw.Get("r").IsNumber())
            {
                return false;
            }
            if (!raw.HasOwnProperty("g"))
            {
                return false;
            }
            if (raw.HasOwnProperty("g") && !raw.Get("g").IsNumber())
            {
                return false;
            }
            if (!raw.HasOwnProperty("b"))
            {
                return false;
            }
            if (raw.HasOwnProperty("b") && !raw.Get("b").IsNumber())
            {
                return false;
            }
            if (raw.HasOwnProperty("a") && !raw.Get("a").IsNumber())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Undefined yields a default Color4F rather than an error, while any other non-object
        /// throws.
        /// </summary>
        public static Color4F FromJs(JsValue v, Engine e)
        {
            if (v.IsUndefined())
            {
                return new Color4F();
            }
            if (!v.IsObject())
            {
                throw new System.FormatException("Conversion from javascript to Color4F: Value must be an object.");
            }
            ObjectInstance raw = (ObjectInstance)v;
            Color4F result;
            result = new Color4F();
            // Channels are checked and read in r, g, b order, so the first bad channel decides
            // which FormatException is thrown.
            if (!raw.HasOwnProperty("r"))
            {
                throw new System.FormatException("Conversion from javascript to Color4F: Required property 'r' is not present.");
            }
            if (!raw.Get("r").IsNumber())
            {
                throw new System.FormatException("Property 'r' for type 'Color4F' must be a Number.");
            }
            // The JavaScript double is narrowed to float, so magnitudes beyond float range become
            // infinity. No clamping to 0..1 takes place.
            result.R = (float)raw.Get("r").AsNumber();
            if (!raw.HasOwnProperty("g"))
            {
                throw new System.FormatException("Conversion from javascript to Color4F: Required property 'g' is not present.");
            }
            if (!raw.Get("g").IsNumber())
            {
                throw new System.FormatException("Property 'g' for type 'Color4F' must be a Number.");
            }
            result.G = (float)raw.Get("g").AsNumber();
            if (!raw.HasOwnProperty("b"))
            {
                throw new System.FormatException("Conversion from javascript to Color4F: Required property 'b' is not present.");
            }
            if (!raw.Get("b").IsNumber())
            {
                throw new System.FormatException("Property 'b' for type 'Color4F' must be a Number.");
            }
            result.B = (float)raw.Get("b").AsNumber();
            // Alpha alone is optional: {r: 1, g: 0, b: 0} reads as A = 1, while an a that is
            // present must still be a number.
            if (raw.HasOwnProperty("a"))
            {
                if (!raw.Get("a").IsNumber())
                {
                    throw new System.FormatException("Property 'a' for type 'Color4F' must be a Number.");
                }
                result.A = (float)raw.Get("a").AsNumber();
            }
            else
            {
                result.A = 1;
            }
            return result;
        }
    }
}
