// Stand-in for the IKVM runtime (java.*, ikvm.internal), which no registry serves: only the
// members this library calls, backed by .NET.
namespace java.lang
{
	using System.Reflection;

	public class Object
	{
		public static Class instancehelper_getClass(object o) => new Class(o.GetType());
	}

	public class Class
	{
		internal System.Type type;

		public Class(System.Type type) => this.type = type;

		public virtual string getName() => type.FullName;
	}

	public abstract class Enum : Object
	{
		private string n;

		protected Enum(string name, int ordinal) => n = name;

		public string name() => n;

		public static Enum valueOf(Class c, string name) => c.type.GetProperty(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as Enum ?? throw new IllegalArgumentException("No enum constant " + c.getName() + "." + name);
	}

	public class String
	{
		/// <summary>
		/// Always decodes UTF-8, whereas Java's new String(byte[]) uses the platform default
		/// charset.
		/// </summary>
		public static string newhelper(byte[] b) => System.Text.Encoding.UTF8.GetString(b);
	}

	public class Float
	{
		public static object valueOf(float f) => f;
	}

	public class Double
	{
		public static object valueOf(double d) => d;
	}

	public class Math
	{
		public static float abs(float f) => System.Math.Abs(f);

		public static double toDegrees(double r) => r * 180 / System.Math.PI;
	}

	public class NullPointerException : System.Exception
	{
		public NullPointerException(string msg) : base(msg)
		{
		}
	}

	public class IllegalArgumentException : System.Exception
	{
		public IllegalArgumentException(string msg) : base(msg)
		{
		}
	}
}

namespace java.util
{
	using System.Collections;
	using System.Collections.Generic;

	public interface Collection : IEnumerable
	{
		int size();
		bool add(object o);
		bool remove(object o);
		bool contains(object o);
		object[] toArray();
	}

	public interface Set : Collection
	{
	}

	public interface List : Collection
	{
		object get(int i);
	}

	public interface Map
	{
		object put(object k, object v);
		object get(object k);
		object remove(object k);
		Collection values();
	}

	public class AbstractCollection : List<object>, Collection
	{
		protected bool unique;

		public virtual int size() => Count;

		public virtual bool add(object o)
		{
			if (unique && contains(o))
			{
				return false;
			}
			Add(o);
			return true;
		}

		public virtual bool remove(object o) => Remove(o);

		public virtual bool contains(object o) => Contains(o);

		public virtual object[] toArray() => ToArray();

		public virtual object get(int i) => this[i];
	}

	public class ArrayList : AbstractCollection, List
	{
		public ArrayList()
		{
		}

		public ArrayList(Collection c) => AddRange(c.toArray());
	}

	public class HashSet : AbstractCollection, Set
	{
		public HashSet() => unique = true;
	}

	/// <summary>
	/// Because this is backed by Dictionary, a null key throws here, unlike Java's HashMap, which
	/// accepts one. values() returns a copy, not Java's live view.
	/// </summary>
	public class HashMap : Dictionary<object, object>, Map
	{
		public virtual object put(object k, object v)
		{
			object old = get(k);
			this[k] = v;
			return old;
		}

		public virtual object get(object k) => this.GetValueOrDefault(k);

		public virtual object remove(object k) => Remove(k, out object old) ? old : null;

		public virtual Collection values()
		{
			ArrayList l = new ArrayList();
			l.AddRange(Values);
			return l;
		}
	}

	public class Collections
	{
		/// <summary>
		/// Returns a mutable set, unlike Java's immutable singleton.
		/// </summary>
		public static Set singleton(object o) => new HashSet {o};
	}
}

namespace java.util.concurrent.atomic
{
	/// <summary>
	/// Empty: none of Java's AtomicBoolean methods exist here.
	/// </summary>
	public class AtomicBoolean
	{
	}
}

namespace ikvm.@internal
{
	public static class ClassLiteral<T>
	{
		public static readonly java.lang.Class Value = new java.lang.Class(typeof(T));
	}
}
