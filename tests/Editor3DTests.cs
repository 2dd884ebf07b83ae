/*
 * Drives Editor3D with the test class as host and the PrtEngine stub as rule engine. Every host
 * callback is recorded as text in events, and every progress fraction in steps. The tests assert
 * on these lists and on the editor's getters. Shapes come from the cube, sides and polygon
 * helpers, and xUnit's fresh instance per test gives a new editor whose handles start at 1.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.esri.tool;
using com.procedural.ceshape;
using org.renleza.lib3d2;
using org.renleza.lib3d2.buffers;
using Xunit;
using LogLevel = com.esri.tool.Editor3D.LogLevel;

public class Editor3DTests : IToolSupport, ISelectionChangedListener, IProgressListener
{
	/// <summary>
	/// Entries read like "set 1", "remove 2", "LOG_ERROR ..." or "selection", and several tests
	/// check their exact order or count.
	/// </summary>
	List<string> events = new List<string>();
	List<float> steps = new List<float>();
	Editor3DConfig config = new Editor3DConfig {moveToolDelayMs = 7};
	Editor3D e;

	public Editor3DTests() => e = new Editor3D(this, new PrtEngine(), config);

	// pixel (x, y) shows the point (x, y, 0)
	float[] IToolSupport.mapToTerrain(int x, int y, bool includeShapes) => new float[] {x, y, 0};
	float IToolSupport.getPixelSize(float x, float y, float z) => 0.5f;
	void IToolSupport.setShape(long handle, Shape shape) => events.Add("set " + handle);
	void IToolSupport.removeShape(long handle) => events.Add("remove " + handle);
	void IToolSupport.log(LogLevel level, string message) => events.Add(level.name() + " " + message);
	void ISelectionChangedListener.selectionChanged() => events.Add("selection");

	bool IProgressListener.progress(float fraction)
	{
		steps.Add(fraction);
		// Returning false cancels the operation, so the seventh call, at Count 7, stops it.
		return steps.Count < 7;
	}

	// a box (bit k of vertex j is coordinate k) and its faces: bottom, top, front, back, left, right
	static float[] cube(float size, float x = 0) => Enumerable.Range(0, 24).Select(i => (i / 3 >> i % 3 & 1) * size + (i % 3 == 0 ? x : 0)).ToArray();
	/// <summary>
	/// The bottom face 0, 2, 3, 1 is every vertex whose z bit is 0, and fours gives each face four
	/// corners.
	/// </summary>
	static int[] sides = {0, 2, 3, 1, 4, 5, 7, 6, 0, 1, 5, 4, 2, 6, 7, 3, 0, 4, 6, 2, 1, 3, 7, 5}, fours = {4, 4, 4, 4, 4, 4};
	long box(float x = 0, float size = 1) => e.addShape("box", cube(size, x), sides, fours, null);
	ToolShape shape(long h) => (ToolShape) e.getShape(h);
	int[] faces(params long[] h) => h.Select(x => e.getShape(x).getFaceCount()).ToArray();

	// a polygon shape buffer of closed rings (x, y)
	static ShapeBufferWrapper polygon(params double[][] rings)
	{
		BinaryWriter w = new BinaryWriter(new MemoryStream());
		int n = 0;
		// Writes the ints 5, eight zeros, the ring count and the point count, then each ring's
		// first point index as a running sum. For outer and inner those indices are 0 and 5.
		new int[] {5, 0, 0, 0, 0, 0, 0, 0, 0, rings.Length, rings.Sum(r => r.Length / 2)}.Concat(rings.Select(r => (n += r.Length / 2) - r.Length / 2)).ToList().ForEach(w.Write);
		rings.SelectMany(r => r).ToList().ForEach(w.Write);
		return new ShapeBufferWrapper(((MemoryStream) w.BaseStream).ToArray());
	}

	// a clockwise square, a counter-clockwise triangle in it; a triangle with a hole
	static double[] outer = {0, 0, 0, 4, 4, 4, 4, 0, 0, 0}, inner = {1, 1, 2, 2, 1, 2, 1, 1};
	static float[] holed = {0, 0, 0, 4, 0, 0, 4, 4, 0, 1, 1, 0, 1, 2, 0, 2, 2, 0};

	[Fact]
	public void shapes()
	{
		// Face 1 is listed as a hole, so the shape gets one face with two rings. The name goes in
		// as UTF-8 bytes and must read back as Häuser.
		long a = e.addShape(System.Text.Encoding.UTF8.GetBytes("Häuser"), holed, new int[] {0, 1, 2, 5, 4, 3}, new int[] {3, 3}, new int[] {1});
		e.forceSetShape(a);
		// Handle 9 does not exist and is ignored. Shape b gets handle 2, and its removal is the
		// fourth event.
		e.destroyShapes(new long[] {e.addShape("b", holed), 9});
		Assert.Equal(new object[] {"Häuser", 2, 1, a}, new object[] {shape(a).name, shape(a).getFace(0).rings.Length, e.getShapeCount(), e.getShapes()[0]});
		e.purge();
		Assert.Equal(new string[] {"set 1", "set 1", "set 2", "remove 2", "remove 1"}, events);
	}

	[Fact]
	public void toolsAndHost()
	{
		e.getRectangleTool(false).activate();
		long a = box(0, 2);
		// Pixel (1, 1) lands on the box's bottom and becomes the hover object. (3, 1) lies outside
		// the 2-wide box and clears the hover.
		e.getSelectTool().mouseMoved(1, 1);
		object hover = e.getHoverObject();
		e.getSelectTool().mouseMoved(3, 1);
		Editor3D.addGenerator(new com.esri.tool.@internal.PRTGenerator());
		// Expects the config's 7 as the static back-off, a scale of 1.5 with a host pixel size of
		// 0.5, and the stub's second start rule.
		Assert.Equal(new object[] {7, e.getRectangleTool(false), e.getShape(a), null, 1, 1.5f, "Slice"}, new object[] {ISketchTool.moveBackoffTimeMs, e.getActiveTool(), hover, e.getHoverObject(), Editor3D.generators.values().size(), e.screenToRenderScale(1, 2, 3, 3), e.getRuleFileInfo("x.rpk").startRules[1]});
	}

	[Fact]
	public void logLevels()
	{
		Assert.Throws<java.lang.IllegalArgumentException>(() => LogLevel.valueOf("LOG_LOUD"));
		// This is set after the editor was built. The union's LOG_INFO line is then dropped, and
		// only the one-byte buffer's error gets through.
		config.logLevel = LogLevel.valueOf("LOG_WARNING");
		e.setSelection(new long[] {box(), box(1)});
		e.unionSelection();
		e.addMultipatch(new ShapeBufferWrapper(new byte[1]), 0, 0);
		Assert.StartsWith("LOG_ERROR", Assert.Single(events, m => m.StartsWith("LOG")));
	}

	[Fact]
	public void selectionAndGrid()
	{
		long a = box(), b = box(2);
		e.addSelectionChangedListener(this);
		// Handle 9 is skipped, and the given order b, a is kept.
		e.setSelection(new long[] {9, b, a});
		e.addToSelection(a, new int[] {1, 6, 3});
		e.removeFromSelection(a, new int[] {1});
		Assert.Equal(new object[] {e.getShape(b), e.getShape(a), shape(a).getFace(3)}, e.getSelection());
		e.removeSelectionChangedListener(this);
		e.setSelection(null);
		// The three selection events come from the set, add and remove calls. Clearing after the
		// listener is removed fires none.
		Assert.Equal(new object[] {0, 3}, new object[] {e.getSelection().Length, events.Count(m => m == "selection")});
		e.setGrid(10, 20, 0, 4, 0, 0, 0, 2, 0, 0, 0, 3);
		// The basis comes back as unit axes even though the steps are 4, 2 and 3. From origin (10,
		// 20), 17 lies between 14 and 18, so x is 18. 25 lies halfway between 24 and 26, and 24 is
		// expected.
		Assert.Equal(new float[] {10, 20, 0, 4, 0, 0, 0, 2, 0, 0, 0, 3, 1, 0, 0, 0, 1, 0, 0, 0, 1, 18, 24, 0}, e.getGrid().Concat(e.getGridBasis()).Concat(e.findNearestGridIntersection(17, 25)));
	}

	[Fact]
	public void shapeBuffers()
	{
		long withHole = e.addMultipart(polygon(outer, inner), 0, 0);
		// Expects one face with two rings, and the outer ring's normal z, cast to int, is 1.
		Assert.Equal(new int[] {1, 2, 1}, faces(withHole).Append(shape(withHole).getFace(0).rings.Length).Append((int) IC3DGeometryContainerUtils.calcNormal(shape(withHole).vertices, shape(withHole).getFace(0).rings[0]).c[2]));
		// A polygon buffer fails as a multipatch, and a lone counter-clockwise ring fails as a
		// multipart. Each returns handle 0 and logs one error.
		Assert.Equal(new object[] {0L, 0L, 2}, new object[] {e.addMultipatch(polygon(outer), 0, 0), e.addMultipart(polygon(inner), 0, 0), events.Count(m => m.StartsWith("LOG_ERROR"))});
	}

	[Fact]
	public void cleanupShapes()
	{
		long two = e.addMultipart(polygon(outer, outer.Select((c, i) => i % 2 == 0 ? c + 4 : c).ToArray()), 0, 0), a = box();
		e.cleanupShapes(new long[] {two, a, 9}, 0.001f, 1);
		e.cleanupShapes(new long[] {a}, 0, 0);
		// The two squares sharing x = 4 merge into one face whose ring keeps 6 points. The box
		// keeps its six faces, and the two calls leave two history entries.
		Assert.Equal(new int[] {1, 6, 6, 2}, faces(two, a).Append(shape(two).getFace(0).rings[0].Length).Append(e.getOperationHistory().Length));
	}

	[Fact]
	public void separateAndCombine()
	{
		long a = box(), b = box(2);
		e.setSelection(new long[] {b});
		e.addToSelection(a, new int[] {0, 1});
		e.separateSelection();
		e.separateSelection();
		// Expects box a with its four unselected faces first, then eight one-face shapes, with
		// seven objects selected.
		Assert.Equal(new int[] {4, 1, 1, 1, 1, 1, 1, 1, 1, 7}, faces(e.getShapes()).Append(e.getSelection().Length));
		e.setSelection(e.getShapes());
		e.combineSelection();
		e.combineSelection();
		// Combining gathers all 12 faces into a, and the four calls leave two history entries.
		Assert.Equal(new object[] {e.getShape(a), 12, 2}, e.getSelection().Append(shape(a).getFaceCount()).Append(e.getOperationHistory().Length));
	}

	[Fact]
	public void unionIsOneUndoStep()
	{
		long a = box(), b = box(1);
		object top = shape(b).getFace(1);
		e.setSelection(new long[] {a, b});
		e.unionSelection();
		Assert.Equal("LOG_INFO Union Tool: Selected 2 shape(s) with 12 face(s). Merged into 1 shape with 8 face(s).", events.Last());
		e.undo();
		// Undo must restore the very same face object, not an equal copy.
		Assert.Same(top, shape(b).getFace(1));
		// The whole union is one history entry, and after undo the last index is -1.
		Assert.Equal(new int[] {6, 6, 1, -1}, faces(a, b).Concat(e.getOperationHistory()).Append(e.getLastOperationIndex()));
		e.redo();
		Assert.Equal(new int[] {8}, faces(e.getShapes()));
	}

	[Fact]
	public void materials()
	{
		e.setProceduralMaterial(new PRTParams());
		IC3DMaterial red = new C3DMaterial();
		long a = e.addShape("parts", new float[][] {cube(1), cube(1, 2)}, new int[][] {sides, sides}, new int[][] {fours, fours}, new IC3DMaterial[] {null, red});
		e.addToSelection(a, new int[] {1});
		e.applyMaterialToSelection(true);
		object m = shape(a).getFace(1).material;
		e.applyMaterialToObject(shape(a).getFace(2), false);
		e.resetMaterial();
		e.applyMaterialToObject(e.getShape(a), true);
		// Face 2 gets the same material as face 1. After resetMaterial, applying to the whole
		// shape leaves faces 0 and 6 unchanged, and only one history entry results.
		Assert.Equal(new object[] {true, null, m, red, false, 1}, new object[] {m is C3DMaterial, shape(a).getFace(0).material, shape(a).getFace(2).material, shape(a).getFace(6).material, e.hasMaterial(), e.getOperationHistory().Length});
		e.undo();
		Assert.Null(shape(a).getFace(1).material);
	}

	[Fact]
	public void slice()
	{
		ShapeBufferWrapper box = new ShapeBufferWrapper(), front = new ShapeBufferWrapper(), back = new ShapeBufferWrapper();
		// a box of 2 with its bottom face last
		com.esri.filegdb.MultipatchUtilities.toMultipatch(new com.esri.prt.clients.ce.MeshWrapper("box", cube(2), sides[4..].Concat(sides[..4]).ToArray(), fours, new int[0]), box);
		// A plane at z = 5 misses the box of height 2, so the result is 0 and neither buffer is
		// written.
		Assert.Equal(0, e.slice(box, 0, 0, 5, 0, 0, 1, true, front, back, null));
		Assert.Null(front.getBuffer() ?? back.getBuffer());
		// Slices through (0, 1, z) with normal (nx, 0, 1), then re-imports both halves and counts
		// their faces. front and back are overwritten on every call.
		IEnumerable<int> cut(float z, float nx, bool closeCut, IProgressListener listener) => new int[] {e.slice(box, 0, 1, z, nx, 0, 1, closeCut, front, back, listener)}.Concat(faces(e.addMultipatch(front, 0, 0), e.addMultipatch(back, 0, 0)));
		// at half height; 0.5 above the bottom, which stays without caps; tilted, x + z = 1.5
		Assert.Equal(new int[] {3, 6, 6, 3, 5, 5, 3, 5, 7}, cut(1, 0, true, null).Concat(cut(0.5f, 0, false, this)).Concat(cut(1.5f, 1, true, null)));
		Assert.Throws<OperationCanceled>(() => e.slice(box, 0, 0, 1, 0, 0, 1, true, front, back, this));
		// The listened cut reports 0 to 1 in quarters. The cancelled run stops at the seventh
		// report, 0.25, yet still reports 1 before throwing.
		Assert.Equal(new float[] {0, 0.25f, 0.5f, 0.75f, 1, 0, 0.25f, 1}, steps);
	}
}
