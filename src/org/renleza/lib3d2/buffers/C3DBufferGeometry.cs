/*
 * Geometry as one flat xyz vertex array and a list of faces, each holding rings of vertex indices
 * and a material; Component ties an element to its geometry.
 */
namespace org.renleza.lib3d2.buffers;

public class C3DBufferGeometry
{
	public float[] vertices = new float[0];
	public java.util.List faces = new java.util.ArrayList();

	public class Component
	{
		private C3DBufferGeometry container;

		public Component(C3DBufferGeometry container) => this.container = container;

		public virtual C3DBufferGeometry getContainer() => container;
	}

	public class Face : Component
	{
		/// <summary>
		/// rings[0] is the outer boundary; later rings are holes.
		/// </summary>
		public int[][] rings;
		public IC3DMaterial material;

		public Face(C3DBufferGeometry container, int[][] rings, IC3DMaterial material) : base(container)
		{
			this.rings = rings;
			this.material = material;
		}
	}

	public virtual int getFaceCount() => faces.size();

	public virtual Face getFace(int i) => (Face) faces.get(i);
}
