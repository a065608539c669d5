/*
 * Static 2D geometry helpers on plain double coordinates. They cover orientation tests, distances
 * from a point to a point, segment, three-point arc or ellipse, angles, circle fitting, arc
 * bounding boxes, and containment or intersection tests. The segment distance uses Rotate90 and
 * Orientation to decide whether the nearest point is an end or an interior point. The arc distance
 * fits a circle through ArcFromPoints, which calls CircleFromPoints and then Angle, and falls back
 * to the segment distance for collinear points. Segment clipping loops over CompOutCode bit flags,
 * and no method keeps state between calls.
 */
using System;

namespace RenriNor.Helper
{
	public static class CompGeom
	{
        private const double Pi = 3.141592653589793;

		/// <summary>
		/// Outcode bits are distinct powers of two, so CompOutCode can OR one vertical and one
		/// horizontal flag into a single value.
		/// </summary>
		internal const int TopCode = 1;

		internal const int BottomCode = 2;

		internal const int RightCode = 4;

		internal const int LeftCode = 8;

		/// <summary>
		/// Returns the cross product of (b-a) and (c-a), which is twice the signed area of triangle
		/// abc; for a=(0,0), b=(1,0), c=(0,1) it returns 1.
		/// </summary>
		public static double AreaOfSquare(double ax, double ay, double bx, double by, double cx, double cy)
		{
			return ax * by + bx * cy + cx * ay - ax * cy - bx * ay - cx * by;
		}

		/// <summary>
		/// Three-way comparison; a NaN operand fails both tests and yields 0.
		/// </summary>
		private static int Compare(double x, double y)
		{
			int result;
			if (x < y)
			{
				result = -1;
			}
			else
			{
				if (x > y)
				{
					result = 1;
				}
				else
				{
					result = 0;
				}
			}
			return result;
		}

		/// <summary>
		/// Sign of the cross product of (a-b) and (a-c): 0 when collinear, and for a=(0,0),
		/// b=(1,0), c=(0,1) the products are 1 and 0, giving 1.
		/// </summary>
		public static int Orientation(double aX, double aY, double bX, double bY, double cX, double cY)
		{
			return CompGeom.Compare((aX - bX) * (aY - cY), (aY - bY) * (aX - cX));
		}

		/// <summary>
		/// Rotates a by 90 degrees about b, giving c = b + (-dy, dx); a=(1,0), b=(0,0) gives
		/// c=(0,1).
		/// </summary>
		public static void Rotate90(double aX, double aY, double bX, double bY, out double cX, out double cY)
		{
			double dx = aX - bX;
			double dy = aY - bY;
			cX = bX - dy;
			cY = bY + dx;
		}

        public static double Distance(double aX, double aY, double bX, double bY)
        {
            double dx = aX - bX;
            double dy = aY - bY;
            return Math.Sqrt((dx * dx) + (dy * dy));
        }

		/// <summary>
		/// Distance from point 0 to the segment from point 1 to point 2; a zero-length segment
		/// reduces to a point distance.
		/// </summary>
		public static double Distance(double x0, double y0, double x1, double y1, double x2, double y2)
		{
			double result;
			if (x1 == x2)
			{
				if (y1 == y2)
				{
					return CompGeom.Distance(x0, y0, x1, y1);
				}
			}
			double rotatedX;
			double rotatedY;
			// The rotated point lies on the perpendicular through point 1, so a positive
			// orientation means point 0 is beyond that end. For segment (0,0)-(1,0) and point
			// (-1,0), the rotated point is (0,1), the orientation is 1, and the result is 1.
			CompGeom.Rotate90(x2, y2, x1, y1, out rotatedX, out rotatedY);

			if (CompGeom.Orientation(x1, y1, rotatedX, rotatedY, x0, y0) > 0.0)
			{
				result = CompGeom.Distance(x1, y1, x0, y0);
			}
			else
			{
				// Same test at the other end, with the perpendicular through point 2.
				CompGeom.Rotate90(x1, y1, x2, y2, out rotatedX, out rotatedY);
			    if (CompGeom.Orientation(x2, y2, rotatedX, rotatedY, x0, y0) > 0.0)
			    {
			        result = CompGeom.Distance(x2, y2, x0, y0);
			    }
			    else
			    {
			        // Point 0 projects inside the segment, so the cross product over the segment
			        // length is the distance to the infinite line; the earlier return keeps the
			        // length nonzero here.
			        double cross = (x2 - x1) * (y1 - y0) - ((y2 - y1) * (x1 - x0));
			        double segmentLength = CompGeom.Distance(x1, y1, x2, y2);
			        if (segmentLength != 0.0)
			        {
			            cross /= segmentLength;
			        }
			        result = Math.Abs(cross);
			    }
			}
			return result;
		}

        /// <summary>
        /// Distance from point 0 to the arc through points 1, 2 and 3. Collinear points fall back
        /// to the segment from point 1 to point 3.
        /// </summary>
        public static double Distance(double x0, double y0, double x1, double y1, double x2, double y2, double x3, double y3)
        {
            // Swapping the ends puts the three points in positive orientation, so the arc runs in
            // increasing angle from point 1 to point 3.
            if (CompGeom.Orientation(x1, y1, x2, y2, x3, y3) < 0.0)
            {
                double swap = x3;
                x3 = x1;
                x1 = swap;
                swap = y3;
                y3 = y1;
                y1 = swap;
            }
            double result;
            if (CompGeom.ArcFromPoints(x1, y1, x2, y2, x3, y3, out var centerX, out var centerY, out var radius, out var startAngle, out var endAngle))
            {
                double dx = centerX - x0;
                double dy = centerY - y0;
                // Radial gap between the point and the full circle.
                double distanceToCircle = Math.Abs(Math.Sqrt(dx * dx + dy * dy) - radius);
                double pointAngle = CompGeom.Angle(centerX, centerY, centerX + 1.0, centerY, x0, y0);
                // Shifts angles so the arc starts at 0 and spans [0, endAngle]. Example: with
                // centre (0,0) and points (1,0), (0,1), (-1,0), the span is π. Point (0,2) at
                // angle π/2 gives 1, and point (0,-2) at 3π/2 lies outside the span, giving √5 to
                // the nearest end.
                endAngle -= startAngle;
                pointAngle -= startAngle;
                startAngle = 0.0;
                while (endAngle < 0.0)
                {
                    endAngle += Math.PI * 2;
                }
                while (pointAngle < 0.0)
                {
                    pointAngle += Math.PI * 2;
                }
                if (pointAngle <= endAngle)
                {
                    result = distanceToCircle;
                }
                else
                {
                    result = Math.Min(CompGeom.Distance(x0, y0, x1, y1), CompGeom.Distance(x0, y0, x3, y3));
                }
            }
            else
            {
                result = CompGeom.Distance(x0, y0, x1, y1, x3, y3);
            }
            return result;
        }

		/// <summary>
		/// Measures along the ray from the centre through the point, not along the true normal, so
		/// it is exact only on the axes and for circles. Example: a=2, b=1, point (3,0):
		/// scaledLength=3, the hit is at (2,0), and the result is 1.
		/// </summary>
		public static double DistanceToEllipse(double x0, double y0, double xc, double yc, double a, double b)
		{
			double result;
			if (a + b == 0.0)
			{
				result = CompGeom.Distance(x0, y0, xc, yc);
			}
			else
			{
				double dx = x0 - xc;
				double dy = y0 - yc;
				double scaledLength = Math.Sqrt(b * dx * b * dx + a * dy * a * dy);
				// Zero only when the point is at the centre, where the distance along the shorter
				// semi-axis is returned.
				if (scaledLength == 0.0)
				{
					result = Math.Min(a, b);
				}
				else
				{
					// Scaling (dx, dy) by ab over scaledLength puts the point on the ellipse,
					// since (t·dx/a)² + (t·dy/b)² then equals 1.
					double hitX = a * b * dx / Math.Sqrt(b * dx * b * dx + a * dy * a * dy);
					double hitY = a * b * dy / Math.Sqrt(b * dx * b * dx + a * dy * a * dy);
					result = Math.Sqrt((dx - hitX) * (dx - hitX) + (dy - hitY) * (dy - hitY));
				}
			}
			return result;
		}

		/// <summary>
		/// Angle at p from ray pq to ray pr, signed by the cross product and wrapped into [0, 2π].
		/// A zero-length ray gives 0. Example: p=(0,0), q=(1,0), r=(0,-1) gives acos 0 = π/2,
		/// negated and wrapped to 3π/2.
		/// </summary>
		public static double Angle(double px, double py, double qx, double qy, double rx, double ry)
		{
			double qDx = qx - px;
			double qDy = qy - py;
			double rDx = rx - px;
			double rDy = ry - py;
			double result;
			if ((qDx == 0.0 && qDy == 0.0) || (rDx == 0.0 && rDy == 0.0))
			{
				result = 0.0;
			}
			else
			{
				double qLengthSquared = qDx * qDx + qDy * qDy;
				double dotProduct = qDx * rDx + qDy * rDy;
				double cosine = dotProduct / Math.Sqrt(qLengthSquared * (rDx * rDx + rDy * rDy));
				// Rounding can push the cosine just past ±1, where Math.Acos would return NaN.
				if (cosine >= 1.0)
				{
					result = 0.0;
				}
				else
				{
					if (cosine <= -1.0)
					{
						result = Math.PI;
					}
					else
					{
						double angle = Math.Acos(cosine);
						if (qDx * rDy < qDy * rDx)
						{
							angle = -angle;
						}
						while (angle < 0.0)
						{
							angle += Math.PI * 2;
						}
						while (angle > Math.PI * 2)
						{
							angle -= Math.PI * 2;
						}
						result = angle;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Direction of the vector from (x2,y2) to (x1,y1), in (-π/2, 3π/2]. Example: (0,0) and
		/// (1,0) give atan 0 plus π = π. Equal points take the vertical branch and give π/2.
		/// </summary>
		public static double Angle(double x1, double y1, double x2, double y2)
		{
			double result;
			if (x2 == x1)
			{
				result = Math.PI / 2;
				if (y1 < y2)
				{
					result += Math.PI;
				}
			}
			else
			{
				double dx = x2 - x1;
				double slope = (y2 - y1) / dx;
				result = Math.Atan(slope);
				if (x1 < x2)
				{
					result += Math.PI;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns false with zero outputs when the points are collinear, since the determinant is
		/// then 0. The radius is rounded to a whole number, while the centre is not.
		/// </summary>
		public static bool CircleFromPoints(double p1X, double p1Y, double p2X, double p2Y, double p3X, double p3Y, out double sX, out double sY, out double r)
		{
			double dx2 = p2X - p1X;
			double dy2 = p2Y - p1Y;
			double dx3 = p3X - p1X;
			double dy3 = p3Y - p1Y;
			// Each right-hand side equals |p|² - |p1|², from the perpendicular bisector equation
			// 2(p - p1)·s = |p|² - |p1|².
			double rhs2 = dx2 * (p1X + p2X) + dy2 * (p1Y + p2Y);
			double rhs3 = dx3 * (p1X + p3X) + dy3 * (p1Y + p3Y);
			double determinant = 2.0 * (dx2 * (p3Y - p2Y) - dy2 * (p3X - p2X));
			bool result;
			if (determinant == 0.0)
			{
				sX = 0.0;
				sY = 0.0;
				r = 0.0;
				result = false;
			}
			else
			{
				// Cramer's rule on the two bisector equations. For (1,0), (0,1), (-1,0): both
				// right-hand sides are 0, the determinant is 4, and the centre is (0,0) with r=1.
				double centerX = (dy3 * rhs2 - dy2 * rhs3) / determinant;
				double centerY = (dx2 * rhs3 - dx3 * rhs2) / determinant;
				double dx = p1X - centerX;
				double dy = p1Y - centerY;
				r = Math.Round(Math.Sqrt(dx * dx + dy * dy));
				sX = centerX;
				sY = centerY;
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Start and end angles of points 1 and 3 around the fitted centre, measured from the +x
		/// direction by Angle. If the rounded radius is 0, the reference ray has zero length and
		/// both angles come out 0.
		/// </summary>
		public static bool ArcFromPoints(double p1X, double p1Y, double p2X, double p2Y, double p3X, double p3Y, out double sX, out double sY, out double r, out double alpha, out double beta)
		{
			bool hasCircle = CompGeom.CircleFromPoints(p1X, p1Y, p2X, p2Y, p3X, p3Y, out sX, out sY, out r);
			if (hasCircle)
			{
				alpha = CompGeom.Angle(sX, sY, sX + r, sY, p1X, p1Y);
				beta = CompGeom.Angle(sX, sY, sX + r, sY, p3X, p3Y);
			}
			else
			{
				alpha = 0.0;
				beta = 0.0;
			}
			return hasCircle;
		}

		/// <summary>
		/// Grows the box to include (x,y); top holds the smallest y and bottom the largest.
		/// </summary>
		private static void AddPoint(double x, double y, ref double left, ref double top, ref double right, ref double bottom)
		{
			left = System.Math.Min(x, left);
			right = System.Math.Max(x, right);
			top = System.Math.Min(y, top);
			bottom = System.Math.Max(y, bottom);
		}

		/// <summary>
		/// Bounding box of an arc: the box of its end points p and q, plus each axis-extreme circle
		/// point the arc passes. Angles π/2, π and 3π/2 map to (sx, sy+r), (sx-r, sy) and (sx,
		/// sy-r).
		/// </summary>
		public static void ArcRect(double px, double py, double qx, double qy, double sx, double sy, double r, double alpha, double beta, out double left, out double top, out double right, out double bottom)
		{
			left = System.Math.Min(px, qx);
			right = System.Math.Max(px, qx);
			top = System.Math.Min(py, qy);
			bottom = System.Math.Max(py, qy);
			// A non-wrapping arc [alpha, beta] cannot strictly contain angle 0, so only the three
			// other extremes are tested.
			if (alpha <= beta)
			{
				if (alpha < 1.5707963267948966 && beta > 1.5707963267948966)
				{
					CompGeom.AddPoint(sx, sy + r, ref left, ref top, ref right, ref bottom);
				}
				if (alpha < Pi && beta > Pi)
				{
					CompGeom.AddPoint(sx - r, sy, ref left, ref top, ref right, ref bottom);
				}
				if (alpha < 4.7123889803846897 && beta > 4.7123889803846897)
				{
					CompGeom.AddPoint(sx, sy - r, ref left, ref top, ref right, ref bottom);
				}
			}
			else
			{
				// When alpha > beta the arc passes angle 0, so the +x extreme is always added.
				// Each other extreme is added when it lies in [alpha, 2π) or [0, beta].
				CompGeom.AddPoint(sx + r, sy, ref left, ref top, ref right, ref bottom);
				if (!(beta < 1.5707963267948966) || !(alpha > 1.5707963267948966))
				{
					CompGeom.AddPoint(sx, sy + r, ref left, ref top, ref right, ref bottom);
				}
				if (!(beta < Pi) || !(alpha > Pi))
				{
					CompGeom.AddPoint(sx - r, sy, ref left, ref top, ref right, ref bottom);
				}
				if (!(beta < 4.7123889803846897) || !(alpha > 4.7123889803846897))
				{
					CompGeom.AddPoint(sx, sy - r, ref left, ref top, ref right, ref bottom);
				}
				if (!(beta < 6.2831853071795862) || !(alpha > 6.2831853071795862))
				{
					CompGeom.AddPoint(sx + r, sy, ref left, ref top, ref right, ref bottom);
				}
			}
		}

		/// <summary>
		/// Tests q against the ellipse inscribed in the box with corners p1 and p2; corner order
		/// does not matter because the radii are squared. Box (0,0)-(4,2) and point (3,1) give 0.25
		/// ≤ 1, so true. A zero width or height gives false.
		/// </summary>
		public static bool InEllipse(double p1X, double p1Y, double p2X, double p2Y, double qX, double qY)
		{
			double radiusX = (p2X - p1X) / 2.0;
			double radiusY = (p2Y - p1Y) / 2.0;
			double centerX = p1X + radiusX;
			double centerY = p1Y + radiusY;
			double dx = qX - centerX;
			double dy = qY - centerY;
			bool result;
			if (radiusX * radiusX == 0.0 || radiusY * radiusY == 0.0)
			{
				result = false;
			}
			else
			{
				result = (dx * dx / (radiusX * radiusX) + dy * dy / (radiusY * radiusY) <= 1.0);
			}
			return result;
		}

		public static bool NearPoint(double x1, double y1, double x2, double y2, double dist)
		{
			// Square test: true only when |x2-x1| and |y2-y1| are both strictly below dist, so a
			// dist of zero or less is always false.
			return dist > x2 - x1 && dist > y2 - y1 && dist > x1 - x2 && dist > y1 - y2;
		}

		/// <summary>
		/// Offset of length dif perpendicular to the segment, (dif·dy/len, -dif·dx/len), rounded to
		/// integers. Segment (0,0)-(10,0) with dif 2 gives (0,-2), and a zero-length segment gives
		/// (0,0).
		/// </summary>
		public static void DifXY(double dif, int x1, int y1, int x2, int y2, out int dX, out int dY)
		{
			double deltaX = x2 - x1;
			double deltaY = y2 - y1;
			double length = deltaX * deltaX + deltaY * deltaY;
			if (length > 0.0)
			{
				length = Math.Sqrt(length);
				dX = (int)Math.Round(dif * deltaY / length);
				dY = (int)(-Math.Round(dif * deltaX / length));
			}
			else
			{
				dX = 0;
				dY = 0;
			}
		}

		/// <summary>
		/// Same perpendicular offset as the integer overload, still rounded to whole numbers.
		/// </summary>
		public static void DifXY(double dif, double x1, double y1, double x2, double y2, out double dX, out double dY)
		{
			double deltaX = x2 - x1;
			double deltaY = y2 - y1;
			double length = deltaX * deltaX + deltaY * deltaY;
			if (length > 0.0)
			{
				length = Math.Sqrt(length);
				dX = Math.Round(dif * deltaY / length);
				dY = -Math.Round(dif * deltaX / length);
			}
			else
			{
				dX = 0.0;
				dY = 0.0;
			}
		}

		/// <summary>
		/// Bounds are inclusive, so a point inside or on the edge gets code 0. Each axis sets at
		/// most one flag.
		/// </summary>
		internal static long CompOutCode(double X, double Y, double XMin, double XMax, double YMin, double YMax)
		{
			long outCode = 0L;
			if (Y > YMax)
			{
				outCode |= TopCode;
			}
			else
			{
				if (Y < YMin)
				{
					outCode |= BottomCode;
				}
			}
			if (X > XMax)
			{
				outCode |= RightCode;
			}
			else
			{
				if (X < XMin)
				{
					outCode |= LeftCode;
				}
			}
			return outCode;
		}

		/// <summary>
		/// Yes/no form: the clipped end points go into local copies and are discarded.
		/// </summary>
		public static bool IntersectionOfRectAndSegment(double rLeft, double rTop, double rRight, double rBottom, double x1, double y1, double x2, double y2)
		{
			return CompGeom.IntersectionOfRectAndSegmentEx(rLeft, rTop, rRight, rBottom, ref x1, ref y1, ref x2, ref y2);
		}

		/// <summary>
		/// Clips the segment to the rectangle in place and returns true if any part remains. The
		/// rectangle's top and bottom are passed to CompOutCode as YMin and YMax. Example: rect
		/// (0,0)-(10,10) and segment (-5,5)-(5,5) give LeftCode, so (-5,5) moves to (0,5), its code
		/// becomes 0, and the result is true.
		/// </summary>
		public static bool IntersectionOfRectAndSegmentEx(double rLeft, double rTop, double rRight, double rBottom, ref double x1, ref double y1, ref double x2, ref double y2)
		{
			bool result = false;
			bool done = false;
			long outCode1 = CompGeom.CompOutCode(x1, y1, rLeft, rRight, rTop, rBottom);
			long outCode2 = CompGeom.CompOutCode(x2, y2, rLeft, rRight, rTop, rBottom);
			do
			{
				if ((outCode1 | outCode2) == 0L)
				{
					result = true;
					done = true;
				}
				else
				{
					// A shared flag puts both ends beyond the same edge, so nothing can be inside.
					if ((outCode1 & outCode2) != 0L)
					{
						done = true;
					}
					else
					{
						long outsideCode;
						if (outCode1 != 0L)
						{
							outsideCode = outCode1;
						}
						else
						{
							outsideCode = outCode2;
						}
						double clipX;
						double clipY;
						// The moved end has this flag and the other end does not, so y1 and y2 (or
						// x1 and x2 below) differ and the division is defined.
						if ((outsideCode & TopCode) != 0L)
						{
							clipX = x1 + (x2 - x1) * (rBottom - y1) / (y2 - y1);
							clipY = rBottom;
						}
						else
						{
							if ((outsideCode & BottomCode) != 0L)
							{
								clipX = x1 + (x2 - x1) * (rTop - y1) / (y2 - y1);
								clipY = rTop;
							}
							else
							{
								if ((outsideCode & RightCode) != 0L)
								{
									clipY = y1 + (y2 - y1) * (rRight - x1) / (x2 - x1);
									clipX = rRight;
								}
								else
								{
									clipY = y1 + (y2 - y1) * (rLeft - x1) / (x2 - x1);
									clipX = rLeft;
								}
							}
						}
						// Recomputing the code of the moved end drives the loop until it accepts
						// or rejects.
						if (outsideCode == outCode1)
						{
							x1 = clipX;
							y1 = clipY;
							outCode1 = CompGeom.CompOutCode(x1, y1, rLeft, rRight, rTop, rBottom);
						}
						else
						{
							x2 = clipX;
							y2 = clipY;
							outCode2 = CompGeom.CompOutCode(x2, y2, rLeft, rRight, rTop, rBottom);
						}
					}
				}
			}
			while (!done);
			return result;
		}

		public static bool InRectangle(double left, double top, double right, double bottom, double x, double y)
		{
			// Corners may come in any order; edges count as inside.
			return x >= System.Math.Min(left, right) && x <= System.Math.Max(left, right) && y >= System.Math.Min(top, bottom) && y <= System.Math.Max(top, bottom);
		}

		private static double Sign(double p1x, double p1y, double p2x, double p2y, double p3x, double p3y)
		{
			// Cross product of (p1-p3) and (p2-p3).
			return (p1x - p3x) * (p2y - p3y) - (p2x - p3x) * (p1y - p3y);
		}

		/// <summary>
		/// Inside when all three edge signs agree. A zero sign counts with the non-negative group,
		/// so for a point on an edge the result depends on the vertex order.
		/// </summary>
		public static bool InTriangle(double ptx, double pty, double v1x, double v1y, double v2x, double v2y, double v3x, double v3y)
		{
			bool negative1 = CompGeom.Sign(ptx, pty, v1x, v1y, v2x, v2y) < 0.0;
			bool negative2 = CompGeom.Sign(ptx, pty, v2x, v2y, v3x, v3y) < 0.0;
			bool negative3 = CompGeom.Sign(ptx, pty, v3x, v3y, v1x, v1y) < 0.0;
			return negative1 == negative2 && negative2 == negative3;
		}

		/// <summary>
		/// Overlap box of two rectangles given with left&lt;right and top&lt;bottom. Touching edges
		/// give false, and the outputs are set even when there is no overlap.
		/// </summary>
		public static bool IntersectionOfTwoRectangles(double r1Left, double r1Top, double r1Right, double r1Bottom, double r2Left, double r2Top, double r2Right, double r2Bottom, out double left, out double top, out double right, out double bottom)
		{
			left = System.Math.Max(r1Left, r2Left);
			right = System.Math.Min(r1Right, r2Right);
			top = System.Math.Max(r1Top, r2Top);
			bottom = System.Math.Min(r1Bottom, r2Bottom);
			return left < right && top < bottom;
		}

		public static bool IntersectionOfTwoRectangles(double r1Left, double r1Top, double r1Right, double r1Bottom, double r2Left, double r2Top, double r2Right, double r2Bottom)
		{
			return CompGeom.IntersectionOfTwoRectangles(r1Left, r1Top, r1Right, r1Bottom, r2Left, r2Top, r2Right, r2Bottom, out _, out _, out _, out _);
		}

		/// <summary>
		/// Inclusive bounding-box test of k against segment ij. It is called only after a zero
		/// direction has shown that k is collinear.
		/// </summary>
		private static bool IsOnSegment(double xi, double yi, double xj, double yj, double xk, double yk)
		{
			bool result;
			if ((xi > xk && xj > xk) || (xk > xi && xk > xj) || (yi > yk && yj > yk) || (yk > yi && yk > yj))
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Returns 1 when the cross product of (j-i) and (k-i) is positive, -1 when negative, and 0
		/// when collinear.
		/// </summary>
		private static int ComputeDirection(double xi, double yi, double xj, double yj, double xk, double yk)
		{
			double lhs = (xk - xi) * (yj - yi);
			double rhs = (xj - xi) * (yk - yi);
			int result;
			if (lhs < rhs)
			{
				result = 1;
			}
			else
			{
				if (lhs > rhs)
				{
					result = -1;
				}
				else
				{
					result = 0;
				}
			}
			return result;
		}

		/// <summary>
		/// True for a proper crossing, where each segment's ends lie strictly on opposite sides of
		/// the other's line, or when a collinear end lies within the other segment. Example:
		/// (0,0)-(2,2) and (0,2)-(2,0) cross. A touch at an end point is caught by the
		/// zero-direction terms.
		/// </summary>
		public static bool IsIntersectionOfTwoSegments(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4)
		{
			int direction1 = CompGeom.ComputeDirection(x3, y3, x4, y4, x1, y1);
			int direction2 = CompGeom.ComputeDirection(x3, y3, x4, y4, x2, y2);
			int direction3 = CompGeom.ComputeDirection(x1, y1, x2, y2, x3, y3);
			int direction4 = CompGeom.ComputeDirection(x1, y1, x2, y2, x4, y4);
			return (((direction1 > 0 && direction2 < 0) || (direction1 < 0 && direction2 > 0)) && ((direction3 > 0 && direction4 < 0) || (direction3 < 0 && direction4 > 0)))
				|| (direction1 == 0 && CompGeom.IsOnSegment(x3, y3, x4, y4, x1, y1))
				|| (direction2 == 0 && CompGeom.IsOnSegment(x3, y3, x4, y4, x2, y2))
				|| (direction3 == 0 && CompGeom.IsOnSegment(x1, y1, x2, y2, x3, y3))
				|| (direction4 == 0 && CompGeom.IsOnSegment(x1, y1, x2, y2, x4, y4));
		}
	}
}
