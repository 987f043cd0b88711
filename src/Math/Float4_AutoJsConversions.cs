/*
 * Bridges Float4 values and Jint script objects in the same way as the Float3 conversions, but
 * with looser input rules. ToJs writes x, y, z and w. JsIs and FromJs require only numeric x and
 * y, treat z and w as optional, and reject a z or w that is present but not a number. FromJs
 * throws FormatException where JsIs returns false, and it reads a missing w as 1.0.
 */
using Velletra.Base.Math;
using Jint;
using Jint.Native;
using Jint.Native.Array;
using Jint.Native.Object;

namespace Velletra.Base.Math
{
	public static class Float4_AutoJsConversions
	{
		public static JsValue ToJs(this Float4 v, Engine e)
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

			value = (JsValue)v.W;
			if (!value.IsUndefined())
				objInstance.Set("w", value, true);
			
			return objInstance;
		}

		/// <summary>
		/// Mirrors the rules FromJs applies: {x:1, y:2} passes, while {x:1, y:2, w:"a"} fails
		/// because w exists but is not a number.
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
			
			if (objInstance.HasOwnProperty("x") && !objInstance.Get("x").IsNumber())
				return false;

			// validate "y" property
			if (!objInstance.HasOwnProperty("y"))
				return false;
			
			if (objInstance.HasOwnProperty("y") && !objInstance.Get("y").IsNumber())
				return false;

			// validate "z" property
			if (objInstance.HasOwnProperty("z") && !objInstance.Get("z").IsNumber())
				return false;

			// validate "w" property
			if (objInstance.HasOwnProperty("w") && !objInstance.Get("w").IsNumber())
				return false;

			return true;
		}

		/// <summary>
		/// Undefined yields default(Float4) here, although JsIs returns false for it.
		/// </summary>
		public static Float4 FromJs(JsValue v, Engine e)
		{
			if(v.IsUndefined())
				return default(Float4);

			if(!v.IsObject())
				throw new System.FormatException("Conversion from javascript to Float4: Value must be an object.");
			
			var objInstance = (ObjectInstance)v;

			var result = new Float4();
			
			// parse "x" property
			if (!objInstance.HasOwnProperty("x"))
				throw new System.FormatException("Conversion from javascript to Float4: Required property 'x' is not present.");

			if (!objInstance.Get("x").IsNumber())
				throw new System.FormatException("Property 'x' for type 'Float4' must be a Number.");

			result.X = (float)objInstance.Get("x").AsNumber();
            
			// parse "y" property
			if (!objInstance.HasOwnProperty("y"))
				throw new System.FormatException("Conversion from javascript to Float4: Required property 'y' is not present.");

			if (!objInstance.Get("y").IsNumber())
				throw new System.FormatException("Property 'y' for type 'Float4' must be a Number.");

			result.Y = (float)objInstance.Get("y").AsNumber();
			
			// parse "z" property
			if (objInstance.HasOwnProperty("z"))
			{
				// Though z is optional, a present z that is not a number is an error rather than
				// being skipped.
				if (!objInstance.Get("z").IsNumber())
					throw new System.FormatException("Property 'z' for type 'Float4' must be a Number.");

				result.Z = (float)objInstance.Get("z").AsNumber();
			}

			// parse "w" property
			if (objInstance.HasOwnProperty("w"))
			{
				if (!objInstance.Get("w").IsNumber())
					throw new System.FormatException("Property 'w' for type 'Float4' must be a Number.");

				// A missing w becomes 1.0 rather than the value new Float4() gives, so {x:1, y:2,
				// z:3} reads as (1, 2, 3, 1); a missing z keeps the value from new Float4().
				result.W = (float)objInstance.Get("w").AsNumber();
			}
			else
				result.W = 1.0f;

			return result;
		}

	}
}
