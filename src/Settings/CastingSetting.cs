/*
 * Exposes a setting as a more specific type; values that are not a TSpecific read as null through
 * as.
 */
namespace Velletra.Base.Settings
{
    public class CastingSetting<TBase, TSpecific> : TranslatingSetting<TBase, TSpecific> where TBase : class
        where TSpecific : class, TBase
    {
        public CastingSetting(IReadonlySetting<TBase> src) : base(src, s => s as TSpecific)
        {
        }
    }
}
