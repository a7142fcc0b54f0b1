/*
 * Wraps a 64-bit id in a class with implicit conversions to and from int and long, so ids can be
 * passed where either integer type is expected. Each arithmetic operator builds a new instance
 * from the operands' Value fields. Equality and hashing follow Value rather than object identity.
 */
namespace Mice.Utility;

/// <summary>
/// Wannabe wrapper for c++ vtkIdType
/// </summary>
internal class vtkIdType
{
	/// <summary>
	/// This field is public and mutable, so changing it on an instance already used as a dictionary
	/// key changes that key's hash.
	/// </summary>
	public long Value;
	public vtkIdType(int value)
	{
		this.Value = value;
	}
	public vtkIdType(long value)
	{
		this.Value = value;
	}
	/// <summary>
	/// In the default unchecked context this keeps only the low 32 bits when Value is outside int
	/// range, so 4294967297 becomes 1.
	/// </summary>
	public static implicit operator int(vtkIdType d)
	{
		return (int)d.Value;
	}
	public static implicit operator vtkIdType(int d)
	{
		return new vtkIdType(d);
	}
	public static implicit operator long(vtkIdType d)
	{
		return d.Value;
	}
	public static implicit operator vtkIdType(long d)
	{
		return new vtkIdType(d);
	}
	/// <summary>
	/// Compares the stored values, so two separate instances that both hold 5 are equal.
	/// </summary>
	public static bool operator ==(vtkIdType a, vtkIdType b)
	{
		// Null on either side compares by reference.
		if (ReferenceEquals(a, b)) return true;
		if (a is null || b is null) return false;
		return a.Value == b.Value;
	}
	public static bool operator !=(vtkIdType a, vtkIdType b)
	{
		return !(a == b);
	}
	public static vtkIdType operator -(vtkIdType a)
	{
		return new vtkIdType(-a.Value);
	}
	public static vtkIdType operator -(vtkIdType a, vtkIdType b)
	{
		return new vtkIdType(a.Value - b.Value);
	}
	public static vtkIdType operator -(vtkIdType a, int b)
	{
		return new vtkIdType(a.Value - b);
	}
	public static bool operator <(vtkIdType a, int b)
	{
		return a.Value < b;
	}
	public static bool operator >(vtkIdType a, int b)
	{
		return a.Value > b;
	}
	public static vtkIdType operator +(vtkIdType a, vtkIdType b)
	{
		return new vtkIdType(a.Value + b.Value);
	}
	public static vtkIdType operator +(vtkIdType a, int b)
	{
		return new vtkIdType(a.Value + b);
	}
	public static vtkIdType operator *(vtkIdType a, vtkIdType b)
	{
		return new vtkIdType(a.Value * b.Value);
	}
	public static vtkIdType operator *(vtkIdType a, int b)
	{
		return new vtkIdType(a.Value * b);
	}
	public static vtkIdType operator *(int b, vtkIdType a)
	{
		return new vtkIdType(b * a.Value);
	}
	/// <summary>
	/// Integer division truncates toward zero: 7/2 gives 3 and -7/2 gives -3. A zero divisor throws
	/// DivideByZeroException.
	/// </summary>
	public static vtkIdType operator /(vtkIdType a, vtkIdType b)
	{
		return new vtkIdType(a.Value / b.Value);
	}
	public static vtkIdType operator /(vtkIdType a, int b)
	{
		return new vtkIdType(a.Value / b);
	}
	public bool Equals(vtkIdType v)
	{
		// Return true if the fields match.
		return v.Value == this.Value;
	}
	public override bool Equals(object o)
	{
		return o.GetType() == typeof(vtkIdType) && (o as vtkIdType).Value == Value;
	}
	public override int GetHashCode()
	{
		// Hash follows the stored value, so equal values hash alike when used as dictionary
		// keys.
		return Value.GetHashCode();
	}
}
