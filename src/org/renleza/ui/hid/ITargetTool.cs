/*
 * Declares three selection modes inside an otherwise empty interface.
 */
namespace org.renleza.ui.hid;

public interface ITargetTool
{
	public enum SelectionMode
	{
		REPLACE, ADD, SUBTRACT
	}
}
