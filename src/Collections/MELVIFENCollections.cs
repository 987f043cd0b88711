/*
 * Interfaces for factories, pooled byte buffers and registration hooks; RegistrationHook and
 * RegistrationSet implement the hook and registrar pair.
 */
using System;
namespace Velletra.Base.Collections
{
    public interface IFactorySet<T>
    {
        System.Collections.Generic.IEnumerable<IFactory<T>> Factories { get; }
    }

    public interface IFactory<T>
    {
        T Generate();
    }

    public interface IParameteredFactory<T, V>
    {
        T Generate(V v);
    }

    public interface IPooledBuffer : IDisposable
    {
        Byte[] Buf { get; }
    }

    public interface IRegistrationHook<V, P>
    {

        Velletra.Base.Settings.IReadonlySetting<V> Data { get; }

        P HookPayload { get; }

        void Request(P payload);

        void Release();
    }

    /// <summary>
    /// Internal callback surface a hook uses to add itself to its owning set, remove itself from
    /// it, or have the set recompute its aggregate.
    /// </summary>
    interface IRegistrar<V, P>
    {
        void InsertHook(RegistrationHook<V, P> hook);
        void RemoveHook(RegistrationHook<V, P> hook);
        void UpdatePayloadAggregate();
    }
}
