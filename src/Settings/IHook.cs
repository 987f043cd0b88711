using System;

namespace Velletra.Base.Settings
{
    /// <summary>
    /// A subscription that is ended by disposing it.
    /// </summary>
    public interface IHook : IDisposable
    {
    }
}
