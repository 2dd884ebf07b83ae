/*
 * A C3DBufferGeometry with a name and fixed handle; both shape interfaces are met by the inherited
 * face count.
 */
namespace com.procedural.cemodel
{
	public interface IShape
	{
		int getFaceCount();
	}
}

namespace com.procedural.ceshape
{
	using com.procedural.cemodel;
	using C3DBufferGeometry = org.renleza.lib3d2.buffers.C3DBufferGeometry;

	public class ToolShape : C3DBufferGeometry, IShape, com.esri.tool.Shape
	{
		public string name;
		private long handle;

		public ToolShape(string name, long handle)
		{
			this.name = name;
			this.handle = handle;
		}

		public virtual long getNativeHandle() => handle;
	}
}
