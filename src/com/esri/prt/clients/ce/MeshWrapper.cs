/*
 * Holds one mesh as a single flat xyz array and a single index array, each in a one-element outer
 * array, plus vertex counts per face and the indices of faces that are holes.
 */
namespace com.esri.prt.clients.ce;

using org.renleza.lib3d2.buffers;

public class MeshWrapper : IC3DGeometryContainer
{
	private string name;
	private float[][] coords;
	private int[][] indices;
	private int[] faceCounts;
	private int[] holes;

	public MeshWrapper(string name, float[] coords, int[] indices, int[] faceCounts, int[] holes)
	{
		this.name = name;
		this.coords = new float[][] {coords};
		this.indices = new int[][] {indices};
		this.faceCounts = faceCounts;
		this.holes = holes;
	}

	public virtual string getName() => name;

	public virtual int[] getHoles() => holes;

	/// <summary>
	/// Counts entries in faceCounts, hole rings included.
	/// </summary>
	public virtual int getFaceCount() => faceCounts.Length;

	public virtual float[][] getVertexAttr() => coords;

	public virtual int[][] getIndices() => indices;

	public virtual int[] getFaceCounts() => faceCounts;

	public virtual void setFaceCounts(int[] counts) => faceCounts = counts;
}
