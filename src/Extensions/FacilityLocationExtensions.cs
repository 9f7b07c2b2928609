/*
 * Converts Simio facility locations into vectors and compares two locations axis by axis, using
 * either a given tolerance or one scaled from their magnitudes.
 */
using SimioAPI;
using TeltaLix.Types;
using TeltaLix.Types.Extensions;
using System;

namespace TeltaLix.Extensions
{
    public static class FacilityLocationExtensions
    {
        public static Vector3 ToVector3(this FacilityLocation facilityLocation)
        {
            return new Vector3(facilityLocation.X, facilityLocation.Y, facilityLocation.Z);
        }

        /// <summary>
        /// Keeps X and Z and drops Y, which projects the location onto the horizontal plane.
        /// </summary>
        public static Vector2 ToVector2(this FacilityLocation facilityLocation)
        {
            return new Vector2(facilityLocation.X, facilityLocation.Z);
        }

        /// <summary>
        /// The tolerance is the largest absolute coordinate of either point times
        /// DoubleExtension.EPSILON. For (3,-8,1) and (2,5,0) it is 8 times EPSILON. Two points at
        /// the origin get a tolerance of zero, so only exact equality passes.
        /// </summary>
        public static bool IsAboutEqual(this FacilityLocation a, FacilityLocation b) {
            return a.IsAboutEqual(b, Math.Max(
                Math.Abs(a.X),
                Math.Max(Math.Abs(a.Y),
                    Math.Max(Math.Abs(a.Z),
                        Math.Max(Math.Abs(b.X),
                            Math.Max(Math.Abs(b.Y), Math.Abs(b.Z))
                        )
                    )
                )) * DoubleExtension.EPSILON);
            }

            /// <summary>
            /// Each axis is checked separately with an inclusive bound, so this is a box test, not
            /// a distance test.
            /// </summary>
            public static bool IsAboutEqual(this FacilityLocation a, FacilityLocation b, double epsilon) {
                    if (Math.Abs(a.X - b.X) <= epsilon && Math.Abs(a.Y - b.Y) <= epsilon && Math.Abs(a.Z - b.Z) <= epsilon) return true;
                    return false;
            }
    }
}
