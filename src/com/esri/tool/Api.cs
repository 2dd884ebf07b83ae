/*
 * Declares the editor's public contracts: tool interfaces, host callbacks in IToolSupport, the
 * procedural toolbox, listeners, configuration and data holders. ISketchTool is the shared tool
 * base: it keeps the Editor3DState, becomes the active tool on activate and sets hover from
 * picking.
 */
namespace com.esri.tool;

using System;
using com.esri.prt.clients.ce;
using com.esri.tool.@internal;

public interface ITool
{
	void activate();
	void mouseMoved(int x, int y);
	void setFallbackTool(ITool tool);
}

public interface ISelectTool : ITool
{
}

public interface IMoveTool : ITool
{
}

public interface IPushPullTool : ITool
{
}

public interface IMaterialTool : ITool
{
}

public interface IRectangleTool : ITool
{
}

public interface ICircleTool : ITool
{
}

public interface IOffsetTool : ITool
{
}

public abstract class ISketchTool : ITool
{
	public static int moveBackoffTimeMs;

	protected internal Editor3DState est;
	protected internal ITool fallbackTool;

	protected ISketchTool(Editor3DState est) => this.est = est;

	public virtual void activate() => est.setActiveTool(this);

	/// <summary>
	/// Hover becomes the shape owning the picked face, or null when nothing is hit.
	/// </summary>
	public virtual void mouseMoved(int x, int y) => est.setHoverObj(est.pick(x, y)?.getContainer());

	public virtual void setFallbackTool(ITool tool) => fallbackTool = tool;
}

public interface IToolSupport
{
	float[] mapToTerrain(int x, int y, bool includeShapes);
	float getPixelSize(float x, float y, float z);
	void setShape(long handle, Shape shape);
	void removeShape(long handle);
	void log(Editor3D.LogLevel level, string message);
}

public interface ICEToolbox
{
	RuleFileInfo getRuleFileInfo(string rpkURL);
	PRTResult[] generate(MeshWrapper shape, string rpkURL, string startRule, java.util.Map attributes);
}

public interface IGeometryGenerator
{
}

public interface IProgressListener
{
	bool progress(float fraction);
}

public interface ISelectionChangedListener
{
	void selectionChanged();
}

public class OperationCanceled : Exception
{
}

public class Editor3DConfig
{
	public int moveToolDelayMs;
	public string editorRPKURL;
	public float handleSize;
	/// <summary>
	/// Messages below this level are dropped by Editor3DState before reaching the host.
	/// </summary>
	public Editor3D.LogLevel logLevel = Editor3D.LogLevel.LOG_INFO;
}

public interface Shape
{
	int getFaceCount();
}

public class ShapeBufferWrapper
{
	private byte[] buffer;

	/// <summary>
	/// The buffer stays null until setBuffer fills it, as toMultipatch does.
	/// </summary>
	public ShapeBufferWrapper()
	{
	}

	public ShapeBufferWrapper(byte[] buffer) => this.buffer = buffer;

	public virtual byte[] getBuffer() => buffer;

	public virtual void setBuffer(byte[] buffer) => this.buffer = buffer;
}

public class PRTResult
{
	public MeshWrapper gu;
	private java.util.Map reports;

	public PRTResult(MeshWrapper gu, java.util.Map reports)
	{
		this.gu = gu;
		this.reports = reports;
	}

	/// <summary>
	/// The stored value must be a boxed bool for the cast to succeed.
	/// </summary>
	public virtual bool getBoolean(string key) => (bool) reports.get(key);

	public virtual double getDouble(string key) => Convert.ToDouble(reports.get(key));
}

public class PRTParams
{
	public string rpkURL;
	public string startRule;
	public java.util.Map attributes;
}

public class UVMapperParams
{
	/// <summary>
	/// Scales default to 1; offsets and rotation to 0.
	/// </summary>
	public float scaleU = 1, scaleV = 1, offsetU, offsetV, rotation;
}

public class RuleFileInfo
{
	public string[] startRules;
}
