/*
 * Provides the building blocks that the rest of the program combines: a buffering wrapper and a
 * chained block mode over a pluggable BlockTransform, an HMAC-based key derivation, an Ascii85
 * decoder, numeric value wrappers that convert between kinds, a string holder backed by a weak
 * registry, app-setting readers and an HTTP report sender. BlockBufferTransform collects arbitrary
 * input into whole blocks for an inner BlockTransform such as XorChainTransform, which chains each
 * block before passing it to its own inner cipher. Both must be initialized before data flows, and
 * both reset their inner transform whenever they reset. ErrorReportSender keeps its URL in an
 * InternedString and takes a header value from AppSettingsReader; on any failure it reports the
 * exception and ends the process.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using Newtonsoft.Json;
using LauncherBase;

/// <summary>
/// Feeds an inner BlockTransform only whole blocks. Input that does not fill a block waits in
/// buffer until later calls complete it, or until a final call hands it to CopyPending.
/// </summary>
internal class BlockBufferTransform : TransformBase
{
	/// <summary>
	/// Sized once to the inner block size. It holds input bytes that have not been transformed yet.
	/// </summary>
	internal byte[] buffer;

	/// <summary>
	/// Between calls this stays below buffer.Length, because a buffer that becomes full is flushed
	/// at once.
	/// </summary>
	internal int bufferedCount;

	internal bool forward;

	internal BlockTransform innerTransform;

	protected BlockBufferTransform()
	{
	}

	public BlockBufferTransform(BlockTransform transform)
	{
		if (transform == null)
		{
			throw new ArgumentNullException(EncodedStrings.Get(-448938881));
		}
		this.innerTransform = transform;
		// WholeBlockLength and the loop in TransformInto treat buffer.Length and the inner block
		// size as the same value, so the inner block size must not change after construction.
		this.buffer = new byte[transform.GetBlockSize()];
		this.bufferedCount = 0;
	}

	public override string AlgorithmName
	{
		get
		{
			return this.innerTransform.AlgorithmName;
		}
	}

	public override void BeginTransform(bool forward, TransformParameters parameters)
	{
		this.forward = forward;
		// Resetting first discards any bytes buffered by an earlier run before the inner transform
		// is set up again.
		this.Reset();
		this.innerTransform.Initialize(forward, parameters);
	}

	public override int GetBlockSize()
	{
		return this.innerTransform.GetBlockSize();
	}

	/// <summary>
	/// Counts the output that whole blocks would produce, including bytes already buffered. For
	/// example, with a 16-byte block, 5 bytes buffered and length 30: total 35, remainder 3, result
	/// 32.
	/// </summary>
	public override int WholeBlockLength(int length)
	{
		int total = length + this.bufferedCount;
		int remainder = total % this.buffer.Length;
		return total - remainder;
	}

	public override int CountWithPending(int length)
	{
		return length + this.bufferedCount;
	}

	public override byte[] Transform(byte[] input, int offset, int length)
	{
		if (input == null)
		{
			throw new ArgumentNullException(EncodedStrings.Get(-448938936));
		}
		if (length < 1)
		{
			// Empty input gives null rather than an empty array. A short input that only fills the
			// buffer also gives null, because output stays null when outputLength is 0.
			return null;
		}
		int outputLength = this.WholeBlockLength(length);
		byte[] output = outputLength <= 0 ? null : new byte[outputLength];
		int written = this.TransformInto(input, offset, length, output, 0);
		// This trims the result if the inner transform reports fewer bytes than whole-block
		// arithmetic predicted.
		if (outputLength > 0 && written < outputLength)
		{
			byte[] trimmed = new byte[written];
			Array.Copy(output, 0, trimmed, 0, written);
			output = trimmed;
		}
		return output;
	}

	/// <summary>
	/// Example with a 16-byte block, 5 bytes buffered and 30 new bytes. The gap is 11, so 11 bytes
	/// complete the buffer and one block is written. The loop then writes one more block straight
	/// from input (19 &gt; 16), and the last 3 bytes stay buffered. The call returns 32.
	/// </summary>
	public override int TransformInto(byte[] input, int inputOffset, int length, byte[] output, int outputOffset)
	{
		if (length < 1)
		{
			if (length < 0)
			{
				throw new ArgumentException(EncodedStrings.Get(-448938921));
			}
			return 0;
		}
		int blockSize = this.GetBlockSize();
		int outputLength = this.WholeBlockLength(length);
		// The bounds check runs only when at least one block will be written. When nothing is
		// written, output may be null.
		if (outputLength > 0 && outputOffset + outputLength > output.Length)
		{
			throw new TransformDataException(EncodedStrings.Get(-448938979));
		}
		int written = 0;
		int gap = this.buffer.Length - this.bufferedCount;
		if (length > gap)
		{
			Array.Copy(input, inputOffset, this.buffer, this.bufferedCount, gap);
			written += this.innerTransform.TransformBlock(this.buffer, 0, output, outputOffset);
			this.bufferedCount = 0;
			length -= gap;
			inputOffset += gap;
			// The strict comparison leaves an exact final block for the buffer path, where the
			// check after the copy flushes it.
			while (length > this.buffer.Length)
			{
				written += this.innerTransform.TransformBlock(input, inputOffset, output, outputOffset + written);
				length -= blockSize;
				inputOffset += blockSize;
			}
		}
		Array.Copy(input, inputOffset, this.buffer, this.bufferedCount, length);
		this.bufferedCount += length;
		if (this.bufferedCount == this.buffer.Length)
		{
			written += this.innerTransform.TransformBlock(this.buffer, 0, output, outputOffset + written);
			this.bufferedCount = 0;
		}
		return written;
	}

	public override byte[] FinalTransform()
	{
		// Flushes whatever is buffered. When nothing is buffered, this returns the shared
		// EmptyBytes array instead of allocating.
		byte[] output = TransformBase.EmptyBytes;
		int size = this.CountWithPending(0);
		if (size > 0)
		{
			output = new byte[size];
			int written = this.CopyPending(output, 0);
			if (written < output.Length)
			{
				byte[] trimmed = new byte[written];
				Array.Copy(output, 0, trimmed, 0, written);
				output = trimmed;
			}
		}
		else
		{
			// The non-empty path resets inside CopyPending's finally, so this branch resets only
			// the empty case.
			this.Reset();
		}
		return output;
	}

	public override byte[] FinalTransform(byte[] input, int offset, int length)
	{
		if (input == null)
		{
			throw new ArgumentNullException(EncodedStrings.Get(-448939075));
		}
		int size = this.CountWithPending(length);
		byte[] output = TransformBase.EmptyBytes;
		if (size > 0)
		{
			output = new byte[size];
			// The output is sized for the new input plus the leftover. TransformInto writes the
			// whole blocks first, and CopyPending then appends the final partial block after them.
			int written = length <= 0 ? 0 : this.TransformInto(input, offset, length, output, 0);
			written += this.CopyPending(output, written);
			if (written < output.Length)
			{
				byte[] trimmed = new byte[written];
				Array.Copy(output, 0, trimmed, 0, written);
				output = trimmed;
			}
		}
		else
		{
			this.Reset();
		}
		return output;
	}

	/// <summary>
	/// Emits the partial block left in buffer and returns its length, or 0 when nothing is
	/// buffered. It throws if the inner transform does not accept partial blocks, as with
	/// XorChainTransform.
	/// </summary>
	public override int CopyPending(byte[] output, int offset)
	{
		try
		{
			if (this.bufferedCount != 0)
			{
				if (!this.innerTransform.SupportsPartialBlock)
				{
					throw new TransformDataException(EncodedStrings.Get(-448939128));
				}
				if (offset + this.bufferedCount > output.Length)
				{
					throw new TransformDataException(EncodedStrings.Get(-448939026));
				}
				// The whole buffer is transformed in place, but only bufferedCount bytes are
				// copied out.
				this.innerTransform.TransformBlock(this.buffer, 0, this.buffer, 0);
				Array.Copy(this.buffer, 0, output, offset, this.bufferedCount);
			}
			return this.bufferedCount;
		}
		finally
		{
			// The finally block resets the state even when one of the checks above throws, so a
			// failed final call still clears the buffer.
			this.Reset();
		}
	}

	public override void Reset()
	{
		Array.Clear(this.buffer, 0, this.buffer.Length);
		this.bufferedCount = 0;
		this.innerTransform.Reset();
	}
}
/// <summary>
/// A value node of kind 0 that pairs a reflected FieldInfo with a stored object and an optional
/// parent node.
/// </summary>
internal sealed class FieldValueNode : NodeBase
{
	private object value;

	private FieldInfo field;

	private NodeBase parent;

	public FieldValueNode(FieldInfo field, object value)
		: this()
	{
		this.SetField(field);
		this.SetValue(value);
	}

	public FieldValueNode(FieldInfo field, object value, NodeBase parent)
		: this(field, value)
	{
		this.SetParent(parent);
	}

	private FieldValueNode()
		: base(0)
	{
	}

	public object Value()
	{
		return this.value;
	}

	private void SetValue(object value)
	{
		this.value = value;
	}

	public FieldInfo Field()
	{
		return this.field;
	}

	private void SetField(FieldInfo field)
	{
		this.field = field;
	}

	public NodeBase Parent()
	{
		return this.parent;
	}

	private void SetParent(NodeBase parent)
	{
		this.parent = parent;
	}

	/// <summary>
	/// Accepts only another kind-0 node. It copies the value and field but keeps this node's own
	/// parent, unlike Clone. Flags are set before the kind check, so a rejected source has already
	/// overwritten them when the exception is thrown.
	/// </summary>
	public override ValueBase CopyFrom(ValueBase other)
	{
		this.SetFlags(other.Flags());
		if (other.Kind() == 0)
		{
			FieldValueNode source = (FieldValueNode)other;
			this.SetValue(source.Value());
			this.SetField(source.Field());
		}
		else
		{
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}

	public override ValueBase Clone()
	{
		FieldValueNode copy = new FieldValueNode();
		copy.SetValue(this.Value());
		copy.SetField(this.Field());
		copy.SetParent(this.Parent());
		copy.SetFlags(this.Flags());
		return copy;
	}
}
/// <summary>
/// Six independent counters. Each has a getter and a setter overload under the same name, and none
/// of the setters validates its value.
/// </summary>
internal sealed class RecordCounters
{
	private int firstIndex;

	private int secondIndex;

	private uint firstOffset;

	private uint secondOffset;

	private uint firstLength;

	private uint secondLength;

	public int FirstIndex()
	{
		return this.firstIndex;
	}

	public void FirstIndex(int value)
	{
		this.firstIndex = value;
	}

	public int SecondIndex()
	{
		return this.secondIndex;
	}

	public void SecondIndex(int value)
	{
		this.secondIndex = value;
	}

	public uint FirstOffset()
	{
		return this.firstOffset;
	}

	public void FirstOffset(uint value)
	{
		this.firstOffset = value;
	}

	public uint SecondOffset()
	{
		return this.secondOffset;
	}

	public void SecondOffset(uint value)
	{
		this.secondOffset = value;
	}

	public uint FirstLength()
	{
		return this.firstLength;
	}

	public void FirstLength(uint value)
	{
		this.firstLength = value;
	}

	public uint SecondLength()
	{
		return this.secondLength;
	}

	public void SecondLength(uint value)
	{
		this.secondLength = value;
	}
}
/// <summary>
/// Chains blocks the way the standard CBC mode does. Each plaintext block is XORed with the
/// previous ciphertext block, or with the IV for the first block, before the inner cipher runs.
/// </summary>
internal sealed class XorChainTransform : BlockTransform
{
	private byte[] initialVector;

	private byte[] chainBlock;

	private byte[] nextChainBlock;

	private int blockSize;

	private BlockTransform inner;

	private bool encrypting;

	public XorChainTransform(BlockTransform transform)
	{
		this.inner = transform;
		this.blockSize = transform.GetBlockSize();
		this.initialVector = new byte[this.blockSize];
		this.chainBlock = new byte[this.blockSize];
		this.nextChainBlock = new byte[this.blockSize];
	}

	public BlockTransform Inner()
	{
		return this.inner;
	}

	public void Initialize(bool forEncryption, TransformParameters parameters)
	{
		this.encrypting = forEncryption;
		// An IvTransformParameters wrapper is unwrapped here: its IV is stored and its inner
		// parameters go to the cipher. Without the wrapper, the IV from the previous Initialize is
		// kept, or zeros on first use.
		if (parameters is IvTransformParameters ivParameters)
		{
			byte[] iv = ivParameters.GetIV();
			// The IV must be exactly one block long.
			if (iv.Length != this.blockSize)
			{
				throw new ArgumentException(EncodedStrings.Get(-448939298));
			}
			Array.Copy(iv, 0, this.initialVector, 0, iv.Length);
			parameters = ivParameters.GetParameters();
		}
		// Reset copies the IV into chainBlock, so it must run after the IV has been stored.
		this.Reset();
		this.inner.Initialize(this.encrypting, parameters);
	}

	public string AlgorithmName
	{
		get
		{
			return this.inner.AlgorithmName + EncodedStrings.Get(-448939492);
		}
	}

	public bool SupportsPartialBlock
	{
		get
		{
			// Returning false makes BlockBufferTransform.CopyPending throw if any partial block
			// remains at the end.
			return false;
		}
	}

	public int GetBlockSize()
	{
		return this.inner.GetBlockSize();
	}

	public int TransformBlock(byte[] input, int inputOffset, byte[] output, int outputOffset)
	{
		if (!this.encrypting)
		{
			return this.DecryptBlock(input, inputOffset, output, outputOffset);
		}
		return this.EncryptBlock(input, inputOffset, output, outputOffset);
	}

	public void Reset()
	{
		Array.Copy(this.initialVector, 0, this.chainBlock, 0, this.initialVector.Length);
		Array.Clear(this.nextChainBlock, 0, this.nextChainBlock.Length);
		this.inner.Reset();
	}

	private int EncryptBlock(byte[] input, int inputOffset, byte[] output, int outputOffset)
	{
		if (inputOffset + this.blockSize > input.Length)
		{
			throw new TransformDataException(EncodedStrings.Get(-448939267));
		}
		for (int i = 0; i < this.blockSize; i++)
		{
			// XORs the plaintext into the running chain block. The inner cipher then encrypts that
			// combined block.
			this.chainBlock[i] ^= input[inputOffset + i];
		}
		int processed = this.inner.TransformBlock(this.chainBlock, 0, output, outputOffset);
		// The ciphertext just written becomes the chain value for the next block.
		Array.Copy(output, outputOffset, this.chainBlock, 0, this.chainBlock.Length);
		return processed;
	}

	private int DecryptBlock(byte[] input, int inputOffset, byte[] output, int outputOffset)
	{
		if (inputOffset + this.blockSize > input.Length)
		{
			throw new TransformDataException(EncodedStrings.Get(-448939267));
		}
		// The ciphertext is saved before decryption, so decrypting in place (input and output the
		// same array) still leaves the correct chain value.
		Array.Copy(input, inputOffset, this.nextChainBlock, 0, this.blockSize);
		int processed = this.inner.TransformBlock(input, inputOffset, output, outputOffset);
		for (int i = 0; i < this.blockSize; i++)
		{
			output[outputOffset + i] ^= this.chainBlock[i];
		}
		// Swapping the two arrays makes the saved ciphertext the next chain value without
		// allocating a new array.
		byte[] swap = this.chainBlock;
		this.chainBlock = this.nextChainBlock;
		this.nextChainBlock = swap;
		return processed;
	}
}
/// <summary>
/// Pairs an int with a read-only byte tag. Equality, hashing and ToString use only the int.
/// </summary>
internal struct TaggedValue
{
	private int value;

	private readonly byte tag;

	public TaggedValue(int value, byte tag)
	{
		// Assigning default first lets the constructor call the Value(int) method before every
		// field has been assigned.
		this = default(TaggedValue);
		this.Value(value);
		this.tag = tag;
	}

	public readonly int Value()
	{
		return this.value;
	}

	public void Value(int value)
	{
		this.value = value;
	}

	public readonly byte Tag()
	{
		return this.tag;
	}

	public override bool Equals(object obj)
	{
		if (obj is TaggedValue other)
		{
			return this.IsEqualTo(other);
		}
		return false;
	}

	public bool IsEqualTo(TaggedValue other)
	{
		// The tag is ignored, so values with different tags but the same int compare equal. Their
		// hash codes also match.
		return other.Value() == this.Value();
	}

	public static bool operator ==(TaggedValue left, TaggedValue right)
	{
		return left.IsEqualTo(right);
	}

	public static bool operator !=(TaggedValue left, TaggedValue right)
	{
		return !(left == right);
	}

	public override int GetHashCode()
	{
		return this.Value().GetHashCode();
	}

	public override string ToString()
	{
		return this.Value().ToString();
	}
}
internal sealed class FileEntry : RecordBase
{
	private string name;

	private bool isSelected;

	private bool isRequired;

	private RecordGroup[] groups;

	/// <summary>
	/// Both indices start at -1, a value outside any zero-based index range.
	/// </summary>
	private int startIndex = -1;

	private int endIndex = -1;
}
/// <summary>
/// Derives key bytes in the PBKDF2 layout, using HmacDigest keyed with the password.
/// </summary>
internal sealed class IterativeKeyDerivation : DeriveBytes
{
	private byte[] password;

	private byte[] salt;

	private int iterations;

	private readonly byte[] digestBuffer;

	private readonly HmacDigest mac = new HmacDigest();

	public IterativeKeyDerivation(byte[] password, byte[] salt, int iterations)
	{
		if (password == null)
		{
			throw new ArgumentNullException(EncodedStrings.Get(-448940075));
		}
		if (salt == null)
		{
			throw new ArgumentNullException(EncodedStrings.Get(-448940256));
		}
		if (iterations < 1)
		{
			throw new ArgumentException(EncodedStrings.Get(-448940241));
		}
		// The password and salt are cloned, so later changes to the caller's arrays do not affect
		// derivation.
		this.password = (byte[])password.Clone();
		this.salt = (byte[])salt.Clone();
		this.iterations = iterations;
		// This buffer holds the latest MAC output and is reused across rounds.
		this.digestBuffer = new byte[this.mac.GetMacSize()];
	}

	/// <summary>
	/// Computes one output block. The first MAC covers the salt plus the counter. Each later round
	/// MACs the previous result, and every round's result is XORed into the output, for iterations
	/// rounds in total.
	/// </summary>
	private void DeriveBlock(byte[] salt, int iterations, byte[] counter, byte[] output, int offset)
	{
		if (salt != null)
		{
			this.mac.Update(salt, 0, salt.Length);
		}
		this.mac.Update(counter, 0, counter.Length);
		this.mac.DoFinal(this.digestBuffer, 0);
		Buffer.BlockCopy(this.digestBuffer, 0, output, offset, this.digestBuffer.Length);
		for (int round = 1; round < iterations; round++)
		{
			this.mac.Update(this.digestBuffer, 0, this.digestBuffer.Length);
			this.mac.DoFinal(this.digestBuffer, 0);
			for (int i = 0; i < this.digestBuffer.Length; i++)
			{
				output[offset + i] ^= this.digestBuffer[i];
			}
		}
	}

	/// <summary>
	/// Rounds up to whole MAC blocks, then trims. For example, with a 20-byte MAC and count 32,
	/// blockCount is 2, 40 bytes are derived, and 32 are returned.
	/// </summary>
	public override byte[] GetBytes(int count)
	{
		int digestSize = this.mac.GetMacSize();
		int blockCount = (count + digestSize - 1) / digestSize;
		// The counter restarts on every call, so repeated calls with the same count return the
		// same bytes.
		byte[] counter = new byte[4];
		byte[] result = new byte[blockCount * digestSize];
		int offset = 0;
		this.mac.Init(this.password);
		for (int block = 1; block <= blockCount; block++)
		{
			// Increments the 4-byte big-endian counter, carrying into higher bytes on wraparound.
			// The first block therefore uses counter value 1.
			int position = 3;
			while (++counter[position] == 0)
			{
				position--;
			}
			this.DeriveBlock(this.salt, this.iterations, counter, result, offset);
			offset += digestSize;
		}
		if (count < result.Length)
		{
			byte[] trimmed = new byte[count];
			Buffer.BlockCopy(result, 0, trimmed, 0, count);
			result = trimmed;
		}
		return result;
	}

	public override void Reset()
	{
		// This derivation cannot be reset; calling Reset always throws NotSupportedException.
		throw new NotSupportedException();
	}
}
internal sealed class ItemDescriptor : RecordBase
{
	private RecordGroup owner;

	private string label;

	private bool isEnabled;

	public RecordGroup Owner()
	{
		return this.owner;
	}

	public void Owner(RecordGroup value)
	{
		this.owner = value;
	}

	public string Label()
	{
		return this.label;
	}

	public void Label(string value)
	{
		this.label = value;
	}

	public bool IsEnabled()
	{
		return this.isEnabled;
	}

	public void IsEnabled(bool value)
	{
		this.isEnabled = value;
	}

	public override byte TypeCode
	{
		get
		{
			// This record type always reports type code 4.
			return 4;
		}
	}
}
internal sealed class StatusInfo
{
	private int count;

	private bool isActive;

	public int Count()
	{
		return this.count;
	}

	public void Count(int value)
	{
		this.count = value;
	}

	public bool IsActive()
	{
		return this.isActive;
	}

	public void IsActive(bool value)
	{
		this.isActive = value;
	}
}
/// <summary>
/// Decodes Ascii85 text into bytes. Every 5 characters give 4 bytes, and 'z' stands for four zero
/// bytes.
/// </summary>
internal static class Ascii85Decoder
{
	/// <summary>
	/// These are the powers of 85 from 85^4 down to 85^0, one for each digit position in a
	/// 5-character group.
	/// </summary>
	private static readonly uint[] Powers = new uint[] { 52200625u, 614125u, 7225u, 85u, 1u };

	public static byte[] Decode(string encoded)
	{
		if (encoded == null)
		{
			throw new Exception();
		}
		using MemoryStream memoryStream = new MemoryStream(encoded.Length * 4 / 5);
		int count = 0;
		uint value = 0u;
		foreach (char c in encoded)
		{
			// 'z' counts only at a group boundary, where value is still 0, so it writes four zero
			// bytes.
			if (c == 'z' && count == 0)
			{
				Ascii85Decoder.WriteBlock(memoryStream, value, 0);
				continue;
			}
			// Any character outside '!'..'u', including whitespace, throws.
			if (c < '!' || c > 'u')
			{
				throw new Exception();
			}
			// The checked addition throws OverflowException for a group whose value exceeds 2^32 -
			// 1.
			value = checked(value + (uint)(Ascii85Decoder.Powers[count] * (c - 33)));
			count++;
			if (count == 5)
			{
				Ascii85Decoder.WriteBlock(memoryStream, value, 0);
				count = 0;
				value = 0u;
			}
		}
		// A single leftover character cannot encode a byte, so it throws.
		switch (count)
		{
		case 1:
			throw new Exception();
		default:
		{
			// A short final group is padded with 'u' digits (84), and the padding count removes
			// that many bytes. Two leftover '!' characters, for example, give 84 * 7311 = 614124,
			// and one byte, 0, is written.
			for (int i = count; i < 5; i++)
			{
				value = checked(value + 84u * Ascii85Decoder.Powers[i]);
			}
			Ascii85Decoder.WriteBlock(memoryStream, value, 5 - count);
			break;
		}
		case 0:
			break;
		}
		return memoryStream.ToArray();
	}

	/// <summary>
	/// Writes the group's bytes high byte first, stopping early so that padding bytes are not
	/// written.
	/// </summary>
	private static void WriteBlock(Stream stream, uint value, int padding)
	{
		stream.WriteByte((byte)(value >> 24));
		if (padding == 3)
		{
			return;
		}
		stream.WriteByte((byte)(value >> 16));
		if (padding == 2)
		{
			return;
		}
		stream.WriteByte((byte)(value >> 8));
		if (padding == 1)
		{
			return;
		}
		stream.WriteByte((byte)value);
	}
}
/// <summary>
/// Sends a GET-style report request built from a base URL and query parameters. It stores the
/// response text and notifies subscribers on success.
/// </summary>
internal sealed class ErrorReportSender
{
	public delegate void ReportCompletedHandler();

	private InternedString url;

	private ReportCompletedHandler completed;

	private WebClient webClient;

	private readonly Dictionary<string, string> parameters;

	public string Response;

	private HttpWebRequest request;

	public ErrorReportSender(string url, Dictionary<string, string> parameters)
	{
		this.Response = string.Empty;
		this.url.SetValue(url);
		// The dictionary is copied, so later changes by the caller do not affect the request.
		this.parameters = new Dictionary<string, string>(parameters);
		this.webClient = new WebClient();
	}

	public void AddCompleted(ReportCompletedHandler handler)
	{
		// This compare-and-swap loop retries until no other thread has replaced the delegate
		// between the read and the swap, so concurrent subscriptions are not lost.
		ReportCompletedHandler current = this.completed;
		ReportCompletedHandler expected;
		do
		{
			expected = current;
			ReportCompletedHandler combined = (ReportCompletedHandler)Delegate.Combine(expected, handler);
			current = Interlocked.CompareExchange(ref this.completed, combined, expected);
		}
		while (current != expected);
	}

	public void RemoveCompleted(ReportCompletedHandler handler)
	{
		ReportCompletedHandler current = this.completed;
		ReportCompletedHandler expected;
		do
		{
			expected = current;
			ReportCompletedHandler remaining = (ReportCompletedHandler)Delegate.Remove(expected, handler);
			current = Interlocked.CompareExchange(ref this.completed, remaining, expected);
		}
		while (current != expected);
	}

	public Dictionary<string, string> Parameters()
	{
		return this.parameters;
	}

	/// <summary>
	/// Sends only when the named file exists under AppBase.m_AppData.path. Otherwise it logs and
	/// sets Response to a fixed string, and no request is made.
	/// </summary>
	public void Submit()
	{
		string fileName = EncodedStrings.Get(-448944442);
		if (!File.Exists(string.Format(EncodedStrings.Get(-448944420), AppBase.m_AppData.path, fileName)))
		{
			ConsoleDebug.WriteLine(fileName + EncodedStrings.Get(-448944594) + " (140)");
			this.Response = EncodedStrings.Get(-448944557);
		}
		else
		{
			this.SendRequest();
		}
	}

	private void SendRequest()
	{
		try
		{
			// The query is built directly into the url field, so afterwards the field holds the
			// full request URL, which the error path also logs.
			this.url.SetValue(this.url.GetValue() + EncodedStrings.Get(-448944552));
			foreach (KeyValuePair<string, string> item in this.Parameters())
			{
				this.url.SetValue(this.url.GetValue() + string.Format(EncodedStrings.Get(-448944736), item.Key, item.Value));
			}
			// Removes the final character of the assembled URL before the request is created.
			this.url.SetValue(this.url.GetValue().Remove(this.url.GetValue().Length - 1));
			this.request = (HttpWebRequest)WebRequest.Create(this.url.GetValue());
			// The header value embeds the tag from AppSettingsReader.GetClientTag.
			string value = EncodedStrings.Get(-448944717) + AppSettingsReader.GetClientTag() + EncodedStrings.Get(-448944707);
			this.request.Headers.Add(EncodedStrings.Get(-448944757), value);
			this.request.ContentType = EncodedStrings.Get(-448944737);
			this.request.Method = EncodedStrings.Get(-448944682);
			HttpWebResponse httpWebResponse = (HttpWebResponse)this.request.GetResponse();
			try
			{
				using StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream());
				this.Response = streamReader.ReadToEnd();
			}
			finally
			{
				if (httpWebResponse != null)
				{
					httpWebResponse.Dispose();
				}
			}
			// Subscribers run only after the response has been read. Their exceptions are caught
			// by the handler below.
			this.completed?.Invoke();
		}
		catch (Exception exception)
		{
			// Any failure, from building the URL through the handlers, sets the same fixed
			// Response as a missing file, reports the error and exits.
			ConsoleDebug.WriteLine(this.url.GetValue() + " (116)");
			this.Response = EncodedStrings.Get(-448944557);
			try
			{
				// Throwing and catching gives the wrapper a populated stack trace before it is
				// sent to SentryApi.SendException.
				throw new InvalidOperationException(this.url.GetValue(), exception);
			}
			catch (Exception reportException)
			{
				SentryApi.SendException(new AnotherException(0, reportException, null));
			}
			// The process ends here with exit code 0, so callers never see this exception.
			Environment.Exit(0);
		}
	}
}
/// <summary>
/// A float value of kind 19 that can take its value from most other numeric value kinds.
/// </summary>
internal sealed class FloatValue : ValueBase
{
	private float floatValue;

	public FloatValue()
		: base(19)
	{
	}

	public float Value()
	{
		return this.floatValue;
	}

	public void Value(float value)
	{
		this.floatValue = value;
	}

	public override object RawValue
	{
		get
		{
			return this.Value();
		}
		set
		{
			this.Value(Convert.ToSingle(value));
		}
	}

	public override ValueBase Clone()
	{
		FloatValue copy = new FloatValue();
		copy.Value(this.floatValue);
		copy.SetFlags(this.Flags());
		return copy;
	}

	public override ValueBase CopyFrom(ValueBase other)
	{
		// Flags are copied before the switch, so an unsupported kind has already overwritten them
		// when the exception is thrown.
		this.SetFlags(other.Flags());
		switch (other.Kind())
		{
		case 19:
			this.Value(((FloatValue)other).Value());
			break;
		case 25:
			// Large integer sources lose precision, because float keeps 24 significant bits. For
			// example, 16777217 becomes 16777216.
			this.Value(((ULongValue)other).Value());
			break;
		case 8:
			this.Value(((ShortValue)other).Value());
			break;
		case 20:
			this.Value(((IntValue)other).Value());
			break;
		case 11:
			this.Value((float)((DoubleValue)other).Value());
			break;
		case 22:
			this.Value(((LongValue)other).Value());
			break;
		case 14:
			this.Value(((UShortValue)other).Value());
			break;
		case 7:
			this.Value(((ByteValue)other).Value());
			break;
		case 12:
			this.Value(((SByteValue)other).Value());
			break;
		case 15:
			this.Value(((UIntValue)other).Value());
			break;
		case 10:
			// Convert.ToSingle maps true to 1 and false to 0.
			this.Value(Convert.ToSingle(((BoolValue)other).Value()));
			break;
		case 26:
			this.Value((float)((DecimalValue)other).Value());
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
}
internal sealed partial class LauncherConfig
{
	private LauncherSection launcher;

	private GameSection game;

	/// <summary>
	/// These attributes map the "launcher" and "game" JSON objects onto the two sections.
	/// </summary>
	[JsonProperty(PropertyName = "launcher")]
	public LauncherSection Launcher
	{
		get
		{
			return this.launcher;
		}
		set
		{
			this.launcher = value;
		}
	}

	[JsonProperty(PropertyName = "game")]
	public GameSection Game
	{
		get
		{
			return this.game;
		}
		set
		{
			this.game = value;
		}
	}
}
/// <summary>
/// An int value of kind 20. Its setters and CopyFrom either cast or use Convert, depending on the
/// source type.
/// </summary>
internal sealed class IntValue : ValueBase
{
	private int intValue;

	public IntValue()
		: base(20)
	{
	}

	public IntValue(int value)
		: this()
	{
		this.intValue = value;
	}

	public int Value()
	{
		return this.intValue;
	}

	public void Value(int value)
	{
		this.intValue = value;
	}

	public override object RawValue
	{
		get
		{
			return this.Value();
		}
		set
		{
			// The explicit casts here skip Convert's range checks, and float and double are
			// truncated. For example, 3.7f becomes 3.
			if (value is long)
			{
				this.Value((int)(long)value);
			}
			else if (value is ushort)
			{
				this.Value((ushort)value);
			}
			else if (value is uint)
			{
				this.Value((int)(uint)value);
			}
			else if (value is ulong)
			{
				this.Value((int)(ulong)value);
			}
			else if (value is float)
			{
				this.Value((int)(float)value);
			}
			else if (value is double)
			{
				this.Value((int)(double)value);
			}
			else
			{
				// Any other type goes through Convert.ToInt32, which rounds fractions and throws
				// on values out of range.
				this.Value(Convert.ToInt32(value));
			}
		}
	}

	public override ValueBase Clone()
	{
		IntValue copy = new IntValue();
		copy.Value(this.intValue);
		copy.SetFlags(this.Flags());
		return copy;
	}

	public override ValueBase CopyFrom(ValueBase other)
	{
		this.SetFlags(other.Flags());
		switch (other.Kind())
		{
		case 9:
			// Convert.ToByte limits a char source to 0..255; higher chars throw OverflowException.
			this.Value(Convert.ToByte(((CharValue)other).Value()));
			break;
		case 25:
			this.Value((int)((ULongValue)other).Value());
			break;
		case 8:
			this.Value(((ShortValue)other).Value());
			break;
		case 20:
			this.Value(((IntValue)other).Value());
			break;
		case 22:
			this.Value((int)((LongValue)other).Value());
			break;
		case 14:
			this.Value(((UShortValue)other).Value());
			break;
		case 11:
			// A double source is rounded by Convert (2.5 gives 2, 3.7 gives 4), whereas the float
			// case below truncates by cast (3.7f gives 3).
			this.Value(Convert.ToInt32(((DoubleValue)other).Value()));
			break;
		case 10:
			this.Value(Convert.ToInt32(((BoolValue)other).Value()));
			break;
		case 26:
			this.Value(Convert.ToInt32(((DecimalValue)other).Value()));
			break;
		case 2:
			this.Value((int)((IntPtrValue)other).Value());
			break;
		case 21:
			this.Value((int)(uint)((UIntPtrValue)other).Value());
			break;
		case 19:
			this.Value((int)((FloatValue)other).Value());
			break;
		case 15:
			this.Value((int)((UIntValue)other).Value());
			break;
		case 12:
			this.Value(((SByteValue)other).Value());
			break;
		case 7:
			this.Value(((ByteValue)other).Value());
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
}
/// <summary>
/// Holds a string through a shared holder object whose entry points into a weak registry. Copies of
/// the struct share the holder until SetValue gives one copy a new one.
/// </summary>
internal struct InternedString
{
	/// <summary>
	/// ConditionalWeakTable matches keys by reference, so two equal but distinct string instances
	/// get separate records. An entry lives only as long as its key string does.
	/// </summary>
	private static readonly ConditionalWeakTable<string, InternedRecord> Registry = new ConditionalWeakTable<string, InternedRecord>();

	private InternedHolder holder;

	private static readonly object SyncRoot = new object();

	public InternedString(string value)
	{
		this.holder = new InternedHolder
		{
			Entry = StringProtector.Protect(value)
		};
	}

	/// <summary>
	/// Returns true with null when there is no entry, as after Clear or for a default struct.
	/// Returns false only when an entry exists but its weak target has been collected.
	/// </summary>
	private bool TryGetCached(out string value)
	{
		value = null;
		InternedEntry entry = this.holder?.Entry;
		if (entry == null)
		{
			return true;
		}
		value = entry.WeakValue?.Target as string;
		if (value != null)
		{
			return true;
		}
		return false;
	}

	public string GetValue()
	{
		if (this.TryGetCached(out var value))
		{
			return value;
		}
		// The check is repeated under the lock, because another thread may have resolved the value
		// while this one was waiting.
		lock (InternedString.SyncRoot)
		{
			if (this.TryGetCached(out value))
			{
				return value;
			}
			ProtectedState state = this.holder.Entry.State;
			byte[] data;
			bool isUnicode;
			lock (state.SyncRoot)
			{
				data = state.Data;
				isUnicode = state.IsUnicode;
				// Once the entry has been consumed, only the stored data can rebuild the string;
				// if that data is null, this throws.
				if (state.IsConsumed)
				{
					if (data == null)
					{
						throw new Exception(EncodedStrings.Get(-448938510));
					}
				}
				else
				{
					string original = this.holder.Entry.TrackedValue?.Target as string;
					if (original == null)
					{
						throw new Exception(EncodedStrings.Get(-448938705));
					}
					// The tracked original is copied and then passed to StringProtector.Wipe. The
					// copy becomes the live value, and the state is marked consumed.
					value = string.Copy(original);
					StringProtector.Wipe(original);
				}
				state.IsConsumed = true;
			}
			// The stored data is unprotected only when no copy was taken above. The result is then
			// registered, so the holder points to a fresh entry.
			value = value ?? StringProtector.Unprotect(data, isUnicode);
			this.Register(value);
		}
		return value;
	}

	public string Resolve()
	{
		return this.GetValue();
	}

	private void Register(string value)
	{
		// Registering the same string instance again reuses its record instead of creating a new
		// one.
		if (!InternedString.Registry.TryGetValue(value, out var record))
		{
			InternedEntry entry = new InternedEntry
			{
				State = new ProtectedState(),
				WeakValue = new WeakReference(value),
				TrackedValue = new WeakReference(value, trackResurrection: true)
			};
			record = new InternedRecord(value, entry, entry.State);
			InternedString.Registry.Add(value, record);
		}
		// The shared holder is updated, so every copy of the struct that holds it sees the new
		// entry.
		this.holder.Entry = record.Entry;
	}

	public void SetValue(string value)
	{
		lock (InternedString.SyncRoot)
		{
			if (value == null)
			{
				// A null value drops the holder, and GetValue then returns null.
				this.holder = null;
				return;
			}
			this.holder = new InternedHolder();
			this.Register(value);
		}
	}

	public void Store(string value)
	{
		this.SetValue(value);
	}

	public void Clear()
	{
		this.SetValue(null);
	}
}
internal sealed class AppSettingsReader
{
	/// <summary>
	/// Returns true only when the setting equals the expected string. A missing key or any
	/// exception gives false, and the exception is also reported.
	/// </summary>
	public static bool IsDevelopment()
	{
		try
		{
			if (ConfigurationManager.AppSettings[EncodedStrings.Get(-448942871)] == EncodedStrings.Get(-448942851))
			{
				return true;
			}
		}
		catch (Exception exception)
		{
			SentryApi.SendException(new AnotherException(0, exception, null));
		}
		return false;
	}

	/// <summary>
	/// Defaults to true. Only an exact match on the setting turns it off.
	/// </summary>
	public static bool IsEnabled()
	{
		try
		{
			if (ConfigurationManager.AppSettings[EncodedStrings.Get(-448942904)] == EncodedStrings.Get(-448942885))
			{
				return false;
			}
		}
		catch (Exception exception)
		{
			SentryApi.SendException(new AnotherException(0, exception, null));
		}
		return true;
	}

	/// <summary>
	/// Maps three known values of one setting to three results and returns a default for anything
	/// else, including failures.
	/// </summary>
	public static string GetMode()
	{
		try
		{
			if (ConfigurationManager.AppSettings[EncodedStrings.Get(-448943065)] == EncodedStrings.Get(-448943046))
			{
				return EncodedStrings.Get(-448943098);
			}
			if (ConfigurationManager.AppSettings[EncodedStrings.Get(-448943065)] == EncodedStrings.Get(-448943040))
			{
				return EncodedStrings.Get(-448943026);
			}
			if (ConfigurationManager.AppSettings[EncodedStrings.Get(-448943065)] == EncodedStrings.Get(-448943222))
			{
				return EncodedStrings.Get(-448943216);
			}
		}
		catch (Exception exception)
		{
			SentryApi.SendException(new AnotherException(0, exception, null));
		}
		return EncodedStrings.Get(-448943156);
	}

	public static string GetDefaultName()
	{
		return EncodedStrings.Get(-448943356);
	}

	/// <summary>
	/// Reads the same setting as GetMode, but only the first match gives a distinct tag. The other
	/// two matches and the fallback all return the same string.
	/// </summary>
	public static string GetClientTag()
	{
		try
		{
			if (ConfigurationManager.AppSettings[EncodedStrings.Get(-448943065)] == EncodedStrings.Get(-448943046))
			{
				return EncodedStrings.Get(-448943262);
			}
			if (ConfigurationManager.AppSettings[EncodedStrings.Get(-448943065)] == EncodedStrings.Get(-448943040))
			{
				return EncodedStrings.Get(-448943292);
			}
			if (ConfigurationManager.AppSettings[EncodedStrings.Get(-448943065)] == EncodedStrings.Get(-448943222))
			{
				return EncodedStrings.Get(-448943292);
			}
		}
		catch (Exception exception)
		{
			SentryApi.SendException(new AnotherException(0, exception, null));
		}
		return EncodedStrings.Get(-448943292);
	}
}
/// <summary>
/// A ushort value of kind 14. Explicit casts wrap out-of-range integers, while Convert paths throw.
/// </summary>
internal sealed class UShortValue : ValueBase
{
	private ushort ushortValue;

	public UShortValue()
		: base(14)
	{
	}

	public ushort Value()
	{
		return this.ushortValue;
	}

	public void Value(ushort value)
	{
		this.ushortValue = value;
	}

	public override object RawValue
	{
		get
		{
			return this.Value();
		}
		set
		{
			if (value is short)
			{
				this.Value((ushort)(short)value);
			}
			else if (value is int)
			{
				// The cast keeps the low 16 bits; for example, 70000 becomes 4464, because 70000 -
				// 65536 = 4464.
				this.Value((ushort)(int)value);
			}
			else if (value is long)
			{
				this.Value((ushort)(long)value);
			}
			else if (value is uint)
			{
				this.Value((ushort)(uint)value);
			}
			else if (value is ulong)
			{
				this.Value((ushort)(ulong)value);
			}
			else if (value is float)
			{
				this.Value((ushort)(float)value);
			}
			else if (value is double)
			{
				this.Value((ushort)(double)value);
			}
			else
			{
				// Any other source type goes through Convert.ToUInt16, which throws on
				// out-of-range values.
				this.Value(Convert.ToUInt16(value));
			}
		}
	}

	public override ValueBase Clone()
	{
		UShortValue copy = new UShortValue();
		copy.Value(this.ushortValue);
		copy.SetFlags(this.Flags());
		return copy;
	}

	public override ValueBase CopyFrom(ValueBase other)
	{
		this.SetFlags(other.Flags());
		switch (other.Kind())
		{
		case 9:
			this.Value(Convert.ToByte(((CharValue)other).Value()));
			break;
		case 25:
			this.Value((ushort)((ULongValue)other).Value());
			break;
		case 8:
			this.Value((ushort)((ShortValue)other).Value());
			break;
		case 20:
			this.Value((ushort)((IntValue)other).Value());
			break;
		case 22:
			this.Value((ushort)((LongValue)other).Value());
			break;
		case 14:
			this.Value(((UShortValue)other).Value());
			break;
		case 7:
			this.Value(((ByteValue)other).Value());
			break;
		case 11:
			this.Value((ushort)((DoubleValue)other).Value());
			break;
		case 12:
			this.Value((ushort)((SByteValue)other).Value());
			break;
		case 10:
			this.Value(Convert.ToUInt16(((BoolValue)other).Value()));
			break;
		case 26:
			// Unlike the plain casts above, decimal and bool sources go through Convert, so an
			// out-of-range decimal throws instead of wrapping.
			this.Value(Convert.ToUInt16(((DecimalValue)other).Value()));
			break;
		case 2:
			this.Value((ushort)(int)((IntPtrValue)other).Value());
			break;
		case 21:
			this.Value((ushort)(uint)((UIntPtrValue)other).Value());
			break;
		case 19:
			this.Value((ushort)((FloatValue)other).Value());
			break;
		case 15:
			this.Value((ushort)((UIntValue)other).Value());
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
}
