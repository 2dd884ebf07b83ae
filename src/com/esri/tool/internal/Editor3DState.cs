/*
 * Holds the editor model: a handle-to-shape map, selection, hover, active tool, grid and undo
 * history. Scene changes go through modifyScene, which mirrors them to the host and prunes
 * selection entries whose shape left. commit and cleanup record one step as before and after
 * snapshots of every scene shape, which undo and redo restore through modifyScene. newShape gives
 * a handle but does not add the shape to the scene.
 */
namespace com.esri.tool.@internal;

using System;
using System.Collections.Generic;
using System.Linq;
using com.procedural.cemodel;
using com.procedural.ceshape;
using org.renleza.collections;
using org.renleza.lib3d2;
using org.renleza.lib3d2.buffers;
using org.renleza.math;
using Face = org.renleza.lib3d2.buffers.C3DBufferGeometry.Face;
using SelectionMode = org.renleza.ui.hid.ITargetTool.SelectionMode;

public class Editor3DState
{
	public MaterialTool material;

	private IToolSupport support;
	private Editor3DConfig config;
	/// <summary>
	/// Handles start at 1 because newShape increments first.
	/// </summary>
	private long lastHandle;
	private java.util.Map scene = new java.util.HashMap();
	private java.util.Set selection = new IdentityHashSet();
	private java.util.List listeners = new java.util.ArrayList();
	private object hoverObj;
	private ITool activeTool;
	/// <summary>
	/// Origin, then the x, y and z axes.
	/// </summary>
	private Vector3Df[] grid = {new Vector3Df(), new Vector3Df(1, 0, 0), new Vector3Df(0, 1, 0), new Vector3Df(0, 0, 1)};
	// each step: the scene before it and after it
	private List<List<Snapshot>[]> history = new List<List<Snapshot>[]>();
	/// <summary>
	/// last indexes the newest applied step, -1 when none; mark is where a composite step starts.
	/// </summary>
	private int last = -1, mark;

	public Editor3DState(IToolSupport support, ICEToolbox toolbox, Editor3DConfig config)
	{
		this.support = support;
		this.config = config;
	}

	public virtual ToolShape newShape(string name, float[] vertices, int[] indices, int[] counts, int[] holes)
	{
		ToolShape s = new ToolShape(name, ++lastHandle);
		s.vertices = vertices;
		addFaces(s, indices, counts, holes, 0, null);
		return s;
	}

	/// <summary>
	/// Four vertices give indices [0,1,2,3] and counts [4].
	/// </summary>
	public virtual ToolShape newShape(string name, float[] vertices) => newShape(name, vertices, Enumerable.Range(0, vertices.Length / 3).ToArray(), new int[] {vertices.Length / 3}, null);

	public virtual ToolShape newShape(string name, float[][] vertices, int[][] indices, int[][] counts, IC3DMaterial[] materials)
	{
		ToolShape s = newShape(name, vertices.SelectMany(v => v).ToArray(), new int[0], new int[0], null);
		// If the first part has 4 vertices, the second part's index 0 becomes 4.
		int offset = 0;
		for (int k = 0; k < vertices.Length; k++)
		{
			addFaces(s, indices[k], counts[k], null, offset, materials == null ? null : materials[k]);
			offset += vertices[k].Length / 3;
		}
		return s;
	}

	private static void addFaces(ToolShape s, int[] indices, int[] counts, int[] holes, int offset, IC3DMaterial material)
	{
		int first = 0;
		for (int i = 0; i < counts.Length; i++)
		{
			int[] ring = indices.Skip(first).Take(counts[i]).Select(v => v + offset).ToArray();
			first += counts[i];
			// holes holds positions in counts; such a ring joins the last face so far. Counts
			// [4,4] with holes [1] make one face with two rings; a hole with no face before it
			// becomes a face.
			if (holes != null && holes.Contains(i) && s.getFaceCount() > 0)
			{
				Face f = s.getFace(s.getFaceCount() - 1);
				f.rings = f.rings.Append(ring).ToArray();
			}
			else
			{
				s.faces.add(new Face(s, new int[][] {ring}, material));
			}
		}
	}

	public virtual void modifyScene(java.util.Collection added, java.util.Collection removed, bool select)
	{
		// Removal runs first, so a shape in both lists ends up present; only shapes actually
		// present trigger removeShape.
		foreach (ToolShape s in removed ?? new java.util.ArrayList())
		{
			if (scene.remove(s.getNativeHandle()) != null)
			{
				support.removeShape(s.getNativeHandle());
			}
		}
		foreach (ToolShape s in added ?? new java.util.ArrayList())
		{
			scene.put(s.getNativeHandle(), s);
			support.setShape(s.getNativeHandle(), s);
		}
		IdentityHashSet kept = new IdentityHashSet();
		// A selected face is kept when its shape is still the object mapped to its handle.
		kept.AddRange(selection.toArray().Where(o => inScene((ToolShape) (o is Face ? ((Face) o).getContainer() : o))));
		// With select the added shapes replace the selection; otherwise it is rewritten only when
		// something was dropped.
		if (select || kept.size() < selection.size())
		{
			setModelSelection(select ? added : kept, SelectionMode.REPLACE);
		}
	}

	private bool inScene(ToolShape s) => scene.get(s.getNativeHandle()) == s;

	public virtual ToolShape getShape(long h) => (ToolShape) scene.get(h);

	public virtual int getShapeCount() => scene.values().size();

	public virtual void getShapes(long[] handles) => scene.values().toArray().Select(s => ((ToolShape) s).getNativeHandle()).ToArray().CopyTo(handles, 0);

	public virtual void refresh(long h)
	{
		if (getShape(h) != null)
		{
			support.setShape(h, getShape(h));
		}
	}

	public virtual void disposeShapes(long[] handles)
	{
		java.util.ArrayList removed = new java.util.ArrayList();
		removed.AddRange(handles.Select(getShape).Where(s => s != null));
		modifyScene(null, removed, false);
	}

	public virtual void purge()
	{
		modifyScene(null, scene.values(), false);
		hoverObj = null;
		history.Clear();
		last = -1;
	}

	public virtual void cleanup(IShape shape, float tolerance, float minMergeAngleDegrees)
	{
		ToolShape s = (ToolShape) shape;
		// Only a shape in the scene gets an undo step.
		List<Snapshot> before = inScene(s) ? snapshot() : null;
		List<float> v = new List<float>();
		int[] map = new int[s.vertices.Length / 3];
		for (int i = 0; i < map.Length; i++)
		{
			float[] p = s.vertices[(i * 3)..(i * 3 + 3)];
			// Welds each vertex to the first kept one within tolerance: with 0.01, (0,0,0),
			// (1,0,0), (0.005,0,0) map to [0,1,0] and w keeps two.
			map[i] = Enumerable.Range(0, v.Count / 3).FirstOrDefault(j => Enumerable.Range(0, 3).Sum(k => Math.Pow(p[k] - v[j * 3 + k], 2)) < tolerance * tolerance, v.Count / 3);
			v.AddRange(map[i] < v.Count / 3 ? new float[0] : p);
		}
		float[] w = v.ToArray();
		java.util.ArrayList faces = new java.util.ArrayList();
		foreach (Face f in s.faces)
		{
			// Drops any index equal to the next, cyclically: [0,1,1,2] becomes [0,1,2]. Faces
			// whose outer ring falls under three points go, as do such holes.
			int[][] rings = f.rings.Select(r => r.Select(i => map[i]).Where((x, i) => x != map[r[(i + 1) % r.Length]]).ToArray()).ToArray();
			if (rings[0].Length > 2)
			{
				faces.add(new Face(s, rings.Where(r => r.Length > 2).ToArray(), f.material));
			}
		}
		// Faces merge only when their outer normals differ by at most the angle; 0 degrees allows
		// only parallel normals within the slack.
		float minDot = (float) Math.Cos(minMergeAngleDegrees * Math.PI / 180) - 1E-6f;
		for (int a = 0; a < faces.size(); a++)
		{
			for (int b = a + 1; b < faces.size(); b++)
			{
				Face f = (Face) faces.get(a), g = (Face) faces.get(b);
				int[][] joined = IC3DGeometryContainerUtils.calcNormal(w, f.rings[0]).dot(IC3DGeometryContainerUtils.calcNormal(w, g.rings[0])) < minDot ? null : join(f.rings, g.rings, w);
				if (joined != null)
				{
					f.rings = joined;
					faces.remove(g);
					// f now has new rings, so the scan restarts at a + 1; the merged face keeps
					// f's material.
					b = a;
				}
			}
		}
		s.vertices = w;
		s.faces = faces;
		refresh(s.getNativeHandle());
		if (before != null)
		{
			addStep(before);
		}
	}

	// two faces' rings less the edges they share, outer ring first; null when they share none
	private static int[][] join(int[][] a, int[][] b, float[] v)
	{
		List<(int, int)> edges = a.Concat(b).SelectMany(r => r.Select((x, i) => (x, r[(i + 1) % r.Length]))).ToList(), all = edges.ToList();
		// Removes every edge whose reverse exists, so shared edges walked in opposite directions
		// vanish; the loop runs only if some, not all, were removed.
		edges.RemoveAll(e => all.Contains((e.Item2, e.Item1)));
		List<int[]> rings = new List<int[]>();
		while (edges.Count > 0 && edges.Count < all.Count)
		{
			List<int> ring = new List<int>();
			// Squares [0,1,4,3] and [1,2,5,4] lose 1-4 and 4-1 and trace to [0,1,2,5,4,3].
			for ((int, int) e = edges[0]; edges.Remove(e); e = edges.Find(x => x.Item1 == e.Item2))
			{
				ring.Add(e.Item1);
			}
			rings.Add(ring.ToArray());
		}
		Vector3Df n = IC3DGeometryContainerUtils.calcNormal(v, a[0]);
		// Rings wound like a's outer ring sort first.
		return rings.Count == 0 ? null : rings.Where(r => r.Length > 2).OrderBy(r => IC3DGeometryContainerUtils.calcNormal(v, r).dot(n) > 0 ? 0 : 1).ToArray();
	}

	private List<Snapshot> snapshot() => scene.values().toArray().Select(s => new Snapshot((ToolShape) s)).ToList();

	public virtual void commit(FacesState op)
	{
		List<Snapshot> before = snapshot();
		op.execute();
		addStep(before);
	}

	private void addStep(List<Snapshot> before)
	{
		// With three steps and last 0, steps 1 and 2 are cut and the new step becomes 1.
		history.RemoveRange(++last, history.Count - last);
		history.Add(new List<Snapshot>[] {before, snapshot()});
	}

	public virtual void undoCurrentTool()
	{
		if (last >= 0)
		{
			restore(history[last--][0]);
		}
	}

	public virtual void redoCurrentTool()
	{
		if (last + 1 < history.Count)
		{
			restore(history[++last][1]);
		}
	}

	private void restore(List<Snapshot> shapes)
	{
		java.util.ArrayList added = new java.util.ArrayList(), removed = new java.util.ArrayList();
		// Shapes absent from the snapshot leave the scene; each snapshot shape gets its saved
		// arrays back and is re-sent.
		removed.AddRange(scene.values().toArray().Where(s => !shapes.Exists(x => x.shape == s)));
		shapes.ForEach(x => added.add(x.restore()));
		modifyScene(added, removed, false);
	}

	public virtual int[] getOperationHistoryIds() => Enumerable.Range(1, history.Count).ToArray();

	public virtual int getLastOperation() => last;

	public virtual void setUndoMark() => mark = last + 1;

	public virtual void convertToComposite()
	{
		// Folds steps mark through last into one: mark 2, last 4 leaves one step at 2 with last 2,
		// and drops later steps. Needs a step recorded since setUndoMark.
		List<Snapshot>[] step = {history[mark][0], history[last][1]};
		history.RemoveRange(mark, history.Count - mark);
		history.Add(step);
		last = mark;
	}

	// a shape's geometry and its faces' materials; faces are replaced, never edited in place
	private class Snapshot
	{
		internal ToolShape shape;
		private float[] vertices;
		private java.util.List faces;
		private IC3DMaterial[] materials;

		internal Snapshot(ToolShape s)
		{
			shape = s;
			vertices = s.vertices;
			faces = s.faces;
			// Materials are copied because the material tool assigns them onto existing faces.
			materials = faces.toArray().Select(f => ((Face) f).material).ToArray();
		}

		internal ToolShape restore()
		{
			shape.vertices = vertices;
			shape.faces = faces;
			for (int i = 0; i < materials.Length; i++)
			{
				((Face) faces.get(i)).material = materials[i];
			}
			return shape;
		}
	}

	public virtual void setGrid(Vector3Df o, Vector3Df x, Vector3Df y, Vector3Df z) => grid = new Vector3Df[] {o, x, y, z};

	public virtual Vector3Df getGridOrigin() => grid[0];

	public virtual void getGridBasis(Vector3Df bx, Vector3Df by, Vector3Df bz)
	{
		grid[1].c.CopyTo(bx.c, 0);
		grid[2].c.CopyTo(by.c, 0);
		grid[3].c.CopyTo(bz.c, 0);
	}

	public virtual void getGridBasisNormalized(Vector3Df bx, Vector3Df by, Vector3Df bz)
	{
		getGridBasis(bx, by, bz);
		bx.normalize();
		by.normalize();
		bz.normalize();
	}

	public virtual Vector3Df findNearestGridIntersection(int cx, int cy, Vector3Df p, Vector3Df reference, Vector3Df offset)
	{
		Vector3Df q = new Vector3Df(p.c[0] + offset.c[0], p.c[1] + offset.c[1], p.c[2] + offset.c[2]).subEq(grid[0]);
		// With origin 0 and unit axes, p (2.4, 3.6, 5) gives (2, 4, 0); Math.Round takes halves to
		// even. The result lies in the plane of origin, x and y.
		float i = (float) Math.Round(q.dot(grid[1]) / grid[1].dot(grid[1])), j = (float) Math.Round(q.dot(grid[2]) / grid[2].dot(grid[2]));
		Vector3Df r = new Vector3Df();
		for (int k = 0; k < 3; k++)
		{
			r.c[k] = grid[0].c[k] + i * grid[1].c[k] + j * grid[2].c[k];
		}
		return r;
	}

	public virtual Vector3Df mapToTerrain(int x, int y, bool includeShapes)
	{
		float[] p = support.mapToTerrain(x, y, includeShapes);
		return new Vector3Df(p[0], p[1], p[2]);
	}

	/// <summary>
	/// 10 pixels at a pixel size of 0.5 give 5.
	/// </summary>
	public virtual float mapViewportToRenderScale(Vector3Df p, float pixels) => pixels * support.getPixelSize(p.c[0], p.c[1], p.c[2]);

	public virtual float getHandleSize() => config.handleSize;

	public virtual Face pick(int x, int y)
	{
		Vector3Df p = mapToTerrain(x, y, true);
		foreach (ToolShape s in scene.values())
		{
			foreach (Face f in s.faces)
			{
				// Hit when p is within 1e-3 of the outer ring's plane and inside its axis-aligned
				// bounding box; holes are not checked, and the first hit in scene order wins.
				if (Math.Abs(IC3DGeometryContainerUtils.calcNormal(s.vertices, f.rings[0]).dot(IC3DGeometryContainerUtils.getVertexPosition(f.rings[0][0], s.vertices).subEq(p))) < 1E-3 && Enumerable.Range(0, 3).All(k => f.rings[0].Min(i => s.vertices[i * 3 + k]) <= p.c[k] && p.c[k] <= f.rings[0].Max(i => s.vertices[i * 3 + k])))
				{
					return f;
				}
			}
		}
		return null;
	}

	public virtual void setModelSelection(java.util.Collection objects, SelectionMode mode)
	{
		if (mode == SelectionMode.REPLACE)
		{
			// A collection from an earlier getSelection keeps the old set.
			selection = new IdentityHashSet();
		}
		foreach (object o in objects)
		{
			selection.remove(o);
			if (mode != SelectionMode.SUBTRACT)
			{
				selection.add(o);
			}
		}
		// Listeners are told on every call, changed or not.
		foreach (ISelectionChangedListener l in listeners)
		{
			l.selectionChanged();
		}
	}

	public virtual java.util.Collection getSelection() => selection;

	public virtual object getLeadSelection() => selection.toArray().LastOrDefault();

	public virtual void addSelectionChangedListener(ISelectionChangedListener l) => listeners.add(l);

	public virtual void removeSelectionChangedListener(ISelectionChangedListener l) => listeners.remove(l);

	public virtual object getHoverObj() => hoverObj;

	public virtual void setHoverObj(object o) => hoverObj = o;

	public virtual ITool getActiveTool() => activeTool;

	public virtual void setActiveTool(ITool t) => activeTool = t;

	public virtual void info(string msg) => log(Editor3D.LogLevel.LOG_INFO, msg);

	public virtual void error(Options options, Exception e) => log(Editor3D.LogLevel.LOG_ERROR, e.Message);

	private void log(Editor3D.LogLevel level, string msg)
	{
		if (level.val >= config.logLevel.val)
		{
			support.log(level, msg);
		}
	}

	public virtual string getEditorRPKURL() => config.editorRPKURL;
}
