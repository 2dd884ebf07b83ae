// Stand-in for the host's rule engine (PRT) behind ICEToolbox, for the tests and the example: the
// editor rule package's two start rules, SliceDistance and Slice.
using System;
using com.esri.tool;
using com.esri.prt.clients.ce;

public class PrtEngine : ICEToolbox
{
	public RuleFileInfo getRuleFileInfo(string rpkURL) => new RuleFileInfo {startRules = new string[] {"SliceDistance", "Slice"}};

	public PRTResult[] generate(MeshWrapper shape, string rpkURL, string startRule, java.util.Map attributes) => throw new NotImplementedException();
}
