/*
 * PRTJob bundles a toolbox, mesh, rule package URL, start rule and attribute map, and runPRT
 * passes them to the toolbox's generate. Options takes a state but keeps nothing.
 */
namespace com.esri.tool.@internal;

using com.esri.prt.clients.ce;

public class Options
{
	public Options(Editor3DState est)
	{
	}
}

public class PRTJob
{
	internal ICEToolbox toolbox;
	internal MeshWrapper mesh;
	internal string rpkURL, startRule;
	internal java.util.Map attributes = new java.util.HashMap();

	public PRTJob(ICEToolbox toolbox, MeshWrapper mesh, string rpkURL, string startRule)
	{
		this.toolbox = toolbox;
		this.mesh = mesh;
		this.rpkURL = rpkURL;
		this.startRule = startRule;
	}

	/// <summary>
	/// Adds or replaces one attribute.
	/// </summary>
	public virtual void put(string key, object value) => attributes.put(key, value);

	public virtual void setStartRule(string rule) => startRule = rule;
}

public class PRTGenerator : IGeometryGenerator
{
	public static PRTResult[] runPRT(PRTJob job) => job.toolbox.generate(job.mesh, job.rpkURL, job.startRule, job.attributes);
}
