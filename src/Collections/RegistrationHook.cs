/*
 * Single registration in a RegistrationSet: Request stores the payload and either inserts the
 * hook, on first call or after Release, or asks the set to recompute the aggregate; Release takes
 * it out and may be called repeatedly.
 */
using Velletra.Base.Settings;

namespace Velletra.Base.Collections
{
    class RegistrationHook<V, P> : IRegistrationHook<V, P>
    {
        IRegistrar<V, P> registrar;

        public IReadonlySetting<V> Data { get; private set; }
        public bool Registered { get; private set; }
        public P HookPayload { get; private set; }


        public RegistrationHook(IRegistrar<V, P> registrar, IReadonlySetting<V> dataAccess)
        {
            this.registrar = registrar;
            Data = dataAccess;
            HookPayload = default(P);
        }

        public void Request(P payload)
        {
            bool inserting = !Registered;

            // The payload is stored before InsertHook because inserting recomputes the aggregate
            // from every hook's HookPayload.
            HookPayload = payload;
            Registered = true;

            if (inserting)
            {
                registrar.InsertHook(this);
                return;
            }

            registrar.UpdatePayloadAggregate();
        }

        public void Release()
        {
            if(Registered)
                registrar.RemoveHook(this);
            Registered = false;
        }
    }
}
