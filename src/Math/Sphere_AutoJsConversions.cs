/*
 * Converts Sphere objects to and from Jint JavaScript objects of the form {center: {...}, radius},
 * handing the center to the Float3 conversions. A null Sphere becomes undefined and undefined
 * becomes null, so absence round-trips. JsIs requires both properties, a center the Float3 check
 * accepts and a numeric radius. FromJs throws FormatException for a non-object, a missing property
 * or a non-numeric radius.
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
    public static class Sphere_AutoJsConversions
    {
        public static JsValue ToJs(this Sphere v, Engine e)
        {
            if (v == null)
            {
                return JsValue.Undefined;
            }
            JsObject result = new JsObject(e);
            JsValue temp_3 = JsValue.Undefined;
            // The center is converted by Float3_AutoJsConversions, and the property is left out
            // only if that conversion gives undefined.
            temp_3 = Float3_AutoJsConversions.ToJs(v.Center, e);
            if (!temp_3.IsUndefined())
            {
                result.Set("center", temp_3, true);
            }
            JsValue temp_4 = JsValue.Undefined;
            temp_4 = new JsNumber(v.Radius);
            if (!temp_4.IsUndefined())
            {
                result.Set("radius", temp_4, true);
            }
            return result;
        }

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
            if (!raw.HasOwnProperty("center"))
            {
                return false;
            }
            // The nested center is validated with the Float3 shape test, so the whole sphere fails
            // if its center does.
            if (!Float3_AutoJsConversions.JsIs(raw.Get("center")))
            {
                return false;
            }
            if (!raw.HasOwnProperty("radius"))
            {
                return false;
            }
            if (raw.HasOwnProperty("radius") && !raw.Get("radius").IsNumber())
            {
                return false;
            }
            return true;
        }

        public static Sphere FromJs(JsValue v, Engine e)
        {
            if (v.IsUndefined())
            {
                return null;
            }
            if (!v.IsObject())
            {
                throw new System.FormatException("Conversion from javascript to Sphere: Value must be an object.");
            }
            ObjectInstance raw = (ObjectInstance)v;
            // The object starts from the default Sphere, but both fields are overwritten below, so
            // those defaults never reach the result.
            Sphere result = new Sphere();
            if (!raw.HasOwnProperty("center"))
            {
                throw new System.FormatException("Conversion from javascript to Sphere: Required property 'center' is not present.");
            }
            // The nested center is handled entirely by the Float3 converter before radius is
            // looked at.
            result.Center = Float3_AutoJsConversions.FromJs(raw.Get("center"), e);
            if (!raw.HasOwnProperty("radius"))
            {
                throw new System.FormatException("Conversion from javascript to Sphere: Required property 'radius' is not present.");
            }
            if (!raw.Get("radius").IsNumber())
            {
                throw new System.FormatException("Property 'radius' for type 'Sphere' must be a Number.");
            }
            // Radius is narrowed to float and its sign is not checked, so a zero or negative
            // radius is accepted and IsExtant will then report false.
            result.Radius = (float)raw.Get("radius").AsNumber();
            return result;
        }
    }
}
