/*
 * An interface for meshes stored as flat arrays, plus helpers that compute face normals and locate
 * or remove a face's index range.
 */
namespace org.renleza.lib3d2.buffers;

using System.Linq;
using org.renleza.math;

public interface IC3DGeometryContainer
{
	int getFaceCount();
	float[][] getVertexAttr();
	int[][] getIndices();
	int[] getFaceCounts();
	void setFaceCounts(int[] counts);
}

public class IC3DGeometryContainerUtils
{
	/// <summary>
	/// Newell's method sums a term per edge, then normalizes; a counterclockwise square seen from
	/// above gives +z.
	/// </summary>
	public static Vector3Df calcNormal(float[] coords, int[] ring)
	{
		Vector3Df n = new Vector3Df();
		for (int i = 0; i < ring.Length; i++)
		{
			Vector3Df a = getVertexPosition(ring[i], coords);
			Vector3Df b = getVertexPosition(ring[(i + 1) % ring.Length], coords);
			n.c[0] += (a.c[1] - b.c[1]) * (a.c[2] + b.c[2]);
			n.c[1] += (a.c[2] - b.c[2]) * (a.c[0] + b.c[0]);
			n.c[2] += (a.c[0] - b.c[0]) * (a.c[1] + b.c[1]);
		}
		return n.normalize();
	}

	public static Vector3Df calcNormal(IC3DGeometryContainer container, int face) => calcNormal(container.getVertexAttr()[0], container.getIndices()[0].Skip(getFirstEdgeIndex(face, container)).Take(container.getFaceCounts()[face]).ToArray());

	public static Vector3Df getVertexPosition(int index, float[] coords) => new Vector3Df(coords[index * 3], coords[index * 3 + 1], coords[index * 3 + 2]);

	/// <summary>
	/// Counts [4,3,5] and face 2 give 7.
	/// </summary>
	public static int getFirstEdgeIndex(int face, IC3DGeometryContainer container) => container.getFaceCounts().Take(face).Sum();

	public static void removeFace(int face, IC3DGeometryContainer container)
	{
		int first = getFirstEdgeIndex(face, container), count = container.getFaceCounts()[face];
		// Vertices stay; only the index range and its count are cut.
		container.getIndices()[0] = container.getIndices()[0].Where((v, i) => i < first || i >= first + count).ToArray();
		container.setFaceCounts(container.getFaceCounts().Where((c, i) => i != face).ToArray());
	}
}
