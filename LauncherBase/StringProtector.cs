using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The box that copies of one InternedString share.
/// </summary>
internal sealed class InternedHolder
{
	public InternedEntry Entry;
}
internal sealed class InternedEntry
{
	public ProtectedState State;

	/// <summary>
	/// The plain string while it is alive; empty for an entry that Protect made.
	/// </summary>
	public WeakReference WeakValue;

	/// <summary>
	/// The string the entry was made from, tracked until its first recovery.
	/// </summary>
	public WeakReference TrackedValue;
}
/// <summary>
/// What the registry keeps for a string: it lives as long as the string it is keyed by.
/// </summary>
internal sealed class InternedRecord
{
	public readonly InternedEntry Entry;

	/// <summary>
	/// The value and the state are those of the entry; only the entry is kept.
	/// </summary>
	public InternedRecord(string value, InternedEntry entry, ProtectedState state)
	{
		this.Entry = entry;
	}
}
internal sealed class ProtectedState
{
	public readonly object SyncRoot = new object();

	/// <summary>
	/// The protected bytes of the string, or null when nothing was protected.
	/// </summary>
	public byte[] Data;

	public bool IsUnicode;

	public bool IsConsumed;
}
/// <summary>
/// Keeps a string's text protected for the current user (DPAPI) and wipes plain copies.
/// </summary>
internal static class StringProtector
{
	public static InternedEntry Protect(string value)
	{
		ProtectedState state = new ProtectedState();
		// Text that is all ASCII is kept one byte per character.
		state.IsUnicode = Encoding.UTF8.GetByteCount(value) != value.Length;
		byte[] plain = StringProtector.GetEncoding(state.IsUnicode).GetBytes(value);
		state.Data = ProtectedData.Protect(plain, null, DataProtectionScope.CurrentUser);
		Array.Clear(plain, 0, plain.Length);
		return new InternedEntry
		{
			State = state,
			TrackedValue = new WeakReference(value, trackResurrection: true)
		};
	}

	public static string Unprotect(byte[] data, bool isUnicode)
	{
		byte[] plain = ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
		try
		{
			return StringProtector.GetEncoding(isUnicode).GetString(plain);
		}
		finally
		{
			Array.Clear(plain, 0, plain.Length);
		}
	}

	/// <summary>
	/// Overwrites the string's characters in place with zeros.
	/// </summary>
	public static void Wipe(string value)
	{
		GCHandle handle = GCHandle.Alloc(value, GCHandleType.Pinned);
		try
		{
			Marshal.Copy(new char[value.Length], 0, handle.AddrOfPinnedObject(), value.Length);
		}
		finally
		{
			handle.Free();
		}
	}

	private static Encoding GetEncoding(bool isUnicode)
	{
		if (!isUnicode)
		{
			return Encoding.ASCII;
		}
		return Encoding.Unicode;
	}
}
