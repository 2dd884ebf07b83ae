/*
 * Scene operations that Editor3DState.commit can wrap in an undo step. SeparateFacesState moves
 * chosen faces into new shapes, and CombineFacesState merges shapes into one target. Both build
 * new face lists rather than editing old ones, so earlier snapshots still hold the previous lists.
 */
namespace com.procedural.ceshape;

using System.Linq;
using com.esri.tool.@internal;
using com.procedural.cemodel;
using org.renleza.lib3d2;
using org.renleza.ui.hid;
using Face = org.renleza.lib3d2.buffers.C3DBufferGeometry.Face;

public abstract class FacesState
{
	protected internal Editor3DState est;

	protected FacesState(Editor3DState est) => this.est = est;

	public abstract bool canExecute();

	public abstract void execute();
}

public class SeparateFacesState : FacesState
{
	private java.util.Set moved = new java.util.HashSet();
	private java.util.Set sources = new java.util.HashSet();
	private bool selectResult;

	public SeparateFacesState(Editor3DState est, java.util.Collection objects, bool selectResult) : base(est)
	{
		this.selectResult = selectResult;
		foreach (object o in objects)
		{
			ToolShape s = (ToolShape) (o is Face ? ((Face) o).getContainer() : o);
			// A selected shape moves all faces except its first.
			foreach (object f in o is Face ? new object[] {o} : s.faces.toArray().Skip(1))
			{
				moved.add(f);
			}
			sources.add(s);
		}
		foreach (ToolShape s in sources)
		{
			// Selecting all three faces of one shape moves only the second and third.
			if (s.faces.toArray().All(f => moved.contains(f)))
			{
				moved.remove(s.getFace(0));
			}
		}
	}

	public override bool canExecute() => moved.size() > 0;

	public override void execute()
	{
		java.util.ArrayList added = new java.util.ArrayList();
		foreach (ToolShape s in sources)
		{
			java.util.ArrayList keep = new java.util.ArrayList();
			foreach (Face f in s.faces)
			{
				if (moved.contains(f))
				{
					// The new shape shares the source's whole vertex array, unused vertices
					// included.
					ToolShape n = est.newShape(s.name, s.vertices, new int[0], new int[0], null);
					n.faces.add(new Face(n, f.rings, f.material));
					added.add(n);
				}
				else
				{
					keep.add(f);
				}
			}
			s.faces = keep;
			est.refresh(s.getNativeHandle());
		}
		est.modifyScene(added, null, selectResult);
	}
}

public class CombineFacesState : FacesState
{
	private java.util.List sources = new java.util.ArrayList();
	private ToolShape target;
	private bool forceSelectionChange;

	public CombineFacesState(Editor3DState est, java.util.Collection objects) : this(est, objects, null, null, null)
	{
	}

	public CombineFacesState(Editor3DState est, java.util.Collection objects, string name, IC3DMaterial material, IShape target) : base(est)
	{
		// A null target fails the ToolShape test; several faces of one shape add it once.
		foreach (object o in objects.toArray().Append(target))
		{
			object s = o is Face ? ((Face) o).getContainer() : o;
			if (s is ToolShape && !sources.contains(s))
			{
				sources.add(s);
			}
		}
		this.target = (ToolShape) (target ?? (sources.size() > 0 ? sources.get(0) : null));
	}

	public virtual java.util.List getSourceShapes() => sources;

	public virtual void setForceSelectionChange(bool force) => forceSelectionChange = force;

	public override bool canExecute() => sources.size() > 1;

	public override void execute()
	{
		java.util.ArrayList faces = new java.util.ArrayList(target.faces);
		java.util.ArrayList removed = new java.util.ArrayList();
		float[] vertices = target.vertices;
		foreach (ToolShape s in sources)
		{
			if (s != target)
			{
				// With 4 target vertices the next shape's index 0 becomes 4, and a third shape
				// after a 3-vertex one starts at 7.
				int offset = vertices.Length / 3;
				vertices = vertices.Concat(s.vertices).ToArray();
				foreach (Face f in s.faces)
				{
					faces.add(new Face(target, f.rings.Select(r => r.Select(i => i + offset).ToArray()).ToArray(), f.material));
				}
				removed.add(s);
			}
		}
		target.vertices = vertices;
		target.faces = faces;
		// Removing merged shapes prunes them from the selection before any forced change.
		est.modifyScene(null, removed, false);
		est.refresh(target.getNativeHandle());
		if (forceSelectionChange)
		{
			est.setModelSelection(java.util.Collections.singleton(target), ITargetTool.SelectionMode.REPLACE);
		}
	}
}
