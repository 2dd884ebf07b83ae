/*
 * Material data: a colour, a sized colour map with alpha, UV or procedural parameters.
 */
namespace org.renleza.lib3d2;

using com.esri.tool;

public interface IC3DMaterial
{
}

public class C3DMaterial : IC3DMaterial
{
	public float[] color;
	public int width, height;
	public byte[] colorMap, alpha;
	public UVMapperParams uvParams;
	public PRTParams procedural;
}
