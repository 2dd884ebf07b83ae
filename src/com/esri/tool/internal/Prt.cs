namespace com.esri.tool.@internal;

using System;
using com.esri.prt.clients.ce;

public class Options
{
	public Options(Editor3DState est)
	{
	}
}

public class PRTJob
{
	public PRTJob(ICEToolbox toolbox, MeshWrapper mesh, string rpkURL, string startRule) => throw new NotImplementedException();

	public virtual void put(string key, object value) => throw new NotImplementedException();

	public virtual void setStartRule(string rule) => throw new NotImplementedException();
}

public class PRTGenerator : IGeometryGenerator
{
	public static PRTResult[] runPRT(PRTJob job) => throw new NotImplementedException();
}
