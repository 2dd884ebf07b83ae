/*
 * Converts between shape-buffer bytes and meshes. read parses the little-endian buffer into welded
 * float coordinates and one index list per part. The two to-shape paths turn parts into rings plus
 * a list of hole rings, which toMesh packs with each ring reversed. toShape then asks
 * Editor3DState for a ToolShape, where each hole ring joins the face before it. toMultipatch
 * writes the reverse direction.
 */
namespace com.esri.filegdb;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.esri.prt.clients.ce;
using com.esri.tool;
using com.esri.tool.@internal;
using com.procedural.ceshape;
using org.renleza.lib3d2.buffers;

public class MultipatchUtilities
{
	/// <summary>
	/// Compared with the low four bits of each stored part type.
	/// </summary>
	private const int TRIANGLE_STRIP = 0, TRIANGLE_FAN = 1, OUTER_RING = 2, INNER_RING = 3, FIRST_RING = 4, RING = 5, TRIANGLES = 6;

	public static ToolShape multipatchToShape(Editor3DState est, ShapeBufferWrapper buffer) => toShape(est, multipatchToMeshWrappr(est, buffer));

	public static MeshWrapper multipatchToMeshWrappr(Editor3DState est, ShapeBufferWrapper buffer)
	{
		List<float> coords = new List<float>();
		// read returns null when the type code is not a multipatch kind.
		List<int[]> parts = read(buffer, true, coords, out int[] types) ?? throw new java.lang.IllegalArgumentException("shape buffer is not a multipatch");
		List<int[]> rings = new List<int[]>();
		List<int> holes = new List<int>();
		bool afterFirst = false;
		for (int p = 0; p < parts.Count; p++)
		{
			int[] q = parts[p];
			int t = types[p] & 0xF;
			if (t == TRIANGLE_STRIP || t == TRIANGLE_FAN || t == TRIANGLES)
			{
				// Strip [a,b,c,d] gives (a,b,c), then at odd i with the first two swapped (c,b,d),
				// so both keep one winding; fan [a,b,c,d] gives (a,b,c), (a,c,d); triangle lists
				// step by three.
				for (int i = 0; i + 2 < q.Length; i += t == TRIANGLES ? 3 : 1)
				{
					rings.Add(t == TRIANGLE_FAN ? new int[] {q[0], q[i + 1], q[i + 2]} : t == TRIANGLE_STRIP && i % 2 == 1 ? new int[] {q[i + 1], q[i], q[i + 2]} : new int[] {q[i], q[i + 1], q[i + 2]});
				}
			}
			else
			{
				// An inner ring is always a hole; a plain ring is a hole while it follows a first
				// ring or a chain of plain rings after one. Any other code starts a new face.
				if (t == INNER_RING || t == RING && afterFirst)
				{
					holes.Add(rings.Count);
				}
				rings.Add(open(q));
			}
			afterFirst = t == FIRST_RING || afterFirst && t == RING;
		}
		return toMesh(coords, rings, holes);
	}

	public static ToolShape multipartToShape(Editor3DState est, ShapeBufferWrapper buffer)
	{
		List<float> coords = new List<float>();
		List<int[]> parts = read(buffer, false, coords, out int[] types);
		List<int[]> rings = new List<int[]>();
		List<int> holes = new List<int>();
		foreach (int[] q in parts ?? new List<int[]>())
		{
			int[] ring = open(q);
			// A Newell normal with z >= 0 means counterclockwise seen from above, taken as a hole;
			// rings under three points, and a hole before any outer ring, are dropped.
			bool hole = IC3DGeometryContainerUtils.calcNormal(coords.ToArray(), ring).c[2] >= 0;
			if (ring.Length > 2 && (!hole || rings.Count > 0))
			{
				if (hole)
				{
					holes.Add(rings.Count);
				}
				rings.Add(ring);
			}
		}
		return rings.Count == 0 ? null : toShape(est, toMesh(coords, rings, holes));
	}

	private static ToolShape toShape(Editor3DState est, MeshWrapper m) => est.newShape(null, m.getVertexAttr()[0], m.getIndices()[0], m.getFaceCounts(), m.getHoles());

	/// <summary>
	/// [0,1,2,0] becomes [0,1,2].
	/// </summary>
	private static int[] open(int[] ring) => ring.Length > 1 && ring[0] == ring[^1] ? ring[..^1] : ring;

	/// <summary>
	/// Reversing each ring flips its winding; toMultipatch reverses it back.
	/// </summary>
	private static MeshWrapper toMesh(List<float> coords, List<int[]> rings, List<int> holes) => new MeshWrapper(null, coords.ToArray(), rings.SelectMany(r => Enumerable.Reverse(r)).ToArray(), rings.Select(r => r.Length).ToArray(), holes.ToArray());

	private static List<int[]> read(ShapeBufferWrapper buffer, bool multipatch, List<float> coords, out int[] types)
	{
		BinaryReader r = new BinaryReader(new MemoryStream(buffer.getBuffer()));
		int type = r.ReadInt32(), kind = type & 0xFF;
		types = null;
		if (multipatch ? kind != 31 && kind != 32 && kind != 54 : kind != 5 && kind != 15 && kind != 19 && kind != 25 && kind != 51)
		{
			return null;
		}
		// For kind 51, z is present only when the sign bit of the type is set.
		bool hasZ = multipatch || kind == 15 || kind == 19 || kind == 51 && type < 0;
		// Skips the xy bounding box, four doubles.
		r.ReadBytes(32);
		int numParts = r.ReadInt32(), numPoints = r.ReadInt32();
		// numPoints is appended so part p spans starts[p] up to starts[p + 1].
		int[] starts = Enumerable.Range(0, numParts).Select(i => r.ReadInt32()).Append(numPoints).ToArray();
		types = Enumerable.Range(0, numParts).Select(i => multipatch ? r.ReadInt32() : 0).ToArray();
		double[] xy = Enumerable.Range(0, numPoints * 2).Select(i => r.ReadDouble()).ToArray();
		// Skips the two-double z range; bytes after the z values are not read.
		r.ReadBytes(hasZ ? 16 : 0);
		double[] z = Enumerable.Range(0, numPoints).Select(i => hasZ ? r.ReadDouble() : 0).ToArray();
		// Welds points that are equal as floats: a closed five-point square ring yields four
		// coordinates and indices [0,1,2,3,0].
		Dictionary<(float, float, float), int> ids = new Dictionary<(float, float, float), int>();
		int[] index = new int[numPoints];
		for (int i = 0; i < numPoints; i++)
		{
			(float, float, float) p = ((float) xy[i * 2], (float) xy[i * 2 + 1], (float) z[i]);
			if (!ids.TryGetValue(p, out index[i]))
			{
				index[i] = ids[p] = ids.Count;
				coords.AddRange(new float[] {p.Item1, p.Item2, p.Item3});
			}
		}
		return Enumerable.Range(0, numParts).Select(p => index[starts[p]..starts[p + 1]]).ToList();
	}

	public static void toMultipatch(MeshWrapper mesh, ShapeBufferWrapper buffer)
	{
		float[] v = mesh.getVertexAttr()[0];
		int[] indices = mesh.getIndices()[0], counts = mesh.getFaceCounts();
		List<int> points = new List<int>(), starts = new List<int>(), types = new List<int>();
		// Each face becomes one ring, inner if listed in getHoles, else outer, reversed and closed
		// by repeating its first point: [a,b,c] is written as [c,b,a,c].
		for (int f = 0, first = 0; f < counts.Length; first += counts[f++])
		{
			starts.Add(points.Count);
			types.Add(mesh.getHoles().Contains(f) ? INNER_RING : OUTER_RING);
			points.AddRange(indices.Skip(first).Take(counts[f]).Reverse());
			points.Add(indices[first + counts[f] - 1]);
		}
		// With no faces, points is empty and Min throws InvalidOperationException.
		Func<int, IEnumerable<double>> axis = k => points.Select(p => (double) v[p * 3 + k]);
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		// Type 32, then the layout read expects with z.
		w.Write(32);
		w.Write(axis(0).Min());
		w.Write(axis(1).Min());
		w.Write(axis(0).Max());
		w.Write(axis(1).Max());
		w.Write(starts.Count);
		w.Write(points.Count);
		starts.ForEach(w.Write);
		types.ForEach(w.Write);
		foreach (int p in points)
		{
			w.Write((double) v[p * 3]);
			w.Write((double) v[p * 3 + 1]);
		}
		w.Write(axis(2).Min());
		w.Write(axis(2).Max());
		points.ForEach(p => w.Write((double) v[p * 3 + 2]));
		buffer.setBuffer(ms.ToArray());
	}
}
