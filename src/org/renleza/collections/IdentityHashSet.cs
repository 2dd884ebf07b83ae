/*
 * A java.util.HashSet subclass that adds no members.
 */
namespace org.renleza.collections;

public class IdentityHashSet : java.util.HashSet
{
}
