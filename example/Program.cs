/*
 * Console demo: Host maps each pixel straight to a ground point and prints the shape calls it
 * gets, and Main builds an editor on it, adds one square and prints its face count.
 */
using System;
using com.esri.tool;

// A host whose pixel (x, y) shows the point (x, y, 0).
class Host : IToolSupport
{
	public float[] mapToTerrain(int x, int y, bool includeShapes) => new float[] {x, y, 0};
	public float getPixelSize(float x, float y, float z) => 1;
	public void setShape(long handle, Shape shape) => Console.WriteLine("setShape " + handle);
	public void removeShape(long handle) => Console.WriteLine("removeShape " + handle);
	public void log(Editor3D.LogLevel level, string message) => Console.WriteLine(level.name() + " " + message);

	static void Main()
	{
		Editor3D editor = new Editor3D(new Host(), new PrtEngine(), new Editor3DConfig());
		// Twelve floats, three per corner: a 10 by 10 square in the z = 0 plane.
		long h = editor.addShape("square", new float[] {0, 0, 0, 10, 0, 0, 10, 10, 0, 0, 10, 0});
		Console.WriteLine("shape " + h + ": " + editor.getShape(h).getFaceCount() + " face(s)");
	}
}
