/*
 * Defines boxed VM values: each sealed subclass holds one primitive behind a Value() getter and a
 * Value(x) setter overload, and passes a fixed kind number to ValueBase, which also keeps a free
 * flags word. The base supplies the kind and flags accessors and a shallow Clone, while its
 * RawValue and CopyFrom throw NotSupportedException unless a subclass overrides them. NodeBase is
 * a separate abstract root for node kinds.
 */
using System;

/// <summary>
/// A typed value of the VM. Each kind passes its number to the constructor, and the conversions
/// switch on that number to read the other kind's Value().
/// </summary>
internal abstract class ValueBase
{
	/// <summary>
	/// Set once by the subclass constructor; each kind here passes a distinct number.
	/// </summary>
	private readonly int kind;

	/// <summary>
	/// Starts at 0; SetFlags replaces the whole word, with no masking.
	/// </summary>
	private int flags;

	protected ValueBase(int kind)
	{
		this.kind = kind;
	}

	public int Kind()
	{
		return this.kind;
	}

	public int Flags()
	{
		return this.flags;
	}

	public void SetFlags(int flags)
	{
		this.flags = flags;
	}

	/// <summary>
	/// Both accessors throw in the base, so using RawValue on a kind that doesn't override it fails
	/// at run time rather than yielding null.
	/// </summary>
	public virtual object RawValue
	{
		get
		{
			throw new NotSupportedException();
		}
		set
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// A copy of the same kind with the same value and flags.
	/// </summary>
	public virtual ValueBase Clone()
	{
		// MemberwiseClone copies kind, flags and the held value; a field holding a reference would
		// be shared by both copies.
		return (ValueBase)this.MemberwiseClone();
	}

	/// <summary>
	/// The base throws for any source, without looking at its kind.
	/// </summary>
	public virtual ValueBase CopyFrom(ValueBase other)
	{
		throw new NotSupportedException();
	}
}
/// <summary>
/// Adds no members; it only forwards the subclass's kind.
/// </summary>
internal abstract class NodeBase : ValueBase
{
	protected NodeBase(int kind)
		: base(kind)
	{
	}
}
/// <summary>
/// Every kind below follows this pattern: the field starts at its type's default, and the setter
/// stores the value unchecked and unconverted.
/// </summary>
internal sealed class ShortValue : ValueBase
{
	private short shortValue;

	public ShortValue()
		: base(8)
	{
	}

	public short Value()
	{
		return this.shortValue;
	}

	public void Value(short value)
	{
		this.shortValue = value;
	}
}
internal sealed class ULongValue : ValueBase
{
	private ulong ulongValue;

	public ULongValue()
		: base(25)
	{
	}

	public ulong Value()
	{
		return this.ulongValue;
	}

	public void Value(ulong value)
	{
		this.ulongValue = value;
	}
}
internal sealed class DoubleValue : ValueBase
{
	private double doubleValue;

	public DoubleValue()
		: base(11)
	{
	}

	public double Value()
	{
		return this.doubleValue;
	}

	public void Value(double value)
	{
		this.doubleValue = value;
	}
}
internal sealed class LongValue : ValueBase
{
	private long longValue;

	public LongValue()
		: base(22)
	{
	}

	public long Value()
	{
		return this.longValue;
	}

	public void Value(long value)
	{
		this.longValue = value;
	}
}
internal sealed class ByteValue : ValueBase
{
	private byte byteValue;

	public ByteValue()
		: base(7)
	{
	}

	public byte Value()
	{
		return this.byteValue;
	}

	public void Value(byte value)
	{
		this.byteValue = value;
	}
}
internal sealed class SByteValue : ValueBase
{
	private sbyte sbyteValue;

	public SByteValue()
		: base(12)
	{
	}

	public sbyte Value()
	{
		return this.sbyteValue;
	}

	public void Value(sbyte value)
	{
		this.sbyteValue = value;
	}
}
internal sealed class UIntValue : ValueBase
{
	private uint uintValue;

	public UIntValue()
		: base(15)
	{
	}

	public uint Value()
	{
		return this.uintValue;
	}

	public void Value(uint value)
	{
		this.uintValue = value;
	}
}
internal sealed class BoolValue : ValueBase
{
	private bool boolValue;

	public BoolValue()
		: base(10)
	{
	}

	public bool Value()
	{
		return this.boolValue;
	}

	public void Value(bool value)
	{
		this.boolValue = value;
	}
}
internal sealed class DecimalValue : ValueBase
{
	private decimal decimalValue;

	public DecimalValue()
		: base(26)
	{
	}

	public decimal Value()
	{
		return this.decimalValue;
	}

	public void Value(decimal value)
	{
		this.decimalValue = value;
	}
}
internal sealed class CharValue : ValueBase
{
	private char charValue;

	public CharValue()
		: base(9)
	{
	}

	public char Value()
	{
		return this.charValue;
	}

	public void Value(char value)
	{
		this.charValue = value;
	}
}
internal sealed class IntPtrValue : ValueBase
{
	/// <summary>
	/// IntPtr and UIntPtr are stored as they are, so their width follows the process's bitness.
	/// </summary>
	private IntPtr intPtrValue;

	public IntPtrValue()
		: base(2)
	{
	}

	public IntPtr Value()
	{
		return this.intPtrValue;
	}

	public void Value(IntPtr value)
	{
		this.intPtrValue = value;
	}
}
internal sealed class UIntPtrValue : ValueBase
{
	private UIntPtr uintPtrValue;

	public UIntPtrValue()
		: base(21)
	{
	}

	public UIntPtr Value()
	{
		return this.uintPtrValue;
	}

	public void Value(UIntPtr value)
	{
		this.uintPtrValue = value;
	}
}
