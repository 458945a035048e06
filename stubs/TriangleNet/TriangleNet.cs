// Stand-in for Triangle.NET's old API as TriangleNetExtensions uses it: InputGeometry keeps points and segments, Triangle names its three vertex ids (no triangulation).
using System.Collections.Generic;

namespace TriangleNet.Geometry
{
	public class Point
	{
		public Point(double x, double y) { X = x; Y = y; }
		public double X { get; }
		public double Y { get; }
	}

	public class Edge
	{
		public Edge(int p0, int p1) { P0 = p0; P1 = p1; }
		public int P0 { get; }
		public int P1 { get; }
	}

	public class InputGeometry
	{
		readonly List<Point> points = new List<Point>();
		readonly List<Edge> segments = new List<Edge>();
		public int Count => points.Count;
		public IEnumerable<Point> Points => points;
		public ICollection<Edge> Segments => segments;
		public void AddPoint(double x, double y) { points.Add(new Point(x, y)); }
		public void AddSegment(int p0, int p1) { segments.Add(new Edge(p0, p1)); }
	}
}

namespace TriangleNet.Data
{
	public class Triangle
	{
		public Triangle(int p0, int p1, int p2) { P0 = p0; P1 = p1; P2 = p2; }
		public int P0 { get; }
		public int P1 { get; }
		public int P2 { get; }
	}
}
