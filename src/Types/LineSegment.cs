/*
 * Models a segment in the XZ plane, with a Height value stored but not read by any method here,
 * and answers geometric queries about it. The Vector2 constructor puts its X and Y into X and Z
 * and sets Y to 0. Angle, intersection, containment and point generation all work in X and Z only.
 * Intersection reads only the Y part of cross products, which depends only on X and Z. The struct
 * is immutable, so every query reads Start and End directly, with no shared state and no required
 * call order.
 */
using System;
using System.Collections.Generic;
using TeltaLix.Types.Extensions;

namespace TeltaLix.Types
{
    public struct LineSegment
    {
        public readonly Vector3 Start;
        public readonly Vector3 End;
        public readonly double Height;

        public LineSegment( Vector3 start, Vector3 end, double height )
        {
            Start = start;
            End = end;
            Height = height;
        }

        public LineSegment( Vector2 start, Vector2 end, double height )
        {
            Start = new Vector3( start.X, 0, start.Y );
            End = new Vector3( end.X, 0, end.Y );
            Height = height;
        }

        public Vector3 Delta
        {
            get { return new Vector3( End.X - Start.X, End.Y - Start.Y, End.Z - Start.Z ); }
        }

        public Angle Angle( LineSegment other )
        {
            // Each direction runs from End back to Start, measured with Atan2 of Z over X; the
            // result is this segment's angle minus the other's, so swapping the segments flips its
            // sign.
            var a = Types.Angle.Atan2( Start.Z - End.Z, Start.X - End.X );
            var b = Types.Angle.Atan2( other.Start.Z - other.End.Z, other.Start.X - other.End.X );

            return a - b;
        }

        public double Length()
        {
            return Vector3.Distance( Start, End );
        }

        /// <summary>
        /// Attempts to find the intersection of two line segments.
        /// </summary>
        /// <param name="other">The target segment to intersect.</param>
        /// <param name="intersectionPoint">The intersection point if one was found.</param>
        /// <param name="considerOverlapAsIntersect">Whether overlapping or touching segments count as intersecting.</param>
        public bool TryIntersect( LineSegment other, out Vector3 intersectionPoint, bool considerOverlapAsIntersect = false )
        {
            intersectionPoint = new Vector3();
            Vector3 a = this.Start; //line0
            Vector3 b = this.End; //line0
            Vector3 c = other.Start; //line1
            Vector3 d = other.End; //line1
            Vector3 e = b - a;
            Vector3 f = d - c;

            double k, num, t, s;

            // k is the Y part of the cross product of both directions and is zero exactly when the
            // segments are parallel in XZ; num is zero when c lies on this segment's line, so both
            // zero means collinear.
            Vector3 v = e.CrossProduct( f );
            k = v.Y;
            v = c - a;
            v = v.CrossProduct( e );
            num = v.Y;

            if ( k.IsZero() && num.IsZero() )
            {   //collinear (overlapping)
                // For collinear segments, overlap means (c - a) * e lies within 0 to e * e, or (a
                // - c) * f within 0 to f * f; intersectionPoint stays the zero vector on this
                // path.
                if( considerOverlapAsIntersect && ( ( 0 <= ( c - a ) * e && ( c - a ) * e <= e * e ) || ( 0 <= ( a - c ) * f && ( a - c ) * f <= f * f ) ) )
                    return true;
                return false;
            }
            else if ( k.IsZero() && !num.IsZero() )
            {   //parallel, non-intersecting, non-overlapping
                return false;
            }
            else
            {   //intersecting
                v = c - a;
                v = v.CrossProduct( f );
                // t and s are the fractions along this segment and the other where the lines
                // cross; both must lie in 0..1 for the crossing to fall within both segments.
                t = v.Y / k;
                v = c - a;
                v = v.CrossProduct( e );
                s = v.Y / k;
                if ( !k.IsZero() && 0 <= t && t <= 1 && ( 0 <= s && s <= 1 ) )
                {
                    //"intersects"

                    // if any of the points are equal, they are touching.
                    intersectionPoint = a + t * e;

                    // Without the flag, a crossing exactly at any end point counts as touching and
                    // is rejected; the comparison is exact, so a point off by rounding is still
                    // accepted.
                    if ( !considerOverlapAsIntersect && ( intersectionPoint == a || intersectionPoint == b || intersectionPoint == c || intersectionPoint == d ) )
                    {
                        return false;
                    }
                    
                    return true;
                }

                return false;
            }
        }

        public bool TryIntersect( LineSegment other,  bool considerOverlapAsIntersect = false )
        {
            return TryIntersect( other, out _, considerOverlapAsIntersect );
        }

        public bool Contains(Vector3 vector)
        {
            
            var rVal = false;

            double recipLen;
            var x2 = End.X;
            var y2 = End.Z;
            var x1 = Start.X;
            var y1 = Start.Z;
            var px = vector.X;
            var py = vector.Z;
            var b = Length();
            // The cross product over the squared length is the point's distance from the line as a
            // fraction of the length, and zero means collinear. Example: segment (0,0,0)-(4,0,0)
            // and point (2,0,0) give 0, and the box check then accepts it.
            recipLen = Math.Abs( (( y1 - py ) * ( x2 - x1 ) - ( x1 - px ) * ( y2 - y1 ) ) / (b * b) );

            // Points on the line count when they are an end point or lie inside the bounding box,
            // its edges included, so a segment parallel to an axis accepts the points between its
            // ends.
            if (recipLen.IsZero())
            {
                // Equality with an end point compares all three coordinates, while the box check
                // below ignores Y.
                if (vector == Start || vector == End)
                    rVal = true;
                
                else if (px <= GetXmax() && px >= GetXmin() && py <= GetZmax() && py >= GetZmin())
                    rVal = true;
            }

            return rVal;
        }
        /// <summary>
        /// Bounding-box helpers over X and Z, used by Contains.
        /// </summary>
        public double GetXmin()
        {
            return Math.Min(Start.X, End.X);
        }
        public double GetXmax()
        {
            return Math.Max(Start.X, End.X);
        }
        public double GetZmin()
        {
            return Math.Min(Start.Z, End.Z);
        }
        public double GetZmax()
        {
            return Math.Max(Start.Z, End.Z);
        }

        public List<Vector3> GetPoints( double resolution )
        {
            List<Vector3> retVal = new List<Vector3>();

            // Bresenham's line algorithm
            // http://en.wikipedia.org/wiki/Bresenham's_line_algorithm
            double x1 = Start.Z;
            double x2 = End.Z;
            double y1 = Start.X;
            double y2 = End.X;

            // The names are swapped: x holds Z and y holds X. When the Z span is larger, a second
            // swap makes the loop always step along the longer axis.
            bool steep = System.Math.Abs( x2 - x1 ) > System.Math.Abs( y2 - y1 );

            if ( steep )
            {
                double t;
                t = y1; // swap y1, x1
                y1 = x1;
                x1 = t;
                t = y2; // swap y2, x2
                y2 = x2;
                x2 = t;
            }

            // Ordering the ends so that y1 <= y2 lets the loop count only upward.
            if ( y1 > y2 )
            {
                double t;
                t = y1; // swap y1, y2
                y1 = y2;
                y2 = t;
                t = x1; // swap x1, x2
                x1 = x2;
                x2 = t;
            }

            double dy = y2 - y1;
            double dx = System.Math.Abs( x2 - x1 );

            // Example with resolution 1 from (0,0,0) to (2,0,1): dy is 2, dx is 1 and error starts
            // at 1, giving (0,0,0), (1,0,0), (2,0,1), with the side coordinate stepping once error
            // drops below 0.
            double error = dy / 2;
            double ystep = x1 < x2 ? resolution : -1 * resolution;
            double x = x1;

            // y advances by resolution and stops once it passes y2, so the far end is emitted only
            // if the steps land on it exactly; every point has Y 0.
            for ( double y = y1; y <= y2; y+= resolution )
            {
                retVal.Add( new Vector3( steep ? x : y,0, steep ? y : x ) );

                error -= dx;

                if ( error < 0 )
                {
                    x += ystep;
                    error += dy;
                }
            }

            return retVal;
        }
    }
}
