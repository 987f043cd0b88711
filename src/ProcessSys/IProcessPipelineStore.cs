#region

using Velletra.Base.Settings;

#endregion

namespace Velletra.Base.ProcessSys
{
    /// <summary>
    /// Hands out handles on one shared task per key.
    /// </summary>
    public interface IProcessPipelineStore<K, V>
        where V : class
    {
        IProcessTaskHandle<V> Request(K k, string jobDescription, IReadonlySetting<int> priority);
    }
}
