/*
 * Converts Float2 values to and from Jint JavaScript objects of the form {x, y}. ToJs builds the
 * object, JsIs tests the shape without throwing, and FromJs reads it back. FromJs throws
 * FormatException when x or y is missing or not a number, since both components are required. For
 * object input, JsIs returns true exactly when FromJs succeeds.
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
    public static class Float2_AutoJsConversions
    {
        /// <summary>
        /// Both components are always written because a JsNumber is never undefined; (2.5, -1)
        /// becomes {x: 2.5, y: -1}.
        /// </summary>
        public static JsValue ToJs(this Float2 v, Engine e)
        {
            JsObject result = new JsObject(e);
            JsValue temp_0 = JsValue.Undefined;
            temp_0 = new JsNumber(v.X);
            if (!temp_0.IsUndefined())
            {
                result.Set("x", temp_0, true);
            }
            JsValue temp_1 = JsValue.Undefined;
            temp_1 = new JsNumber(v.Y);
            if (!temp_1.IsUndefined())
            {
                result.Set("y", temp_1, true);
            }
            return result;
        }

        /// <summary>
        /// Only own properties are checked, so an x or y reached through the prototype chain makes
        /// the value fail.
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
            if (!raw.HasOwnProperty("x"))
            {
                return false;
            }
            if (raw.HasOwnProperty("x") && !raw.Get("x").IsNumber())
            {
                return false;
            }
            if (!raw.HasOwnProperty("y"))
            {
                return false;
            }
            if (raw.HasOwnProperty("y") && !raw.Get("y").IsNumber())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Undefined maps to a default Float2 instead of an error, while any other non-object
        /// throws.
        /// </summary>
        public static Float2 FromJs(JsValue v, Engine e)
        {
            if (v.IsUndefined())
            {
                return new Float2();
            }
            if (!v.IsObject())
            {
                throw new System.FormatException("Conversion from javascript to Float2: Value must be an object.");
            }
            ObjectInstance raw = (ObjectInstance)v;
            Float2 result;
            result = new Float2();
            if (!raw.HasOwnProperty("x"))
            {
                throw new System.FormatException("Conversion from javascript to Float2: Required property 'x' is not present.");
            }
            if (!raw.Get("x").IsNumber())
            {
                throw new System.FormatException("Property 'x' for type 'Float2' must be a Number.");
            }
            // The double from JavaScript is narrowed to float, so values beyond float range become
            // infinity.
            result.X = (float)raw.Get("x").AsNumber();
            if (!raw.HasOwnProperty("y"))
            {
                throw new System.FormatException("Conversion from javascript to Float2: Required property 'y' is not present.");
            }
            if (!raw.Get("y").IsNumber())
            {
                throw new System.FormatException("Property 'y' for type 'Float2' must be a Number.");
            }
            result.Y = (float)raw.Get("y").AsNumber();
            return result;
        }
    }
}
