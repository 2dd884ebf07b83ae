namespace org.renleza.collections;

using System.Collections.Generic;

public class IdentityHashSet : java.util.HashSet
{
	public IdentityHashSet() => eq = ReferenceEqualityComparer.Instance;
}
