using Velletra.Base.Settings;

namespace Velletra.Base.Collections
{
    /// <summary>
    /// Hands out registration hooks; Live is true while any hook is registered, and
    /// AggregatePayload folds the payloads of the registered hooks.
    /// </summary>
    public interface IRegistrationSet<V, P>
    {
        IReadonlySetting<bool> Live { get; }
        IReadonlySetting<P> AggregatePayload { get; }

        IRegistrationHook<V, P> CreateHook();
    }
}
