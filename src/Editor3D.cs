/*
 * Builds one shared Editor3DState and every editing tool around it, then forwards shape,
 * selection, grid, undo and material calls to that state. Shapes come in as multipatch or
 * multipart buffers or raw arrays. They are optionally cleaned up, pushed into the scene through
 * modifyScene, and identified to callers by their native handle, with 0 meaning failure. Slicing
 * converts a multipatch to a mesh and runs PRT twice: first to measure the cut, then to cut. It
 * can strip the cap faces and writes the pieces into front and back buffers. A static map of
 * geometry generators, keyed by class name, is seeded in the static constructor.
 */
using System;

namespace com.esri.tool
{
	using org.renleza.lib3d2;
	using org.renleza.lib3d2.buffers;
	using MeshWrapper = com.esri.prt.clients.ce.MeshWrapper;
	using MultipatchUtilities = com.esri.filegdb.MultipatchUtilities;
	using SeparateFacesState = com.procedural.ceshape.SeparateFacesState;
	using ToolShape = com.procedural.ceshape.ToolShape;
	using CombineFacesState = com.procedural.ceshape.CombineFacesState;
	using IC3DGeometryContainerUtils = org.renleza.lib3d2.buffers.IC3DGeometryContainerUtils;
	using C3DBufferGeometry = org.renleza.lib3d2.buffers.C3DBufferGeometry;
	using Face = org.renleza.lib3d2.buffers.C3DBufferGeometry.Face;
	using IdentityHashSet = org.renleza.collections.IdentityHashSet;
	using MathUtilities = org.renleza.math.MathUtilities;
	using Vector3Df = org.renleza.math.Vector3Df;
	using ITargetTool = org.renleza.ui.hid.ITargetTool;
	using PRTGenerator = com.esri.tool.@internal.PRTGenerator;
	using PRTJob = com.esri.tool.@internal.PRTJob;
	using Options = com.esri.tool.@internal.Options;
	using Editor3DState = com.esri.tool.@internal.Editor3DState;
	using MaterialTool = com.esri.tool.@internal.MaterialTool;
	using MoveTool = com.esri.tool.@internal.MoveTool;
	using OffsetTool = com.esri.tool.@internal.OffsetTool;
	using PushPullTool = com.esri.tool.@internal.PushPullTool;
	using PushPullTool2 = com.esri.tool.@internal.PushPullTool2;
	using RectangleTool = com.esri.tool.@internal.RectangleTool;
	using RectangleTool2 = com.esri.tool.@internal.RectangleTool2;
	using CircleTool = com.esri.tool.@internal.CircleTool;
	using SelectTool = com.esri.tool.@internal.SelectTool;
	using AtomicBoolean = java.util.concurrent.atomic.AtomicBoolean;



	/// <summary>
	/// Entry point for the 3D editor integration. Instantiates all tools and
	/// provides a set of methods to interact with the Editor3D as well as pushing
	/// geometry to the scene. This class provides a layer of indirection of the
	/// public API to avoid any kind of dependencies to the core 3d api (via IKVM).
	/// </summary>
	public class Editor3D : java.lang.Object
	{


		/// <summary>
		/// Shared state handed to every tool; nearly all public methods here delegate to it.
		/// </summary>
		private Editor3DState est;



		/// <summary>
		/// Geometry generator map. Invokes PRT for model generation and clipping
		/// </summary>
		internal static java.util.Map generators = new java.util.HashMap();

		/// <summary>
		/// Kept for building PRT jobs in slice and for rule file lookups.
		/// </summary>
		private ICEToolbox cetb;
		private ISelectTool st;
		private IMoveTool mt;
		private IPushPullTool ppt;
		/// <summary>
		/// Alternate push-pull tool, returned by getPushPullTool when classic is false.
		/// </summary>
		private IPushPullTool ppt2;
		private IMaterialTool tt;
		private IRectangleTool rt;
		private IRectangleTool rt2;
		private ICircleTool ct;
		private IOffsetTool ot;


		internal int lastCursorX;


		internal int lastCursorY;


		internal static AtomicBoolean loggingStarted = new AtomicBoolean();


		/// <summary>
		/// Registers a PRTGenerator before the class is first used.
		/// </summary>
		static Editor3D()
		{
			addGenerator(new PRTGenerator());
		}


		/// <summary>
		/// Log levels.
		/// </summary>
		[Serializable]
		public sealed class LogLevel : java.lang.Enum
		{

			public static LogLevel LOG_TRACE { get; private set; }

			public static LogLevel LOG_DEBUG { get; private set; }

			public static LogLevel LOG_INFO { get; private set; }

			public static LogLevel LOG_WARNING { get; private set; }

			public static LogLevel LOG_ERROR { get; private set; }

			public static LogLevel LOG_FATAL { get; private set; }

			public static LogLevel LOG_NO { get; private set; }

			/// <summary>
			/// LOG_NO uses 1000 instead of its ordinal 6, so comparing val ranks it above every
			/// other level.
			/// </summary>
			public int val { get; private set; }

			private static LogLevel[] enumValues;

			private LogLevel(string str, int i, int val) : base(str, i)
			{
				this.val = val;
			}

			public static LogLevel[] values()
			{
				// Returns a copy so callers cannot reorder or overwrite the shared array.
				return (LogLevel[]) enumValues.Clone();
			}

			public static LogLevel valueOf(string name)
			{
				// Uses Java enum lookup, which throws for a name that matches no constant.
				return (LogLevel) java.lang.Enum.valueOf(ikvm.@internal.ClassLiteral<LogLevel>.Value, name);
			}

			static LogLevel()
			{
				LOG_TRACE = new LogLevel("LOG_TRACE", 0, 0);
				LOG_DEBUG = new LogLevel("LOG_DEBUG", 1, 1);
				LOG_INFO = new LogLevel("LOG_INFO", 2, 2);
				LOG_WARNING = new LogLevel("LOG_WARNING", 3, 3);
				LOG_ERROR = new LogLevel("LOG_ERROR", 4, 4);
				LOG_FATAL = new LogLevel("LOG_FATAL", 5, 5);
				LOG_NO = new LogLevel("LOG_NO", 6, 1000);
				enumValues = new LogLevel[] { LOG_TRACE, LOG_DEBUG, LOG_INFO, LOG_WARNING, LOG_ERROR, LOG_FATAL, LOG_NO};
			}
		}





		/// <summary>
		/// Adds a geometry generator to the list of available generators
		/// </summary>
		/// <param name="generator"> the generator to add
		/// </param>
		public static void addGenerator(IGeometryGenerator generator)
		{
			// HashMap is not synchronized, so writes lock on the map itself.
			lock (generators)
			{
				// The key is the runtime class name, so adding a second generator of the same
				// class replaces the first.
				generators.put(java.lang.Object.instancehelper_getClass(generator).getName(), generator);
			}
		}

		/// <summary>
		/// Each tool gets a fallback tool. The move tool falls back to the shared select tool st.
		/// The material and offset tools fall back to new SelectTools limited to Face objects. The
		/// push-pull, rectangle and circle tools each get their own new MoveTool rather than mt.
		/// </summary>
		public Editor3D(IToolSupport toolSupport, ICEToolbox ceToolbox, Editor3DConfig config)
		{
			est = new Editor3DState(toolSupport, ceToolbox, config);
			cetb = ceToolbox;
			st = new SelectTool(est, true);
			mt = new MoveTool(est);
			ppt = new PushPullTool(est);
			ppt2 = new PushPullTool2(est);
			tt = new MaterialTool(est);
			rt = new RectangleTool(est);
			rt2 = new RectangleTool2(est);
			ct = new CircleTool(est);
			ot = new OffsetTool(est);
			mt.setFallbackTool(getSelectTool());
			tt.setFallbackTool(new SelectTool(est, true, new java.lang.Class[] {ikvm.@internal.ClassLiteral<Face>.Value}));
			ppt.setFallbackTool(new MoveTool(est));
			ppt2.setFallbackTool(new MoveTool(est));
			rt.setFallbackTool(new MoveTool(est));
			rt2.setFallbackTool(new MoveTool(est));
			ct.setFallbackTool(new MoveTool(est));
			ot.setFallbackTool(new SelectTool(est, false, new java.lang.Class[] {ikvm.@internal.ClassLiteral<Face>.Value}));
			// Static field, so the last Editor3D constructed sets the move delay for all sketch
			// tools.
			ISketchTool.moveBackoffTimeMs = config.moveToolDelayMs;
		}

		public virtual IPushPullTool getPushPullTool(bool classic)
		{
			return classic ? ppt : ppt2;
		}

		public virtual IMoveTool getMoveTool()
		{
			return mt;
		}

		public virtual ISelectTool getSelectTool()
		{
			return st;
		}

		public virtual IMaterialTool getMaterialTool()
		{
			return tt;
		}

		public virtual IRectangleTool getRectangleTool(bool classic)
		{
			return classic ? rt : rt2;
		}

		public virtual ICircleTool getCircleTool()
		{
			return ct;
		}

		public virtual IOffsetTool getOffsetTool()
		{
			return ot;
		}



		/// <summary>
		/// Handles with no shape are skipped. Cleanup runs only when the two values sum above zero,
		/// e.g. 0 and 0 skip it, while 0.01 and 0 run it.
		/// </summary>
		public virtual void cleanupShapes(long[] shapeHandles, float vertexTolerance, float minMergeAngleDegrees)
		{
			foreach (long h in shapeHandles)
			{
				com.procedural.cemodel.IShape shp = est.getShape(h);
				if (shp != null && vertexTolerance + minMergeAngleDegrees > 0f)
				{
					est.cleanup(shp, vertexTolerance, minMergeAngleDegrees);
				}
			}
		}

		/// <summary>
		/// Any exception from conversion, cleanup or scene update is reported through est.error and
		/// turned into a return of 0.
		/// </summary>
		public virtual long addMultipatch(ShapeBufferWrapper multipatch, float vertexTolerance, float minMergeAngleDegrees)
		{
			try
			{
				com.procedural.cemodel.IShape shp = MultipatchUtilities.multipatchToShape(est, multipatch);
				if (vertexTolerance + minMergeAngleDegrees > 0f)
				{
					est.cleanup(shp, vertexTolerance, minMergeAngleDegrees);
				}
				est.modifyScene(java.util.Collections.singleton(shp), null, false);
				// The cast assumes the converter returns a ToolShape; otherwise the exception is
				// caught and 0 is returned.
				return ((ToolShape) shp).getNativeHandle();
			}
			catch (Exception t)
			{
				est.error(new Options(est), t);
			}
			return 0L;
		}

		public virtual long addMultipart(ShapeBufferWrapper multipart, float vertexTolerance, float minMergeAngleDegrees)
		{
			try
			{
				com.procedural.cemodel.IShape shp = MultipatchUtilities.multipartToShape(est, multipart);
				// A buffer without a usable polygon yields null, which is reported as a
				// NullPointerException and returns 0.
				if (shp == null)
				{
					est.error(new Options(est), new java.lang.NullPointerException("shape buffer does not contain a valid polygon"));
					return 0L;
				}
				if (vertexTolerance + minMergeAngleDegrees > 0f)
				{
					est.cleanup(shp, vertexTolerance, minMergeAngleDegrees);
				}
				est.modifyScene(java.util.Collections.singleton(shp), null, false);
				return ((ToolShape) shp).getNativeHandle();
			}
			catch (Exception t)
			{
				est.error(new Options(est), t);
			}
			return 0L;
		}

		/// <summary>
		/// Decodes the bytes with the java.lang.String constructor and delegates to the string
		/// overload.
		/// </summary>
		public virtual long addShape(byte[] nameUtf8, float[] vertices, int[] indices, int[] counts, int[] holes)
		{
			return addShape(java.lang.String.newhelper(nameUtf8), vertices, indices, counts, holes);
		}

		/// <summary>
		/// Unlike the buffer imports, the array overloads neither clean up nor catch exceptions;
		/// failures reach the caller.
		/// </summary>
		public virtual long addShape(string name, float[] vertices, int[] indices, int[] counts, int[] holes)
		{
			com.procedural.cemodel.IShape shp = est.newShape(name, vertices, indices, counts, holes);
			est.modifyScene(java.util.Collections.singleton(shp), null, false);
			return ((ToolShape) shp).getNativeHandle();
		}

		public virtual long addShape(string name, float[] vertices)
		{
			com.procedural.cemodel.IShape shp = est.newShape(name, vertices);
			est.modifyScene(java.util.Collections.singleton(shp), null, false);
			return ((ToolShape) shp).getNativeHandle();
		}

		public virtual long addShape(string name, float[][] vertices, int[][] indices, int[][] counts, IC3DMaterial[] materials)
		{
			com.procedural.cemodel.IShape shp = est.newShape(name, vertices, indices, counts, materials);
			est.modifyScene(java.util.Collections.singleton(shp), null, false);
			return ((ToolShape) shp).getNativeHandle();
		}

		/// <summary>
		/// Returns null when the handle is unknown or the shape is not a Shape.
		/// </summary>
		public virtual Shape getShape(long shapeHandle)
		{
			com.procedural.cemodel.IShape shp = est.getShape(shapeHandle);
			return shp as Shape;
		}

		public virtual long[] getShapes()
		{
			// The array is sized from the current count and then filled by the state.
			long[] handles = new long[est.getShapeCount()];
			est.getShapes(handles);
			return handles;
		}

		public virtual void forceSetShape(long nativeHandle)
		{
			est.refresh(nativeHandle);
		}

		public virtual int getShapeCount()
		{
			return est.getShapeCount();
		}

		public virtual void destroyShapes(long[] shapeHandles)
		{
			est.disposeShapes(shapeHandles);
		}

		public virtual void redo()
		{
			est.redoCurrentTool();
		}

		public virtual void undo()
		{
			est.undoCurrentTool();
		}

		public virtual int[] getOperationHistory()
		{
			return est.getOperationHistoryIds();
		}

		public virtual int getLastOperationIndex()
		{
			return est.getLastOperation();
		}


		public virtual void setGrid(float oX, float oY, float oZ, float xX, float xY, float xZ, float yX, float yY, float yZ, float zX, float zY, float zZ)
		{
			est.setGrid(new Vector3Df(oX, oY, oZ), new Vector3Df(xX, xY, xZ), new Vector3Df(yX, yY, yZ), new Vector3Df(zX, zY, zZ));
		}

		/// <summary>
		/// Returns 12 floats in setGrid order: origin, then the X, Y and Z basis vectors.
		/// </summary>
		public virtual float[] getGrid()
		{
			Vector3Df bX = new Vector3Df();
			Vector3Df bY = new Vector3Df();
			Vector3Df bZ = new Vector3Df();
			Vector3Df o = est.getGridOrigin();
			est.getGridBasis(bX, bY, bZ);
			return new float[] {o.c[0], o.c[1], o.c[2], bX.c[0], bX.c[1], bX.c[2], bY.c[0], bY.c[1], bY.c[2], bZ.c[0], bZ.c[1], bZ.c[2]};
		}

		/// <summary>
		/// Returns 9 floats of the normalized basis, with no origin.
		/// </summary>
		public virtual float[] getGridBasis()
		{
			Vector3Df bX = new Vector3Df();
			Vector3Df bY = new Vector3Df();
			Vector3Df bZ = new Vector3Df();
			est.getGridBasisNormalized(bX, bY, bZ);
			return new float[] {bX.c[0], bX.c[1], bX.c[2], bY.c[0], bY.c[1], bY.c[2], bZ.c[0], bZ.c[1], bZ.c[2]};
		}

		/// <summary>
		/// A null array or handles that resolve to no shape give an empty set, which REPLACE turns
		/// into a cleared selection.
		/// </summary>
		public virtual void setSelection(long[] shapesHandles)
		{
			IdentityHashSet newSelection = new IdentityHashSet();
			if (shapesHandles != null)
			{
				foreach (long handle in shapesHandles)
				{
					Shape shape = getShape(handle);
					if (shape != null)
					{
						newSelection.add(shape);
					}
				}
			}
			est.setModelSelection(newSelection, ITargetTool.SelectionMode.REPLACE);
		}

		/// <summary>
		/// Does nothing unless the handle resolves to a ToolShape. Indices at or above the face
		/// count are skipped, e.g. with 4 faces, index 4 is ignored.
		/// </summary>
		public virtual void addToSelection(long shapeHandle, int[] faceIndices)
		{
			IdentityHashSet selObjs = new IdentityHashSet();
			Shape o = getShape(shapeHandle);
			if (o is ToolShape)
			{
				int c = o.getFaceCount();
				foreach (int index in faceIndices)
				{
					if (index < c)
					{
						selObjs.add(((ToolShape) o).getFace(index));
					}
				}
				est.setModelSelection(selObjs, ITargetTool.SelectionMode.ADD);
			}
		}

		/// <summary>
		/// Same filtering as addToSelection, but the chosen faces are subtracted from the
		/// selection.
		/// </summary>
		public virtual void removeFromSelection(long shapeHandle, int[] faceIndices)
		{
			IdentityHashSet selObjs = new IdentityHashSet();
			Shape o = getShape(shapeHandle);
			if (o is ToolShape)
			{
				int c = o.getFaceCount();
				foreach (int index in faceIndices)
				{
					if (index < c)
					{
						selObjs.add(((ToolShape) o).getFace(index));
					}
				}
				est.setModelSelection(selObjs, ITargetTool.SelectionMode.SUBTRACT);
			}
		}

		/// <summary>
		/// Returns 1 when only the front buffer is filled, 2 when only the back is, 3 when both
		/// are, and 0 when the plane misses or no piece results.
		/// </summary>
		public virtual int slice(ShapeBufferWrapper input, float ox, float oy, float oz, float nx, float ny, float nz, bool closeCut, ShapeBufferWrapper front, ShapeBufferWrapper back, IProgressListener progress)
		{
			try
			{
				Editor3D.progress(progress, 0);
				MeshWrapper m = MultipatchUtilities.multipatchToMeshWrappr(est, input);
				Editor3D.progress(progress, 25);
				// The first run uses the SliceDistance rule to get an outside flag and a distance
				// for the plane.
				PRTJob job = new PRTJob(cetb, m, est.getEditorRPKURL(), "SliceDistance");
				job.put("posX", java.lang.Float.valueOf(ox));
				job.put("posY", java.lang.Float.valueOf(oy));
				job.put("posZ", java.lang.Float.valueOf(oz));
				Vector3Df p = new Vector3Df(ox, oy, oz);
				Vector3Df n = new Vector3Df(nx, ny, nz).normalize();
				// Picks a helper axis that is not parallel to n. E.g. n=(0,1,0) has y set, so Z is
				// chosen. Then n×Z=(1,0,0) becomes xAxis and xAxis×n=(0,0,1) becomes zAxis. For
				// n=(0,0,1), Z would be parallel, so Y is used instead.
				Vector3Df xAxis = Vector3Df.ONE;
				if (n.c[0] != 0 || n.c[1] != 0)
					xAxis = Vector3Df.Z;
				else
				{
					if (n.c[0] != 0 || n.c[2] != 0)
						xAxis = Vector3Df.Y;
					else
					{
						if (n.c[1] != 0 || n.c[2] != 0)
							xAxis = Vector3Df.X;
					}
				}

				xAxis = n.cross(xAxis).normalize();
				Vector3Df zAxis = xAxis.cross(n);
				// The frame (xAxis, n, zAxis) puts the plane normal on the local y axis. Its Euler
				// angles are passed to PRT in degrees.
				Vector3Df a = MathUtilities.extractEulerAngles(xAxis, n, zAxis);
				job.put("xAngle", java.lang.Double.valueOf(java.lang.Math.toDegrees(a.c[0])));
				job.put("yAngle", java.lang.Double.valueOf(java.lang.Math.toDegrees(a.c[1])));
				job.put("zAngle", java.lang.Double.valueOf(java.lang.Math.toDegrees(a.c[2])));
				PRTResult[] r = PRTGenerator.runPRT(job);
				Editor3D.progress(progress, 50);
				// The plane misses the mesh, so nothing is written; the finally block still
				// reports 100 percent.
				if (r[0].getBoolean("outside"))
				{
					return 0;
				}

				// The second run reuses the same job, adding the measured distance and switching
				// to the Slice start rule.
				job.put("distance", java.lang.Double.valueOf(r[0].getDouble("distance")));
				job.setStartRule("Slice");
				r = PRTGenerator.runPRT(job);
				Editor3D.progress(progress, 75);
				// When closeCut is false, the planar faces on the cut plane are removed from each
				// piece.
				if (!closeCut)
				{
					foreach (PRTResult result in r)
					{
						removeClosing(result.gu, p, n);
					}
				}
				switch (r.Length)
				{
					// With one result, its name decides the buffer: "Back" fills back and returns
					// 2; any other name fills front and returns 1.
					case 1:
						if ("Back".Equals(r[0].gu.getName()))
						{
							MultipatchUtilities.toMultipatch(r[0].gu, back);
							return 2;
						}
						MultipatchUtilities.toMultipatch(r[0].gu, front);
						return 1;
					case 2:
						// With two results, the first is taken as the front and the second as the
						// back.
						MultipatchUtilities.toMultipatch(r[1].gu, back);
						MultipatchUtilities.toMultipatch(r[0].gu, front);
						return 3;
					default:
						return 0;
				}
			}
			finally
			{
				// Runs on success, early return and exception alike. A listener that returns false
				// here still raises OperationCanceled.
				Editor3D.progress(progress, 100);
			}
		}

		/// <summary>
		/// Removes faces from the end of the mesh backwards, stopping at the first face that is not
		/// a cap. A cap is a face whose normal is within |dot| &gt; 0.999999 of the plane normal
		/// and whose first vertex lies less than 1E-3 units from the plane along the normal.
		/// Because the loop stops at the first non-cap face, this only works when the closing faces
		/// come last in the mesh.
		/// </summary>
		private void removeClosing(MeshWrapper mesh, Vector3Df origin, Vector3Df normal)
		{
			// Faces count as caps only when |cos| between their normal and the plane normal
			// exceeds 0.999999.
			const float tolAngle = 0.999999f;
			int iFace = mesh.getFaceCount();
			while (true)
			{
				iFace--;
				// Stops after the first face is removed (iFace below 0) or at the first face not
				// aligned with the plane. The negated comparison also stops on a NaN dot product.
				if (iFace < 0 || !(java.lang.Math.abs(IC3DGeometryContainerUtils.calcNormal(mesh, iFace).dot(normal)) > tolAngle))
				{
					break;
				}
				// Distance to the plane is measured only from the face's first vertex, taken from
				// the first index and vertex attribute arrays.
				Vector3Df delta = IC3DGeometryContainerUtils.getVertexPosition(mesh.getIndices()[0][IC3DGeometryContainerUtils.getFirstEdgeIndex(iFace, mesh)], mesh.getVertexAttr()[0]);
				delta.subEq(origin);
				if (!(java.lang.Math.abs(delta.dot(normal)) < 1E-3f))
				{
					break;
				}
				IC3DGeometryContainerUtils.removeFace(iFace, mesh);
			}
		}

		/// <summary>
		/// Maps percent to a 0 to 1 fraction, e.g. 75 becomes 0.75. A null listener is ignored, and
		/// a false reply aborts through OperationCanceled.
		/// </summary>
		private static void progress(IProgressListener progress, int percent)
		{
			if (progress != null && !progress.progress(percent / 100f))
			{
				throw new OperationCanceled();
			}
		}

		/// <summary>
		/// The cursor's terrain point is passed twice as a reference position. The method returns
		/// the raw component array of the grid point found.
		/// </summary>
		public virtual float[] findNearestGridIntersection(int cursorX, int cursorY)
		{
			Vector3Df terrainPos = est.mapToTerrain(cursorX, cursorY, false);
			return est.findNearestGridIntersection(cursorX, cursorY, terrainPos, terrainPos, Vector3Df.ZERO).c;
		}

		public virtual float screenToRenderScale(float x, float y, float z, float pixels)
		{
			return est.mapViewportToRenderScale(new Vector3Df(x, y, z), pixels);
		}


		public virtual float getHandleSize()
		{
			return est.getHandleSize();
		}



		/// <summary>
		/// Commits only when the operation reports it can execute; otherwise the selection is left
		/// as is.
		/// </summary>
		public virtual void separateSelection()
		{
			SeparateFacesState op = new SeparateFacesState(est, est.getSelection(), true);
			if (op.canExecute())
			{
				est.commit(op);
			}
		}

		/// <summary>
		/// Forced selection change is set before the canExecute check and commit.
		/// </summary>
		public virtual void combineSelection()
		{
			CombineFacesState op = new CombineFacesState(est, est.getSelection());
			op.setForceSelectionChange(true);
			if (op.canExecute())
			{
				est.commit(op);
			}
		}

		/// <summary>
		/// The lead selection decides the target. It can be a shape itself or a component whose
		/// container is the shape; any other kind makes this a no-op.
		/// </summary>
		public virtual void unionSelection()
		{
			java.util.ArrayList sourceObjects = new java.util.ArrayList(est.getSelection());
			object leadSelection = est.getLeadSelection();
			com.procedural.cemodel.IShape leadShape = null;
			if (leadSelection is com.procedural.cemodel.IShape)
			{
				leadShape = (com.procedural.cemodel.IShape) leadSelection;
			}
			else
			{
				if (leadSelection is C3DBufferGeometry.Component)
				{
					leadShape = (com.procedural.cemodel.IShape) ((C3DBufferGeometry.Component) leadSelection).getContainer();
				}
			}
			if (leadShape != null)
			{
				unionFaces(sourceObjects, leadShape);
			}
		}

		/// <summary>
		/// Counts are taken before commit, which merges the sources into leadShape. The log line
		/// can then compare input shapes and faces with the merged result.
		/// </summary>
		private void unionFaces(java.util.List sourceObjects, com.procedural.cemodel.IShape leadShape)
		{
			CombineFacesState op = new CombineFacesState(est, sourceObjects, null, null, leadShape);
			int inFaceCount = 0;
			java.util.List sourceShapes = op.getSourceShapes();
			int inShapeCount = sourceShapes.size();
			foreach (com.procedural.cemodel.IShape shp in sourceShapes)
			{
				inFaceCount += shp.getFaceCount();
			}
			// The undo mark is placed before commit, so the union, cleanup and composite
			// conversion sit after one mark.
			est.setUndoMark();
			est.commit(op);
			// Fixed cleanup of 1E-06 vertex tolerance and 1 degree merge angle, applied only to
			// the merged shape.
			est.cleanup(leadShape, 1E-06f, 1f);
			est.info("Union Tool: Selected " + inShapeCount + " shape(s) with " + inFaceCount + " face(s). Merged into 1 shape with " + leadShape.getFaceCount() + " face(s).");
			est.convertToComposite();
		}

		/// <summary>
		/// The material methods below forward directly to the state's material helper.
		/// </summary>
		public virtual void applyMaterialToSelection(bool commit)
		{
			est.material.applyMaterialToSelection(commit);
		}

		public virtual void applyMaterialToObject(object o, bool commit)
		{
			est.material.applyMaterialToObject(o, commit);
		}

		public virtual void setColorMaterial(float red, float green, float blue, float alpha)
		{
			est.material.setColorMaterial(red, green, blue, alpha);
		}

		public virtual void setColorMapMaterial(int width, int height, byte[] colorMap, byte[] alpha)
		{
			est.material.setColorMapMaterial(width, height, colorMap, alpha);
		}

		public virtual void setUVMapperParams(UVMapperParams @params)
		{
			est.material.setUVMapperParams(@params);
		}

		public virtual void setProceduralMaterial(PRTParams @params)
		{
			est.material.setProceduralMaterial(@params);
		}

		public virtual void resetMaterial()
		{
			est.material.resetMaterial();
		}

		public virtual bool hasMaterial()
		{
			return est.material.hasMaterial();
		}

		public virtual void purge()
		{
			est.purge();
		}

		public virtual ITool getActiveTool()
		{
			return est.getActiveTool();
		}

		public virtual void addSelectionChangedListener(ISelectionChangedListener listener)
		{
			est.addSelectionChangedListener(listener);
		}

		public virtual void removeSelectionChangedListener(ISelectionChangedListener listener)
		{
			est.removeSelectionChangedListener(listener);
		}

		/// <summary>
		/// Returns a new array of the current selection, which later selection changes do not
		/// alter.
		/// </summary>
		public virtual object[] getSelection()
		{
			return est.getSelection().toArray();
		}

		public virtual RuleFileInfo getRuleFileInfo(string rpkURL)
		{
			return cetb.getRuleFileInfo(rpkURL);
		}

		public virtual object getHoverObject()
		{
			return est.getHoverObj();
		}

		/// <summary>
		/// Returns the toolbox passed to the constructor.
		/// </summary>
		public virtual ICEToolbox getCEToolox()
		{
			return cetb;
		}
    }

}
