/*
 * Bridges Float3 values and Jint script objects. ToJs builds a plain object with numeric x, y and
 * z properties. JsIs tests whether a script value has that shape without throwing. FromJs reads
 * the value back and throws FormatException at the first missing or non-numeric property, checked
 * in x, y, z order. Undefined is the one non-object input FromJs accepts: it yields
 * default(Float3), while JsIs reports false for it.
 */
using Velletra.Base.Math;
using Jint;
using Jint.Native;
using Jint.Native.Array;
using Jint.Native.Object;

namespace Velletra.Base.Math
{
	public static class Float3_AutoJsConversions
	{
		public static JsValue ToJs(this Float3 v, Engine e)
		{
			var objInstance = new JsObject(e);

			var value = JsValue.Undefined;
			value = (JsValue)v.X;
			if (!value.IsUndefined())
				objInstance.Set("x", value, true);

			value = (JsValue)v.Y;
			if (!value.IsUndefined())
				objInstance.Set("y", value, true);

			value = (JsValue)v.Z;
			if (!value.IsUndefined())
				objInstance.Set("z", value, true);
			
			return objInstance;
		}

		/// <summary>
		/// Checks the same shape FromJs requires, in the same x, y, z order; extra properties are
		/// ignored, so {x:1, y:2, z:3, w:4} passes.
		/// </summary>
		public static bool JsIs(JsValue v)
		{
			if(v.IsUndefined())
				return false;

			if(!v.IsObject())
				return false;

			var objInstance = (ObjectInstance)v;

			// validate "x" property
			if (!objInstance.HasOwnProperty("x"))
				return false;
			
			// Only a JS number passes IsNumber, so a numeric string such as "1" in any of the
			// three properties makes the whole value fail.
			if (objInstance.HasOwnProperty("x") && !objInstance.Get("x").IsNumber())
				return false;

			// validate "y" property
			if (!objInstance.HasOwnProperty("y"))
				return false;
			
			if (objInstance.HasOwnProperty("y") && !objInstance.Get("y").IsNumber())
				return false;

			// validate "z" property
			if (!objInstance.HasOwnProperty("z"))
				return false;
			
			if (objInstance.HasOwnProperty("z") && !objInstance.Get("z").IsNumber())
				return false;

			return true;
		}

		public static Float3 FromJs(JsValue v, Engine e)
		{
			if(v.IsUndefined())
				return default(Float3);

			if(!v.IsObject())
				throw new System.FormatException("Conversion from javascript to Float3: Value must be an object.");
			
			var objInstance = (ObjectInstance)v;

			var result = new Float3();
			
			// parse "x" property
			if (!objInstance.HasOwnProperty("x"))
				throw new System.FormatException("Conversion from javascript to Float3: Required property 'x' is not present.");

			if (!objInstance.Get("x").IsNumber())
				throw new System.FormatException("Property 'x' for type 'Float3' must be a Number.");

			// AsNumber yields a double that is narrowed to float: 0.1 becomes the nearest float,
			// and values beyond float range become infinity.
			result.X = (float)objInstance.Get("x").AsNumber();
            
			// parse "y" property
			if (!objInstance.HasOwnProperty("y"))
				throw new System.FormatException("Conversion from javascript to Float3: Required property 'y' is not present.");

			if (!objInstance.Get("y").IsNumber())
				throw new System.FormatException("Property 'y' for type 'Float3' must be a Number.");

			result.Y = (float)objInstance.Get("y").AsNumber();
			
			// parse "z" property
			if (!objInstance.HasOwnProperty("z"))
				throw new System.FormatException("Conversion from javascript to Float3: Required property 'z' is not present.");

			if (!objInstance.Get("z").IsNumber())
				throw new System.FormatException("Property 'z' for type 'Float3' must be a Number.");

			result.Z = (float)objInstance.Get("z").AsNumber();

			return result;
		}

	}
}
