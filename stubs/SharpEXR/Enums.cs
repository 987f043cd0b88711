// A small stand-in for the outside library SharpEXR, which no package registry here serves.
namespace SharpEXR
{
  /// <summary>
  /// Which colour channels EXRPart.GetFloats gives.
  /// </summary>
  public enum ChannelConfiguration
  {
    RGB,
  }

  /// <summary>
  /// The gamma EXRPart.GetFloats gives its values in.
  /// </summary>
  public enum GammaEncoding
  {
    Linear,
  }
}
