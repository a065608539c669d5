using System;

namespace RenriNor.Helper
{
	public static class CompGeom
	{
        private const double Pi = 3.141592653589793;

		internal const int TopCode = 1;

		internal const int BottomCode = 2;

		internal const int RightCode = 4;

		internal const int LeftCode = 8;

		public static double AreaOfSquare(double ax, double ay, double bx, double by, double cx, double cy)
		{
			// Returns twice the signed area of triangle abc, positive when counterclockwise in
			// y-up axes. Example: (0,0),(1,0),(0,1) gives 1, twice the area 0.5.
			return ax * by + bx * cy + cx * ay - ax * cy - bx * ay - cx * by;
		}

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
		/// Sign of the cross product of (a-b) and (a-c): -1, 0 or 1. Callers compare the result
		/// with 0.0; 0 means the three points are collinear.
		/// </summary>
		public static int Orientation(double aX, double aY, double bX, double bY, double cX, double cY)
		{
			return CompGeom.Compare((aX - bX) * (aY - cY), (aY - bY) * (aX - cX));
		}

		/// <summary>
		/// Rotates a by 90 degrees about b and writes the result to c. Example: a=(1,0), b=(0,0)
		/// gives c=(0,1).
		/// </summary>
		public static void Rotate90(double aX, double aY, double bX, double bY, out double cX, out double cY)
		{
			double num = bX;
			double num2 = bY;
			double num3 = aX - num;
			double num4 = aY - num2;
			cX = num - num4;
			cY = num2 + num3;
		}

        public static double Distance(double aX, double aY, double bX, double bY)
        {
            double num3 = aX - bX;
            double num4 = aY - bY;
            double num6 = (num3 * num3) + (num4 * num4);
            return Math.Sqrt(num6);
        }

		/// <summary>
		/// Distance from (x0,y0) to the segment from (x1,y1) to (x2,y2). A segment whose two ends
		/// coincide is treated as a point.
		/// </summary>
		public static double Distance(double x0, double y0, double x1, double y1, double x2, double y2)
		{
			double result;
			if (x1 == x2)
			{
				if (y1 == y2)
				{
					result = CompGeom.Distance(x0, y0, x1, y1);
					return result;
				}
			}
			double num;
			double num2;
			// The line through x1 and its rotated point is perpendicular to the segment at x1. A
			// point on the far side of it lies beyond that end, so the end point is nearest.
			CompGeom.Rotate90(x2, y2, x1, y1, out num, out num2);

			if (CompGeom.Orientation(x1, y1, num, num2, x0, y0) > 0.0)
			{
				result = CompGeom.Distance(x1, y1, x0, y0);
			}
			else
			{
				CompGeom.Rotate90(x1, y1, x2, y2, out num, out num2);
			    if (CompGeom.Orientation(x2, y2, num, num2, x0, y0) > 0.0)
			    {
			        result = CompGeom.Distance(x2, y2, x0, y0);
			    }
			    else
			    {
			        // Cross product divided by the segment length gives the perpendicular distance
			        // to the line. The zero check only guards the division; equal ends already
			        // returned above.
			        double num3 = (x2 - x1) * (y1 - y0) - ((y2 - y1) * (x1 - x0));
			        double num4 = CompGeom.Distance(x1, y1, x2, y2);
			        if (num4 != 0.0)
			        {
			            num3 /= num4;
			        }
			        result = Math.Abs(num3);
			    }
			}
			return result;
		}

        /// <summary>
        /// Distance from (x0,y0) to the arc that runs from (x1,y1) through (x2,y2) to (x3,y3). If
        /// the three points are collinear, the segment from the first to the last point is measured
        /// instead.
        /// </summary>
        public static double Distance(double x0, double y0, double x1, double y1, double x2, double y2, double x3, double y3)
        {
            // Swaps the ends so the arc always runs counterclockwise from x1 to x3, which the
            // angle test below relies on.
            if (CompGeom.Orientation(x1, y1, x2, y2, x3, y3) < 0.0)
            {
                double num = x3;
                x3 = x1;
                x1 = num;
                num = y3;
                y3 = y1;
                y1 = num;
            }
            double result;
            if (CompGeom.ArcFromPoints(x1, y1, x2, y2, x3, y3, out var num2, out var num3, out var num4, out var num5, out var num6))
            {
                double num7 = num2 - x0;
                double num8 = num3 - y0;
                double num9 = Math.Abs(Math.Sqrt(num7 * num7 + num8 * num8) - num4);
                double num10 = CompGeom.Angle(num2, num3, num2 + 1.0, num3, x0, y0);
                // Shifts both angles so the arc starts at 0, then wraps them into [0, 2π). The
                // point lies within the sweep exactly when its angle is not past the end angle.
                num6 -= num5;
                num10 -= num5;
                num5 = 0.0;
                while (num6 < 0.0)
                {
                    num6 += Math.PI * 2;
                }
                while (num10 < 0.0)
                {
                    num10 += Math.PI * 2;
                }
                if (num10 <= num6)
                {
                    result = num9;
                }
                else
                {
                    // Outside the sweep, the nearest point of the arc is one of its ends.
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
		/// it is exact only on the axes and for circles. Example: a=2, b=1, point (3,0): num3=3,
		/// the hit is at (2,0), and the result is 1.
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
				double num = x0 - xc;
				double num2 = y0 - yc;
				double num3 = Math.Sqrt(b * num * b * num + a * num2 * a * num2);
				// The point is at the centre, where the ray has no direction.
				if (num3 == 0.0)
				{
					result = Math.Min(a, b);
				}
				else
				{
					double num4 = a * b * num / Math.Sqrt(b * num * b * num + a * num2 * a * num2);
					double num5 = a * b * num2 / Math.Sqrt(b * num * b * num + a * num2 * a * num2);
					result = Math.Sqrt((num - num4) * (num - num4) + (num2 - num5) * (num2 - num5));
				}
			}
			return result;
		}

		/// <summary>
		/// Counterclockwise angle from pq to pr around p, in [0, 2π]. It returns 0 if either vector
		/// has zero length.
		/// </summary>
		public static double Angle(double px, double py, double qx, double qy, double rx, double ry)
		{
			double num = qx - px;
			double num2 = qy - py;
			double num3 = rx - px;
			double num4 = ry - py;
			double result;
			if ((num == 0.0 && num2 == 0.0) || (num3 == 0.0 && num4 == 0.0))
			{
				result = 0.0;
			}
			else
			{
				double num5 = num * num + num2 * num2;
				double num6 = num * num3 + num2 * num4;
				double num7 = num6 / Math.Sqrt(num5 * (num3 * num3 + num4 * num4));
				// Rounding can push the cosine slightly outside [-1,1], and Acos would then return
				// NaN.
				if (num7 >= 1.0)
				{
					result = 0.0;
				}
				else
				{
					if (num7 <= -1.0)
					{
						result = Math.PI;
					}
					else
					{
						double num8 = Math.Acos(num7);
						// A negative cross product means r lies clockwise of q, so the angle is
						// reflected before wrapping.
						if (num * num4 < num2 * num3)
						{
							num8 = -num8;
						}
						while (num8 < 0.0)
						{
							num8 += Math.PI * 2;
						}
						while (num8 > Math.PI * 2)
						{
							num8 -= Math.PI * 2;
						}
						result = num8;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Direction of point 1 as seen from point 2, in [-π/2, 3π/2). Example: (0,0),(1,0) gives
		/// atan(0)+π = π. A vertical pair gives π/2 or 3π/2 and avoids dividing by zero.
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
				double num = x2 - x1;
				double d = (y2 - y1) / num;
				result = Math.Atan(d);
				if (x1 < x2)
				{
					result += Math.PI;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns false with zero outputs when the points are collinear, since num7 is then 0. The
		/// radius is rounded to a whole number, while the centre is not.
		/// </summary>
		public static bool CircleFromPoints(double p1X, double p1Y, double p2X, double p2Y, double p3X, double p3Y, out double sX, out double sY, out double r)
		{
			double num = p2X - p1X;
			double num2 = p2Y - p1Y;
			double num3 = p3X - p1X;
			double num4 = p3Y - p1Y;
			double num5 = num * (p1X + p2X) + num2 * (p1Y + p2Y);
			double num6 = num3 * (p1X + p3X) + num4 * (p1Y + p3Y);
			double num7 = 2.0 * (num * (p3Y - p2Y) - num2 * (p3X - p2X));
			bool result;
			if (num7 == 0.0)
			{
				sX = 0.0;
				sY = 0.0;
				r = 0.0;
				result = false;
			}
			else
			{
				double num8 = (num4 * num5 - num2 * num6) / num7;
				double num9 = (num * num6 - num3 * num5) / num7;
				double num10 = p1X - num8;
				double num11 = p1Y - num9;
				r = Math.Round(Math.Sqrt(num10 * num10 + num11 * num11));
				sX = num8;
				sY = num9;
				result = true;
			}
			return result;
		}

		public static bool ArcFromPoints(double p1X, double p1Y, double p2X, double p2Y, double p3X, double p3Y, out double sX, out double sY, out double r, out double alpha, out double beta)
		{
			bool flag = CompGeom.CircleFromPoints(p1X, p1Y, p2X, p2Y, p3X, p3Y, out sX, out sY, out r);
			if (flag)
			{
				// Angles are measured counterclockwise from the +x direction, so alpha belongs to
				// the first point and beta to the last.
				alpha = CompGeom.Angle(sX, sY, sX + r, sY, p1X, p1Y);
				beta = CompGeom.Angle(sX, sY, sX + r, sY, p3X, p3Y);
			}
			else
			{
				alpha = 0.0;
				beta = 0.0;
			}
			return flag;
		}

		private static void AddPoint(double x, double y, ref double left, ref double top, ref double right, ref double bottom)
		{
			left = System.Math.Min(x, left);
			right = System.Math.Max(x, right);
			top = System.Math.Min(y, top);
			bottom = System.Math.Max(y, bottom);
		}

		/// <summary>
		/// Bounding box of an arc. It starts from the two end points and adds each axis extreme
		/// (angles 0, π/2, π and 3π/2) that the sweep passes. The extreme at π/2 adds sy + r, so y
		/// grows with the angle.
		/// </summary>
		public static void ArcRect(double px, double py, double qx, double qy, double sx, double sy, double r, double alpha, double beta, out double left, out double top, out double right, out double bottom)
		{
			left = System.Math.Min(px, qx);
			right = System.Math.Max(px, qx);
			top = System.Math.Min(py, qy);
			bottom = System.Math.Max(py, qy);
			if (alpha <= beta)
			{
				if (alpha < 1.5707963267948966 && beta > 1.5707963267948966)
				{
					CompGeom.AddPoint(sx, sy + r, ref left, ref top, ref right, ref bottom);
				}
				if (alpha < 3.1415926535897931 && beta > 3.1415926535897931)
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
				// When alpha > beta the sweep wraps through angle 0, so the +x extreme is always
				// included.
				CompGeom.AddPoint(sx + r, sy, ref left, ref top, ref right, ref bottom);
				if (!(beta < 1.5707963267948966) || !(alpha > 1.5707963267948966))
				{
					CompGeom.AddPoint(sx, sy + r, ref left, ref top, ref right, ref bottom);
				}
				if (!(beta < 3.1415926535897931) || !(alpha > 3.1415926535897931))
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
		/// Tests q against the ellipse inscribed in the box p1 to p2, boundary included. A box of
		/// zero width or height contains no point.
		/// </summary>
		public static bool InEllipse(double p1X, double p1Y, double p2X, double p2Y, double qX, double qY)
		{
			double num = (p2X - p1X) / 2.0;
			double num2 = (p2Y - p1Y) / 2.0;
			double num3 = p1X + num;
			double num4 = p1Y + num2;
			double num5 = qX - num3;
			double num6 = qY - num4;
			bool result;
			if (num * num == 0.0 || num2 * num2 == 0.0)
			{
				result = false;
			}
			else
			{
				result = (num5 * num5 / (num * num) + num6 * num6 / (num2 * num2) <= 1.0);
			}
			return result;
		}

		public static bool NearPoint(double x1, double y1, double x2, double y2, double dist)
		{
			// Strict comparison per axis, so this is a square of half-side dist, not a circle.
			return dist > x2 - x1 && dist > y2 - y1 && dist > x1 - x2 && dist > y1 - y2;
		}

		/// <summary>
		/// Offset of length dif perpendicular to the direction from point 1 to point 2, rounded to
		/// whole units. Example: (0,0) to (10,0) with dif 5 gives (0,-5). Coincident points give
		/// (0,0).
		/// </summary>
		public static void DifXY(double dif, int x1, int y1, int x2, int y2, out int dX, out int dY)
		{
			double num = (double)(x2 - x1);
			double num2 = (double)(y2 - y1);
			double num3 = num * num + num2 * num2;
			if (num3 > 0.0)
			{
				num3 = Math.Sqrt(num3);
				dX = (int)Math.Round(dif * num2 / num3);
				dY = (int)(-Math.Round(dif * num / num3));
			}
			else
			{
				dX = 0;
				dY = 0;
			}
		}

		public static void DifXY(double dif, double x1, double y1, double x2, double y2, out double dX, out double dY)
		{
			double num = x2 - x1;
			double num2 = y2 - y1;
			double num3 = num * num + num2 * num2;
			if (num3 > 0.0)
			{
				num3 = Math.Sqrt(num3);
				dX = Math.Round(dif * num2 / num3);
				dY = -Math.Round(dif * num / num3);
			}
			else
			{
				dX = 0.0;
				dY = 0.0;
			}
		}

		/// <summary>
		/// Region code for line clipping. The bits match TopCode, BottomCode, RightCode and
		/// LeftCode, and each axis sets at most one bit.
		/// </summary>
		internal static long CompOutCode(double X, double Y, double XMin, double XMax, double YMin, double YMax)
		{
			long num = 0L;
			if (Y > YMax)
			{
				num |= 1L;
			}
			else
			{
				if (Y < YMin)
				{
					num |= 2L;
				}
			}
			if (X > XMax)
			{
				num |= 4L;
			}
			else
			{
				if (X < XMin)
				{
					num |= 8L;
				}
			}
			return num;
		}

		public static bool IntersectionOfRectAndSegment(double rLeft, double rTop, double rRight, double rBottom, double x1, double y1, double x2, double y2)
		{
			return CompGeom.IntersectionOfRectAndSegmentEx(rLeft, rTop, rRight, rBottom, ref x1, ref y1, ref x2, ref y2);
		}

		/// <summary>
		/// Clips the segment to the rectangle in place by repeatedly moving an outside end onto the
		/// border. A set bit for an axis means the ends differ on that axis, so the divisions below
		/// are never by zero. It returns false when both ends share an outside side, and in that
		/// case the coordinates may already be partly moved.
		/// </summary>
		public static bool IntersectionOfRectAndSegmentEx(double rLeft, double rTop, double rRight, double rBottom, ref double x1, ref double y1, ref double x2, ref double y2)
		{
			bool result = false;
			bool flag = false;
			// rTop is passed as the lower y limit and rBottom as the upper, so the rectangle must
			// satisfy top <= bottom.
			long num9 = CompGeom.CompOutCode(x1, y1, rLeft, rRight, rTop, rBottom);
			long num10 = CompGeom.CompOutCode(x2, y2, rLeft, rRight, rTop, rBottom);
			do
			{
				if ((num9 | num10) == 0L)
				{
					result = true;
					flag = true;
				}
				else
				{
					if ((num9 & num10) != 0L)
					{
						flag = true;
					}
					else
					{
						long num11;
						if (num9 != 0L)
						{
							num11 = num9;
						}
						else
						{
							num11 = num10;
						}
						double num12;
						double num13;
						if ((num11 & 1L) != 0L)
						{
							num12 = x1 + (x2 - x1) * (rBottom - y1) / (y2 - y1);
							num13 = rBottom;
						}
						else
						{
							if ((num11 & 2L) != 0L)
							{
								num12 = x1 + (x2 - x1) * (rTop - y1) / (y2 - y1);
								num13 = rTop;
							}
							else
							{
								if ((num11 & 4L) != 0L)
								{
									num13 = y1 + (y2 - y1) * (rRight - x1) / (x2 - x1);
									num12 = rRight;
								}
								else
								{
									num13 = y1 + (y2 - y1) * (rLeft - x1) / (x2 - x1);
									num12 = rLeft;
								}
							}
						}
						// Always moves the end that is still outside. That end's code is
						// recomputed, so each pass clears at least one bit and the loop ends.
						if (num11 == num9)
						{
							x1 = num12;
							y1 = num13;
							num9 = CompGeom.CompOutCode(x1, y1, rLeft, rRight, rTop, rBottom);
						}
						else
						{
							x2 = num12;
							y2 = num13;
							num10 = CompGeom.CompOutCode(x2, y2, rLeft, rRight, rTop, rBottom);
						}
					}
				}
			}
			while (!flag);
			return result;
		}

		public static bool InRectangle(double left, double top, double right, double bottom, double x, double y)
		{
			return x >= System.Math.Min(left, right) && x <= System.Math.Max(left, right) && y >= System.Math.Min(top, bottom) && y <= System.Math.Max(top, bottom);
		}

		private static double Sign(double p1x, double p1y, double p2x, double p2y, double p3x, double p3y)
		{
			return (p1x - p3x) * (p2y - p3y) - (p2x - p3x) * (p1y - p3y);
		}

		public static bool InTriangle(double ptx, double pty, double v1x, double v1y, double v2x, double v2y, double v3x, double v3y)
		{
			// All three edge signs must match. A point exactly on an edge has sign 0, which counts
			// as not negative.
			bool flag = CompGeom.Sign(ptx, pty, v1x, v1y, v2x, v2y) < 0.0;
			bool flag2 = CompGeom.Sign(ptx, pty, v2x, v2y, v3x, v3y) < 0.0;
			bool flag3 = CompGeom.Sign(ptx, pty, v3x, v3y, v1x, v1y) < 0.0;
			return flag == flag2 && flag2 == flag3;
		}

		public static bool IntersectionOfTwoRectangles(double r1Left, double r1Top, double r1Right, double r1Bottom, double r2Left, double r2Top, double r2Right, double r2Bottom, out double left, out double top, out double right, out double bottom)
		{
			left = System.Math.Max(r1Left, r2Left);
			right = System.Math.Min(r1Right, r2Right);
			top = System.Math.Max(r1Top, r2Top);
			bottom = System.Math.Min(r1Bottom, r2Bottom);
			// Strict comparison, so rectangles that only touch along an edge or corner do not
			// intersect.
			return left < right && top < bottom;
		}

		public static bool IntersectionOfTwoRectangles(double r1Left, double r1Top, double r1Right, double r1Bottom, double r2Left, double r2Top, double r2Right, double r2Bottom)
		{
			double num;
			double num2;
			double num3;
			double num4;
			return CompGeom.IntersectionOfTwoRectangles(r1Left, r1Top, r1Right, r1Bottom, r2Left, r2Top, r2Right, r2Bottom, out num, out num2, out num3, out num4);
		}

		/// <summary>
		/// Bounding-box check only. It is valid because callers use it only after finding the three
		/// points collinear.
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

		private static int ComputeDirection(double xi, double yi, double xj, double yj, double xk, double yk)
		{
			double num = (xk - xi) * (yj - yi);
			double num2 = (xj - xi) * (yk - yi);
			int result;
			if (num < num2)
			{
				result = 1;
			}
			else
			{
				if (num > num2)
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

		public static bool IsIntersectionOfTwoSegments(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4)
		{
			int num = CompGeom.ComputeDirection(x3, y3, x4, y4, x1, y1);
			int num2 = CompGeom.ComputeDirection(x3, y3, x4, y4, x2, y2);
			int num3 = CompGeom.ComputeDirection(x1, y1, x2, y2, x3, y3);
			int num4 = CompGeom.ComputeDirection(x1, y1, x2, y2, x4, y4);
			// Either the segments straddle each other properly, or an end point lies on the other
			// segment, which covers touching and collinear overlap.
			return (((num > 0 && num2 < 0) || (num < 0 && num2 > 0)) && ((num3 > 0 && num4 < 0) || (num3 < 0 && num4 > 0)))
				|| (num == 0 && CompGeom.IsOnSegment(x3, y3, x4, y4, x1, y1))
				|| (num2 == 0 && CompGeom.IsOnSegment(x3, y3, x4, y4, x2, y2))
				|| (num3 == 0 && CompGeom.IsOnSegment(x1, y1, x2, y2, x3, y3))
				|| (num4 == 0 && CompGeom.IsOnSegment(x1, y1, x2, y2, x4, y4));
		}
	}
}
