// Stand-in for the host's rule engine (PRT) behind ICEToolbox, for the tests and the example: the
// editor rule package's two start rules, SliceDistance and Slice.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using com.esri.tool;
using com.esri.prt.clients.ce;

public class PrtEngine : ICEToolbox
{
	/// <summary>
	/// Gives the same two start rules for any rpkURL without reading it, whereas the host engine
	/// takes them from the named rule package.
	/// </summary>
	public RuleFileInfo getRuleFileInfo(string rpkURL) => new RuleFileInfo {startRules = new string[] {"SliceDistance", "Slice"}};

	public PRTResult[] generate(MeshWrapper shape, string rpkURL, string startRule, java.util.Map attributes)
	{
		Func<string, float> get = k => Convert.ToSingle(attributes.get(k));
		// the plane's normal: y turned by the angles, x first
		Vector3 n = Vector3.TransformNormal(Vector3.UnitY, Matrix4x4.CreateRotationX(get("xAngle") * MathF.PI / 180) * Matrix4x4.CreateRotationY(get("yAngle") * MathF.PI / 180) * Matrix4x4.CreateRotationZ(get("zAngle") * MathF.PI / 180));
		List<float> v = shape.getVertexAttr()[0].ToList();
		float[] d = v.Chunk(3).Select(c => Vector3.Dot(new Vector3(c), n)).ToArray();
		float s = Vector3.Dot(new Vector3(get("posX"), get("posY"), get("posZ")), n);
		java.util.Map reports = new java.util.HashMap();
		if (startRule == "SliceDistance")
		{
			reports.put("distance", s - d.Min());
			reports.put("outside", s <= d.Min() || s >= d.Max());
			return new PRTResult[] {new PRTResult(null, reports)};
		}
		float level = d.Min() + get("distance");
		int[] indices = shape.getIndices()[0], counts = shape.getFaceCounts();
		Dictionary<(int, int), int> cuts = new Dictionary<(int, int), int>();
		List<PRTResult> results = new List<PRTResult>();
		foreach (bool below in new bool[] {true, false})
		{
			List<int[]> rings = new List<int[]>();
			List<int> holes = new List<int>(), cap = new List<int>();
			// the cap runs back along the cut edges
			Dictionary<int, int> capEdges = new Dictionary<int, int>();
			for (int f = 0, first = 0; f < counts.Length; first += counts[f++])
			{
				int[] ring = indices[first..(first + counts[f])];
				List<int> part = new List<int>();
				for (int i = 0; i < ring.Length; i++)
				{
					int p = ring[i], q = ring[(i + 1) % ring.Length];
					if (d[p] < level == below)
					{
						part.Add(p);
					}
					if (d[p] < level != d[q] < level)
					{
						(int, int) edge = p < q ? (p, q) : (q, p);
						if (!cuts.TryGetValue(edge, out int c))
						{
							cuts[edge] = c = v.Count / 3;
							v.AddRange(Enumerable.Range(0, 3).Select(k => v[p * 3 + k] + (level - d[p]) / (d[q] - d[p]) * (v[q * 3 + k] - v[p * 3 + k])));
						}
						part.Add(c);
					}
				}
				for (int i = 0; i < part.Count; i++)
				{
					if (part[i] >= d.Length && part[(i + 1) % part.Count] >= d.Length)
					{
						capEdges[part[(i + 1) % part.Count]] = part[i];
					}
				}
				if (part.Count > 2)
				{
					holes.AddRange(shape.getHoles().Contains(f) ? new int[] {rings.Count} : new int[0]);
					rings.Add(part.ToArray());
				}
			}
			for (int c = capEdges.Keys.FirstOrDefault(-1); capEdges.ContainsKey(c) && !cap.Contains(c); c = capEdges[c])
			{
				cap.Add(c);
			}
			if (rings.Count > 0)
			{
				rings.AddRange(cap.Count > 2 ? new int[][] {cap.ToArray()} : new int[0][]);
				results.Add(new PRTResult(new MeshWrapper(below ? "Front" : "Back", v.ToArray(), rings.SelectMany(r => r).ToArray(), rings.Select(r => r.Length).ToArray(), holes.ToArray()), reports));
			}
		}
		return results.ToArray();
	}
}
