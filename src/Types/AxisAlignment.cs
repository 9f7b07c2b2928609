namespace TeltaLix.Types
{
    /// <summary>
    /// Specifies the direction or orientation of an axis in a three-dimensional coordinate system.
    /// </summary>
    /// <remarks>Use this enumeration to indicate whether an axis points forward, backward, up, down, right, or
    /// left. This is typically used in scenarios where you need to define or manipulate the orientation of objects or
    /// coordinate systems, such as in computer graphics, robotics, or simulation environments.</remarks>
    public enum AxisAlignment
    {
        /// <summary>
        /// Values start at 2, so a default-initialized AxisAlignment is 0 and matches no named
        /// direction.
        /// </summary>
        FORWARD = 2,
        BACKWARD = 3,
        UP = 4,
        DOWN = 5,
        RIGHT = 6,
        LEFT = 7,
    }
}
