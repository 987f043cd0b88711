using System;

namespace Velletra.Base.Math
{
    /// <summary>
    /// Marks a type whose properties are bound to scripts.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class JsBindInterfaceAttribute : Attribute
    {
    }
}
