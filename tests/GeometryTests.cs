/*
 * These tests cover LineSegment intersection, containment and point sampling in the XZ plane, plus
 * approximate equality of FacilityLocation. Segments are built from Vector2 pairs whose second
 * component lands on Z.
 */
using SimioAPI;
using TeltaLix.Extensions;
using TeltaLix.Types;
using Xunit;

namespace TeltaLix.Tests
{
    public class GeometryTests
    {
        private static LineSegment Segment(double x1, double z1, double x2, double z2) => new LineSegment(new Vector2(x1, z1), new Vector2(x2, z2), 0);

        [Fact]
        public void SegmentsCrossAtTheirCommonPoint()
        {
            // The diagonals of the square from 0 to 2 cross at (1, 1), which is reported as the
            // Vector3 (1, 0, 1).
            Assert.True(Segment(0, 0, 2, 2).TryIntersect(Segment(0, 2, 2, 0), out var hit));
            Assert.Equal(new Vector3(1, 0, 1), hit);
            // Parallel segments never meet, even with the overlap flag set.
            Assert.False(Segment(0, 0, 4, 0).TryIntersect(Segment(0, 1, 4, 1), true));
        }

        [Fact]
        public void TouchingAndCollinearOverlapCountOnlyWithTheOverlapFlag()
        {
            // This segment touches the first only at its end point (2, 0), which counts only when
            // the overlap flag is true.
            var touching = Segment(2, 0, 2, 2);
            Assert.False(Segment(0, 0, 2, 0).TryIntersect(touching));
            Assert.True(Segment(0, 0, 2, 0).TryIntersect(touching, true));

            var overlapping = Segment(2, 0, 6, 0);
            Assert.False(Segment(0, 0, 4, 0).TryIntersect(overlapping));
            Assert.True(Segment(0, 0, 4, 0).TryIntersect(overlapping, true));
            // These segments are collinear but leave a gap between 4 and 5, so even the flag finds
            // no overlap.
            Assert.False(Segment(0, 0, 4, 0).TryIntersect(Segment(5, 0, 6, 0), true));
        }

        [Fact]
        public void ContainsPointsOnTheSegmentOnly()
        {
            var diagonal = Segment(0, 0, 4, 4);
            Assert.True(diagonal.Contains(new Vector3(2, 0, 2)));
            Assert.True(diagonal.Contains(new Vector3(4, 0, 4)));
            Assert.False(diagonal.Contains(new Vector3(2, 0, 3)));
            Assert.False(diagonal.Contains(new Vector3(5, 0, 5)));
            Assert.True(Segment(0, 0, 4, 0).Contains(new Vector3(2, 0, 0)));
            // A segment given from the higher Z end to the lower one still contains a point
            // between them.
            Assert.True(Segment(1, 3, 1, 0).Contains(new Vector3(1, 0, 2)));
        }

        [Fact]
        public void GetPointsStepsAlongTheLongerAxis()
        {
            // Steps of 0.25 over a length of 1 give 5 points, both ends included.
            var alongX = Segment(0, 0, 1, 0).GetPoints(0.25);
            Assert.Equal(5, alongX.Count);
            Assert.Equal(new Vector3(1, 0, 0), alongX[4]);

            // The points run from the smaller Z to the larger, even though the segment starts at Z
            // 1.
            var alongZ = Segment(0, 1, 0, 0).GetPoints(0.5);
            Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 0.5), new Vector3(0, 0, 1) }, alongZ);
        }

        [Fact]
        public void FacilityLocationsAreAboutEqualWithinAScaledTolerance()
        {
            // The tolerance grows with the magnitude. At 5000, a difference of 1e-7 is equal and
            // 1e-3 is not, while at 0 even 1e-12 is unequal.
            Assert.True(new FacilityLocation(5000, 0, 0).IsAboutEqual(new FacilityLocation(5000.0000001, 0, 0)));
            Assert.False(new FacilityLocation(5000, 0, 0).IsAboutEqual(new FacilityLocation(5000.001, 0, 0)));
            Assert.False(new FacilityLocation(0, 0, 0).IsAboutEqual(new FacilityLocation(1e-12, 0, 0)));
            // An explicit tolerance of 0.5 accepts a difference of exactly 0.5 on two axes at
            // once.
            Assert.True(new FacilityLocation(0, 0, 0).IsAboutEqual(new FacilityLocation(0.5, 0, -0.5), 0.5));
        }
    }
}
