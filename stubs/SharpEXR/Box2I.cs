// A small stand-in for the outside library SharpEXR, which no package registry here serves.
namespace SharpEXR
{
  /// <summary>
  /// An OpenEXR box2i attribute: inclusive pixel bounds.
  /// </summary>
  public struct Box2I
  {
    public readonly int XMin, YMin, XMax, YMax;

    public Box2I(int xMin, int yMin, int xMax, int yMax)
    {
      XMin = xMin; YMin = yMin; XMax = xMax; YMax = yMax;
    }

    public int Width => XMax - XMin + 1;
    public int Height => YMax - YMin + 1;
  }
}
