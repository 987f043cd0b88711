/*
 * Tracks a set of hooks, each carrying a payload, and publishes two settings: Live, true while at
 * least one hook is registered, and AggregatePayload, the aggregator's result over all current
 * payloads. Hooks come from CreateHook and call back through IRegistrar when they are requested or
 * released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Settings;

namespace Velletra.Base.Collections
{
    public static class RegistrationSetFactory<V, P> where V : class
    {
        public static IRegistrationSet<V, P> CreateRegistrationSet(IReadonlySetting<V> dataAccessor, Func<IEnumerable<P>, P> payloadAggregator)
        {
            return new RegistrationSet<V, P>(dataAccessor, payloadAggregator);
        }
    }

    class RegistrationSet<V, P> : IRegistrationSet<V, P>, IRegistrar<V, P> where V : class
    {
        /// <summary>
        /// Both are Setting instances with private setters, which lets the methods below cast them
        /// to assign values.
        /// </summary>
        public IReadonlySetting<bool> Live { get; private set; } = new Setting<bool>(false);
        public IReadonlySetting<P> AggregatePayload { get; private set; } = new Setting<P>(default(P));

        IReadonlySetting<V> dataAccessor;
        Func<IEnumerable<P>, P> payloadAggregator;
        List<IRegistrationHook<V, P>> hooks = new List<IRegistrationHook<V, P>>();

        public RegistrationSet(IReadonlySetting<V> dataAccessor, Func<IEnumerable<P>, P> payloadAggregator)
        {
            this.dataAccessor = dataAccessor;
            this.payloadAggregator = payloadAggregator;
        }

        public IRegistrationHook<V, P> CreateHook()
        {
            return new RegistrationHook<V, P>(this, dataAccessor);
        }

        public void InsertHook(RegistrationHook<V, P> hook)
        {
            // Hooks are compared by reference, so a second insert of the same hook is ignored.
            if (hooks.Contains(hook))
                return;

            hooks.Add(hook);

            UpdatePayloadAggregate();

            ((Setting<bool>)Live).Value = hooks.Count > 0;
        }

        //A Registration told us it's time to remove them from the master list.
        public void RemoveHook(RegistrationHook<V, P> hook)
        {
            if (!hooks.Contains(hook))
                return;

            hooks.Remove(hook);

            ((Setting<bool>)Live).Value = hooks.Count > 0;

            UpdatePayloadAggregate();
        }

        public void UpdatePayloadAggregate()
        {
            // With no hooks the aggregate is left as it was, so after the last Release
            // AggregatePayload keeps its final value while Live turns false. Example with Max as
            // aggregator: payloads 2 and 5 give 5, and releasing the 5 hook gives 2.
            if (!hooks.Any())
                return;

            var updatedPayload = payloadAggregator(hooks.Select(h => h.HookPayload));

            //Only publish the aggregate when it actually changed
            if (!Object.Equals(updatedPayload, AggregatePayload.Value))
            {
                ((Setting<P>)AggregatePayload).Value = updatedPayload;                
            }
        }
    }
}
