// Stand-in for Java.Lang (Mono.Android's Java base types) and Android.Runtime: managed objects,
// value boxes for string/int/bool with value equality, and the Java exception types.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
	public interface IJavaObject : IDisposable
	{
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName)
		{
			FullName = fullName;
		}

		public string FullName { get; }

		public bool IsApplication { get; set; }
	}
}

namespace Java.Lang
{
	public interface ICharSequence : Android.Runtime.IJavaObject, IEnumerable<char>
	{
	}

	public partial class Object : Android.Runtime.IJavaObject
	{
		public Class Class => new Class(GetType());

		/// <summary>
		/// Does nothing in this stub; in Mono.Android, Dispose releases the object's handle to its
		/// Java peer.
		/// </summary>
		public virtual void Dispose()
		{
		}

		public static implicit operator Object(string value)
		{
			return value == null ? null : new String(value);
		}

		public static implicit operator Object(int value)
		{
			return new Integer(value);
		}

		public static explicit operator string(Object value)
		{
			return value?.ToString();
		}
	}

	public sealed class String : Object, ICharSequence
	{
		readonly string value;

		public String(string value)
		{
			this.value = value ?? "";
		}

		public IEnumerator<char> GetEnumerator()
		{
			return value.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return value.GetEnumerator();
		}

		public override bool Equals(object obj)
		{
			return obj is String s ? s.value == value : obj is string t && t == value;
		}

		public override int GetHashCode()
		{
			return value.GetHashCode();
		}

		public override string ToString()
		{
			return value;
		}
	}

	public sealed class Integer : Object, IConvertible
	{
		public Integer(int value)
		{
			Value = value;
		}

		public int Value { get; }

		public override bool Equals(object obj)
		{
			return obj is Integer i ? i.Value == Value : obj is int n && n == Value;
		}

		public override int GetHashCode()
		{
			return Value;
		}

		public override string ToString()
		{
			return Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		TypeCode IConvertible.GetTypeCode() => TypeCode.Int32;
		bool IConvertible.ToBoolean(IFormatProvider p) => Value != 0;
		byte IConvertible.ToByte(IFormatProvider p) => (byte)Value;
		char IConvertible.ToChar(IFormatProvider p) => (char)Value;
		DateTime IConvertible.ToDateTime(IFormatProvider p) => throw new InvalidCastException();
		decimal IConvertible.ToDecimal(IFormatProvider p) => Value;
		double IConvertible.ToDouble(IFormatProvider p) => Value;
		short IConvertible.ToInt16(IFormatProvider p) => (short)Value;
		int IConvertible.ToInt32(IFormatProvider p) => Value;
		long IConvertible.ToInt64(IFormatProvider p) => Value;
		sbyte IConvertible.ToSByte(IFormatProvider p) => (sbyte)Value;
		float IConvertible.ToSingle(IFormatProvider p) => Value;
		string IConvertible.ToString(IFormatProvider p) => ToString();
		object IConvertible.ToType(Type t, IFormatProvider p) => Convert.ChangeType(Value, t, p);
		ushort IConvertible.ToUInt16(IFormatProvider p) => (ushort)Value;
		uint IConvertible.ToUInt32(IFormatProvider p) => (uint)Value;
		ulong IConvertible.ToUInt64(IFormatProvider p) => (ulong)Value;
	}

	public sealed class Boolean : Object
	{
		public Boolean(bool value)
		{
			Value = value;
		}

		public bool Value { get; }

		public override bool Equals(object obj)
		{
			return obj is Boolean b ? b.Value == Value : obj is bool v && v == Value;
		}

		public override int GetHashCode()
		{
			// This stub hashes true to 1 and false to 0; Java's Boolean.hashCode gives 1231 and
			// 1237.
			return Value ? 1 : 0;
		}

		public override string ToString()
		{
			return Value ? "true" : "false";
		}
	}

	public sealed class Class : Object
	{
		readonly Type type;

		public Class(Type type)
		{
			this.type = type;
		}

		public Reflect.Field GetDeclaredField(string name)
		{
			// Any name gives a Field here; Java's getDeclaredField throws NoSuchFieldException for
			// a field the class does not declare.
			return new Reflect.Field(type, name);
		}

		public override string ToString()
		{
			// Gives the .NET type's full name; Java's Class.toString gives "class " followed by
			// the Java class name.
			return type.FullName;
		}
	}

	public class Throwable : System.Exception, Android.Runtime.IJavaObject
	{
		public Throwable(string message) : base(message)
		{
		}

		public void Dispose()
		{
		}
	}

	public class Exception : Throwable
	{
		public Exception(string message) : base(message)
		{
		}
	}

	public class RuntimeException : Exception
	{
		public RuntimeException(string message) : base(message)
		{
		}
	}
}

namespace Java.Lang.Reflect
{
	public sealed class Field : Java.Lang.Object
	{
		internal Field(System.Type type, string name)
		{
		}

		public bool Accessible { get; set; }

		/// <summary>
		/// Does nothing in this stub; Java's Field.setBoolean writes the value into the field.
		/// </summary>
		public void SetBoolean(Java.Lang.Object obj, bool value)
		{
		}
	}
}

namespace Java.Util.Zip
{
	public class ZipEntry : Java.Lang.Object
	{
	}
}

namespace Java.Lang
{
	public class IllegalStateException : RuntimeException
	{
		public IllegalStateException(string message) : base(message)
		{
		}
	}

	public class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException(string message) : base(message)
		{
		}
	}
}
