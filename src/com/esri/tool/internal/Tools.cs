/*
 * Tool classes on ISketchTool; all but MaterialTool only hand the state to the base. MaterialTool
 * keeps a current material and applies it through MaterialState, either directly or via
 * Editor3DState.commit, which records an undo step.
 */
namespace com.esri.tool.@internal;

using com.procedural.ceshape;
using org.renleza.lib3d2;
using Face = org.renleza.lib3d2.buffers.C3DBufferGeometry.Face;

public class SelectTool : ISketchTool, ISelectTool
{
	public SelectTool(Editor3DState est, bool multiSelect) : base(est)
	{
	}

	public SelectTool(Editor3DState est, bool multiSelect, java.lang.Class[] filter) : base(est)
	{
	}
}

public class MoveTool : ISketchTool, IMoveTool
{
	public MoveTool(Editor3DState est) : base(est)
	{
	}
}

public class PushPullTool : ISketchTool, IPushPullTool
{
	public PushPullTool(Editor3DState est) : base(est)
	{
	}
}

public class PushPullTool2 : ISketchTool, IPushPullTool
{
	public PushPullTool2(Editor3DState est) : base(est)
	{
	}
}

public class RectangleTool : ISketchTool, IRectangleTool
{
	public RectangleTool(Editor3DState est) : base(est)
	{
	}
}

public class RectangleTool2 : ISketchTool, IRectangleTool
{
	public RectangleTool2(Editor3DState est) : base(est)
	{
	}
}

public class CircleTool : ISketchTool, ICircleTool
{
	public CircleTool(Editor3DState est) : base(est)
	{
	}
}

public class OffsetTool : ISketchTool, IOffsetTool
{
	public OffsetTool(Editor3DState est) : base(est)
	{
	}
}

public class MaterialTool : ISketchTool, IMaterialTool
{
	private C3DMaterial current;

	/// <summary>
	/// Registers itself as est.material.
	/// </summary>
	public MaterialTool(Editor3DState est) : base(est) => est.material = this;

	public virtual void setColorMaterial(float r, float g, float b, float a) => current = new C3DMaterial {color = new float[] {r, g, b, a}};

	public virtual void setColorMapMaterial(int width, int height, byte[] colorMap, byte[] alpha) => current = new C3DMaterial {width = width, height = height, colorMap = colorMap, alpha = alpha};

	public virtual void setUVMapperParams(UVMapperParams p)
	{
		// Keeps current only if it has a colour map, and then faces already given it change too;
		// otherwise a new material holds only these parameters, losing any colour or procedural
		// setting.
		current = current?.colorMap != null ? current : new C3DMaterial();
		current.uvParams = p;
	}

	public virtual void setProceduralMaterial(PRTParams p) => current = new C3DMaterial {procedural = p};

	public virtual void resetMaterial() => current = null;

	public virtual bool hasMaterial() => current != null;

	public virtual void applyMaterialToSelection(bool commit) => apply(est.getSelection(), commit);

	public virtual void applyMaterialToObject(object o, bool commit) => apply(java.util.Collections.singleton(o), commit);

	private void apply(java.util.Collection objects, bool commit)
	{
		// Without commit the change is not in the undo history.
		if (current != null)
		{
			MaterialState op = new MaterialState(est, objects, current);
			if (commit)
			{
				est.commit(op);
			}
			else
			{
				op.execute();
			}
		}
	}

	private class MaterialState : FacesState
	{
		private java.util.Collection objects;
		private IC3DMaterial material;

		internal MaterialState(Editor3DState est, java.util.Collection objects, IC3DMaterial material) : base(est)
		{
			this.objects = objects;
			this.material = material;
		}

		public override bool canExecute() => true;

		public override void execute()
		{
			foreach (object o in objects)
			{
				// A face entry changes that face only, a shape entry all its faces; other objects
				// fail the cast. Each entry refreshes its shape.
				ToolShape s = (ToolShape) (o is Face ? ((Face) o).getContainer() : o);
				foreach (Face f in o is Face ? new object[] {o} : s.faces.toArray())
				{
					f.material = material;
				}
				est.refresh(s.getNativeHandle());
			}
		}
	}
}
