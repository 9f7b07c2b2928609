/*
 * Converts a Simio facility direction into a Vector3 by copying its dX, dY and dZ components
 * unchanged.
 */
using SimioAPI;
using TeltaLix.Types;

namespace TeltaLix.Extensions
{
    public static class FacilityDirectionExtensions
    {
        public static Vector3 ToVector3(this FacilityDirection facilityDirection)
        {
            return new Vector3(facilityDirection.dX, facilityDirection.dY, facilityDirection.dZ);
        }
    }
}
