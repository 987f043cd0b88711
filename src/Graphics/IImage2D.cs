using Velletra.Base.Math;

namespace Velletra.Base.Graphics
{
    /// <summary>
    /// An RGBA8 image that can be resolved into a managed Image2D.
    /// </summary>
    public interface IImage2D
    {
        Int2 Resolution { get; set; }
        void ResolveToImage2D(ref Image2D im);
    }
}
