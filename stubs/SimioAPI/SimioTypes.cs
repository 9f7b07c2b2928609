// Stand-in for the host's API (namespace SimioTypes): the graphics value types that wall polylines carry.
namespace SimioTypes
{
    public struct Vector3
    {
        public double x;
        public double y;
        public double z;

        public Vector3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public class AxisAlignedBox
    {
        public AxisAlignedBox(Vector3 minimum, Vector3 maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public Vector3 Minimum { get; }
        public Vector3 Maximum { get; }
        public Vector3 Size => new Vector3(Maximum.x - Minimum.x, Maximum.y - Minimum.y, Maximum.z - Minimum.z);
    }
}
