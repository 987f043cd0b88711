namespace Velletra.Base.Math
{
    /// <summary>
    /// The order in which Matrix34.Rotation applies its three axis rotations.
    /// </summary>
    public enum RotationOrderEnum
    {
        XYZ,
        XZY,
        YXZ,
        YZX,
        ZXY,
        ZYX
    }
}
