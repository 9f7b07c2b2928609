namespace TeltaLix.Types
{
    /// <summary>
    /// Represents a unit of measurement used to express angles in various systems.
    /// </summary>
    /// <remarks>Use the AngleUnits enumeration to specify whether an angle is measured in degrees, radians, or
    /// gradients. This is typically used when performing calculations or converting between different angular
    /// measurement systems to avoid ambiguity and ensure correct results.</remarks>
    public enum AngleUnits
    {
        /// <summary>
        /// DEGREE and DEG share the value 1, so parsing or formatting either name yields the same
        /// member; RADIAN is 0 and thus the default.
        /// </summary>
        DEGREE = 1,
        DEG = 1,
        RADIAN = 0,
        RAD = 0,
        GRADIENT = 2,
        GRAD = 2,
    }
}
