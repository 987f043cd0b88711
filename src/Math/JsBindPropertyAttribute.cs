using System;

namespace Velletra.Base.Math
{
    /// <summary>
    /// Marks a property bound to scripts under JsName. An Optional property may be missing from
    /// the script object, in which case Default, a C# expression, is used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class JsBindPropertyAttribute : Attribute
    {
        public string JsName { get; set; }
        public bool Optional { get; set; }
        public string Default { get; set; }
    }
}
