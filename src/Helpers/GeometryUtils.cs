/*
 * Plane-geometry helpers on WPF points and vectors. Lines are kept as (a, b, c) tuples meaning a·x
 * + b·y = c, built from two points by GetLineEquationCoeficients. Those tuples are then passed to
 * the intersection, point-to-line distance, same-side and segment-search methods. Angles are in
 * degrees unless a method converts them to radians. A separate check tests whether every path of
 * an ArcGIS polyline is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using Welnevel.Ted.Editor.Managers.Projects;
using Polyline = ESRI.ArcGIS.Client.Geometry.Polyline;

namespace Welnevel.Ted.Editor.Helpers
{
	public static class GeometryUtils
	{
		public static Tuple<double, double, double> GetLineEquationCoeficients(Point point1, Point point2)
		{
		return GetLineEquationCoeficients(point1.X, point1.Y, point2.X, point2.Y);
		}

		public static Tuple<double, double, double> GetLineEquationCoeficients(double x1, double y1, double x2, double y2)
		{
			Vector vector = GetLineVector(x1, y1, x2, y2);
			double a = vector.X;
			double b = vector.Y;
			double c = a * x1 + b * y1;
			return new Tuple<double, double, double>(a, b, c);
		}

		public static Vector GetLineVector(double x1, double y1, double x2, double y2)
		{
			// Swapping and negating the differences yields a vector perpendicular to the segment
			// from point 1 to point 2.
			double a = y2 - y1;
			double b = x1 - x2;
			return new Vector(a, b);
		}

		public static Vector GetOrthogonalVector(Vector vector)
		{
			// Turns (x, y) into (y, −x), a quarter turn of the input vector.
			return new Vector(vector.Y, -1 * vector.X);
		}
		
		public static Point GetLinesIntersection(double a1, double b1, double c1, double a2, double b2, double c2)
		{
			//Cramerovo pravidlo 
			double D = a1 * b2 - a2 * b1;
			// The 0.01 limit is absolute and not scaled by the coefficients, so nearly parallel
			// lines with small coefficients are also rejected.
			if (Math.Abs(D) < 0.01) 
			{
				throw new ArgumentException("Lines are parallel");
			}
			
			// For x = 1 (1, 0, 1) and y = 2 (0, 1, 2): D = 1, Dx = 1 and Dy = 2, which gives the
			// point (1, 2).
			double Dx = c1 * b2 - c2 * b1;
			double Dy = a1 * c2 - a2 * c1;

			double x = Dx / D;
			double y = Dy / D;

			return new Point(x, y);
		}
		
		public static Point GetLinesIntersection(Tuple<double, double, double> line1, Tuple<double, double, double> line2)
		{
			return GetLinesIntersection(line1.Item1, line1.Item2, line1.Item3, line2.Item1, line2.Item2, line2.Item3);
		}
		
		
		public static double CalculateVertexDistance(Point a, Point b)
		{
			return CalculateVertexDistance(a.X, a.Y, b.X, b.Y);
		}
		
		/// <summary>
		/// Pitagorova veta
		/// </summary>
		public static double CalculateVertexDistance(double aX, double aY, double bX, double bY)
		{
			// Euclidean distance. For example, (0,0) to (3,4) gives 5.
			return Math.Sqrt(Math.Pow(aX - bX, 2) + Math.Pow(aY - bY, 2));
		}
		
		/// <remarks>https://cs.wikipedia.org/wiki/Vzd%C3%A1lenost_boduod_%C5%99e%C4%8Dov%C3%A9_%C4%8D%C3%A1ry#Rovnice_p%C5%99%C3%ADmky</remarks>
		public static double CalculateVertexToLineDistance(Point vertex, Tuple<double, double, double> line)
		{
			return CalculateVertexToLineDistance(vertex.X, vertex.Y, line);
		}
		
		/// <remarks>https://cs.wikipedia.org/wiki/Vzd%C3%A1lenost_boduod_%C5%99e%C4%8Dov%C3%A9_%C4%8D%C3%A1ry#Rovnice_p%C5%99%C3%ADmky</remarks>
		public static double CalculateVertexToLineDistance(double x, double y, Tuple<double, double, double> line)
		{
			// The signed residual is divided by the normal's length. For line (2, −2, 0) and the
			// point (2, 0), this gives |4| / √8 ≈ 1.414.
			double vyraz = x * line.Item1 + y * line.Item2 - line.Item3;
			double squareRoot = Math.Sqrt(line.Item1 * line.Item1 + line.Item2 * line.Item2);
			double distance = Math.Abs(vyraz) / squareRoot;
			return distance;
		}
		
		/// <summary>
		/// StackOverflow http://stackoverflow.com/questions/849211/shortest-distance-between-a-point-and-a-line-segment
		/// </summary>
		public static Tuple<Point, Point> GetLineSegmentOfGivenPoint(Point point, IEnumerable<Point> pointCollection)
		{
			List<Point> points = pointCollection.ToList();
			// The test uses the line through each consecutive pair, limited to the segment between
			// the two points, with a 0.01 tolerance
			// on the unnormalized value. The first matching pair wins. The result is null when
			// nothing matches or there are fewer than two points.
			for (int i = 0; i < points.Count() - 1; i++)
			{
				Point currentPoint = points[i];
				Point nextPoint = points[i + 1];

				Tuple<double, double, double> line = GetLineEquationCoeficients(currentPoint, nextPoint);

				double inLine = point.X * line.Item1 + point.Y * line.Item2 - line.Item3;
				// The product of two WPF Vectors is their dot product. It is ≤ 0 only when the
				// point lies between the endpoints: on (0,0)–(2,0), point (1,0) gives −1 and
				// matches, while (3,0) gives 3 and does not.
				if (Math.Abs(inLine) < 0.01 && (point - currentPoint) * (point - nextPoint) <= 0)
				{
					return new Tuple<Point, Point>(currentPoint, nextPoint);
				}
			}
			return null;
		}
		
		public static Point GetCircumscribedCircleCenter(Point a, Point b, Point c)
		{
			// The divider is zero when the three points are collinear. For a(0,0), b(2,0) and
			// c(0,2) it is 8, and the numerators give the centre (1, 1).
			double divider = 2 * (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
			
			double ux = ((Math.Pow(a.X, 2) + Math.Pow(a.Y, 2)) * (b.Y - c.Y)
				+ (Math.Pow(b.X, 2) + Math.Pow(b.Y, 2)) * (c.Y - a.Y)
				+ (Math.Pow(c.X, 2) + Math.Pow(c.Y, 2)) * (a.Y - b.Y)) / divider;
			
			double uy = ((Math.Pow(a.X, 2) + Math.Pow(a.Y, 2)) * (c.X - b.X)
				+ (Math.Pow(b.X, 2) + Math.Pow(b.Y, 2)) * (a.X - c.X)
				+ (Math.Pow(c.X, 2) + Math.Pow(c.Y, 2)) * (b.X - a.X)) / divider;

			return new Point(ux, uy);
		}

		/// <summary>
		/// Get angle of vector and X axis in degrees [0;360]
		/// </summary>
		public static double GetAngleWithXaxis(Vector vector)
		{
			// AngleBetween returns signed degrees in (−180, 180]. A negative result is moved into
			// the upper half, so (0, −1) gives −90 and then 270.
			double angle = Vector.AngleBetween(new Vector(1, 0), vector);
			if (angle < 0)
			{
				angle += 360;
			}
			return angle;
		}
		
		public static double DegreeToRadian(double angle)
		{
			return Math.PI * angle / 180.0;
		}
		
		public static double RadianToDegree(double angle)
		{
			return angle * (180.0 / Math.PI);
		}
		
		public static Point RotatePoint(Point point, Point rotationCenter, double angleInDegrees)
		{
			double angleInRadians = DegreeToRadian(angleInDegrees);
			
			double cosTheta = Math.Cos(angleInRadians);
			double sinTheta = Math.Sin(angleInRadians);

			//Matice rotace: 
			//cos -sin
			//sin  cos
			//Bod musím posunout do počátku soustavy souřadnic, protože pracuji v matici.
			//Poté provedu rotaci bodu a nakonec ho musím vrátit zpě o "rotationCenter".
			double pointX = point.X - rotationCenter.X;
			double pointY = point.Y - rotationCenter.Y;
			
			// Standard counterclockwise rotation in y-up axes. Rotating (1,0) about (0,0) by 90
			// gives approximately (0,1).
			double rotatedPointX = pointX * cosTheta - pointY * sinTheta;
			double rotatedPointY = pointX * sinTheta + pointY * cosTheta;
			
			return new Point(rotatedPointX + rotationCenter.X, rotatedPointY + rotationCenter.Y);
		}
		
		
		public static bool ArePointsOnSameSideOfLine(Point point1, Point point2, Tuple<double, double, double> line)
		{
			double result1 = line.Item1 * point1.X + line.Item2 * point1.Y - line.Item3;
			double result2 = line.Item1 * point2.X + line.Item2 * point2.Y - line.Item3;

			// Compares the signs of the two residuals. A point exactly on the line has sign 0 and
			// matches only another point that is also on the line.
			return Math.Sign(result1) == Math.Sign(result2);
		}

		/// <summary>
		/// True when every path ends where it starts, to 0.01 in X and Y.
		/// </summary>
		public static bool IsPolylineClosed(Polyline polyline)
		{
			// A polyline with no paths is not closed, and each path needs at least three points.
			return polyline.Paths.Any() && polyline.Paths.All(path => path.Count > 2
				&& Math.Abs(path[0].X - path[path.Count - 1].X) < 0.01 && Math.Abs(path[0].Y - path[path.Count - 1].Y) < 0.01);
		}
	}
}
