/*
 * Extensions that connect TriangleNet to Unity meshes: one adds a closed polygon to the
 * triangulation input, the other flattens triangles into a mesh index array.
 */
using System.Collections.Generic;
using UnityEngine;
using TriangleNet;
using TriangleNet.Geometry;
using TriangleNet.Data;

public static class TriangleNetExtensions {
	public static void AddPolygon(this InputGeometry input, IList<Vector2> polygon) {
		// Indices are offset by the points already present. For example, with 4 earlier points, a
		// triangle adds points 4–6 and segments 4-5, 5-6 and 6-4.
		int root = input.Count;

		input.AddPoint(polygon[0].x, polygon[0].y);

		for (int i = 1, j = 0; i < polygon.Count; j = i, ++i) {
			input.AddPoint(polygon[i].x, polygon[i].y);
			input.AddSegment(root + j, root + i);
		}

		input.AddSegment(input.Count - 1, root);
	}

	public static int[] ToUnityMeshTriangleIndices(this ICollection<Triangle> triangles) {
		int[] indices = new int[triangles.Count * 3];

		int offset = 0;
		foreach (Triangle triangle in triangles) {
			offset = PopulateTriangleIndices(triangle, offset, indices);
		}

		return indices;
	}

	static int PopulateTriangleIndices(Triangle triangle, int offset, int[] indices) {
		// Writing P1 before P0 reverses each triangle's winding from TriangleNet's order.
		indices[offset++] = triangle.P1;
		indices[offset++] = triangle.P0;
		indices[offset++] = triangle.P2;
		return offset;
	}
}
