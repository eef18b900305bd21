using System;
using System.Security.Cryptography;

/// <summary>
/// A transform over a stream of bytes that may arrive in pieces of any length.
/// </summary>
internal abstract class TransformBase
{
	public static readonly byte[] EmptyBytes = new byte[0];

	public abstract string AlgorithmName { get; }

	public abstract void BeginTransform(bool forward, TransformParameters parameters);

	public abstract int GetBlockSize();

	public abstract int WholeBlockLength(int length);

	public abstract int CountWithPending(int length);

	public abstract byte[] Transform(byte[] input, int offset, int length);

	public abstract int TransformInto(byte[] input, int inputOffset, int length, byte[] output, int outputOffset);

	public abstract byte[] FinalTransform();

	public abstract byte[] FinalTransform(byte[] input, int offset, int length);

	public abstract int CopyPending(byte[] output, int offset);

	public abstract void Reset();
}
/// <summary>
/// Transforms one whole block at a time.
/// </summary>
internal interface BlockTransform
{
	string AlgorithmName { get; }

	bool SupportsPartialBlock { get; }

	void Initialize(bool forEncryption, TransformParameters parameters);

	int GetBlockSize();

	int TransformBlock(byte[] input, int inputOffset, byte[] output, int outputOffset);

	void Reset();
}
internal interface TransformParameters
{
}
internal sealed class KeyTransformParameters : TransformParameters
{
	private readonly byte[] key;

	public KeyTransformParameters(byte[] key)
	{
		this.key = (byte[])key.Clone();
	}

	public byte[] GetKey()
	{
		return this.key;
	}
}
/// <summary>
/// An IV wrapped around the parameters of the transform it is meant for.
/// </summary>
internal sealed class IvTransformParameters : TransformParameters
{
	private readonly TransformParameters parameters;

	private readonly byte[] iv;

	public IvTransformParameters(TransformParameters parameters, byte[] iv)
	{
		this.parameters = parameters;
		this.iv = (byte[])iv.Clone();
	}

	public byte[] GetIV()
	{
		return this.iv;
	}

	public TransformParameters GetParameters()
	{
		return this.parameters;
	}
}
internal sealed class TransformDataException : Exception
{
	public TransformDataException(string message)
		: base(message)
	{
	}
}
/// <summary>
/// The block engine: one AES block at a time through the BCL, with no chaining or padding of its
/// own, keyed by a KeyTransformParameters.
/// </summary>
internal sealed class AesBlockTransform : BlockTransform
{
	private readonly Aes aes = Aes.Create();

	private ICryptoTransform transform;

	public AesBlockTransform()
	{
		this.aes.Mode = CipherMode.ECB;
		this.aes.Padding = PaddingMode.None;
	}

	public string AlgorithmName
	{
		get
		{
			return "AES";
		}
	}

	public bool SupportsPartialBlock
	{
		get
		{
			return false;
		}
	}

	public void Initialize(bool forEncryption, TransformParameters parameters)
	{
		byte[] key = ((KeyTransformParameters)parameters).GetKey();
		this.transform = forEncryption ? this.aes.CreateEncryptor(key, null) : this.aes.CreateDecryptor(key, null);
	}

	public int GetBlockSize()
	{
		return this.aes.BlockSize / 8;
	}

	public int TransformBlock(byte[] input, int inputOffset, byte[] output, int outputOffset)
	{
		return this.transform.TransformBlock(input, inputOffset, this.GetBlockSize(), output, outputOffset);
	}

	public void Reset()
	{
	}
}
/// <summary>
/// HMAC-SHA256 from the BCL, keyed once by Init. DoFinal writes the 32-byte MAC and leaves the
/// digest keyed and ready for the next message.
/// </summary>
internal sealed class HmacDigest
{
	private HMACSHA256 hmac;

	public void Init(byte[] key)
	{
		this.hmac = new HMACSHA256(key);
	}

	public int GetMacSize()
	{
		return 32;
	}

	public void Update(byte[] input, int offset, int length)
	{
		this.hmac.TransformBlock(input, offset, length, null, 0);
	}

	public int DoFinal(byte[] output, int offset)
	{
		this.hmac.TransformFinalBlock(TransformBase.EmptyBytes, 0, 0);
		byte[] mac = this.hmac.Hash;
		Buffer.BlockCopy(mac, 0, output, offset, mac.Length);
		this.hmac.Initialize();
		return mac.Length;
	}
}
