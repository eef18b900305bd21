/*
 * Checks several primitives against known results: a buffered AES-CBC transform against the
 * platform's Aes, PBKDF2-HMAC-SHA256 key derivation, an Ascii85 decoder, conversions between VM
 * value kinds, a string holder that wipes its source, settings and error-report defaults, and
 * tag-blind equality of TaggedValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xunit;

public class Part002Tests
{
    private static byte[] Hex(string hex)
    {
        // Turns each pair of hex digits into one byte, so "0a1b" gives 10 and 27; an odd trailing
        // digit is dropped.
        return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
    }

    private static BlockBufferTransform Cbc(bool forward, byte[] key, byte[] iv)
    {
        // The buffer collects whole 16-byte blocks, the chain transform links each block to the
        // previous one, and AES enciphers the blocks.
        BlockBufferTransform transform = new BlockBufferTransform(new XorChainTransform(new AesBlockTransform()));
        transform.BeginTransform(forward, new IvTransformParameters(new KeyTransformParameters(key), iv));
        return transform;
    }

    [Fact]
    public void BlockChainEncryptsInPiecesAndDecryptsBack()
    {
        byte[] key = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray();
        byte[] iv = Enumerable.Range(100, 16).Select(i => (byte)i).ToArray();
        byte[] plain = Enumerable.Range(0, 48).Select(i => (byte)(i * 7)).ToArray();
        byte[] expected;
        using (Aes aes = Aes.Create())
        {
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.None;
            expected = aes.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, plain.Length);
        }

        BlockBufferTransform encrypt = Cbc(true, key, iv);
        // 5 bytes are less than a block, so nothing comes out yet.
        byte[] first = encrypt.Transform(plain, 0, 5);
        // With 35 bytes buffered, two blocks come out and 3 bytes stay pending; the final 13 bytes
        // complete the last block.
        byte[] second = encrypt.Transform(plain, 5, 30);
        byte[] last = encrypt.FinalTransform(plain, 35, 13);
        Assert.Null(first);
        Assert.Equal(32, second.Length);
        Assert.Equal(expected, second.Concat(last).ToArray());

        Assert.Equal(plain, Cbc(false, key, iv).FinalTransform(expected, 0, expected.Length));

        BlockBufferTransform partial = Cbc(true, key, iv);
        partial.Transform(plain, 0, 20);
        // 20 bytes leave 4 pending, which is no whole block, so the final call throws, and nothing
        // stays pending afterwards.
        Assert.Throws<TransformDataException>(() => partial.FinalTransform());
        Assert.Equal(0, partial.CountWithPending(0));
    }

    [Fact]
    public void KeyDerivationMatchesPbkdf2HmacSha256()
    {
        // Standard PBKDF2-HMAC-SHA256 results; the 64-byte request needs two 32-byte hash blocks.
        Assert.Equal(Hex("c5e478d59288c841aa530db6845c4c8d962893a001ce4e11a4963873aa98134a"),
            new IterativeKeyDerivation(Encoding.ASCII.GetBytes("password"), Encoding.ASCII.GetBytes("salt"), 4096).GetBytes(32));
        // RFC 7914: two blocks.
        Assert.Equal(Hex("55ac046e56e3089fec1691c22544b605f94185216dde0465e68b9d57c20dacbc49ca9cccf179b645991664b39d77ef317c71b845b1e30bd509112041d3a19783"),
            new IterativeKeyDerivation(Encoding.ASCII.GetBytes("passwd"), Encoding.ASCII.GetBytes("salt"), 1).GetBytes(64));
    }

    [Fact]
    public void Ascii85DecodesGroupsZerosAndTailsAndRefusesBadInput()
    {
        Assert.Equal("Man is distinguished", Encoding.ASCII.GetString(Ascii85Decoder.Decode("9jqo^BlbD-BleB1DJ+*+F(f,q")));
        // z stands for four zero bytes, and a four-character tail gives three bytes.
        Assert.Equal(new byte[] { 0, 0, 0, 0, 77, 97, 110 }, Ascii85Decoder.Decode("z9jqo"));
        // A lone character after a full group can't form a byte, so decoding throws.
        Assert.Throws<Exception>(() => Ascii85Decoder.Decode("9jqo^9"));
        // Five u characters exceed the 32-bit range, so an overflow is thrown.
        Assert.Throws<OverflowException>(() => Ascii85Decoder.Decode("uuuuu"));
    }

    [Fact]
    public void ValueConversionsWrapRoundAndRefuseUnknownKinds()
    {
        IntValue i = new IntValue();
        // 4294967297 is 2^32 + 1, so wrapping to 32 bits leaves 1.
        i.RawValue = 4294967297L;
        Assert.Equal(1, i.Value());
        UShortValue u = new UShortValue();
        // 70000 - 65536 = 4464.
        u.RawValue = 70000;
        Assert.Equal(4464, u.Value());

        DoubleValue d = new DoubleValue();
        d.Value(2.5);
        d.SetFlags(3);
        // Double to int rounds to nearest, with 2.5 going to 2, and CopyFrom takes the source's
        // flags as well.
        Assert.Equal(2, ((IntValue)i.CopyFrom(d)).Value());
        Assert.Equal(3, i.Flags());
        d.Value(2.7);
        Assert.Equal(3, ((IntValue)i.CopyFrom(d)).Value());
        FloatValue f = new FloatValue();
        f.Value(2.7f);
        // A float source truncates instead, so 2.7f gives 2.
        Assert.Equal(2, ((IntValue)i.CopyFrom(f)).Value());
        // 16777217 needs 25 significant bits, more than a float holds, so it becomes 16777216.
        Assert.Equal(16777216f, ((FloatValue)f.CopyFrom(new IntValue(16777217))).Value());

        FieldInfo field = typeof(string).GetField("Empty");
        FieldValueNode node = new FieldValueNode(field, "v", null);
        // A field node and an int value can't be converted in either direction.
        Assert.Throws<ArgumentOutOfRangeException>(() => i.CopyFrom(node));
        Assert.Throws<ArgumentOutOfRangeException>(() => node.CopyFrom(i));

        i.SetFlags(5);
        IntValue copy = (IntValue)i.Clone();
        Assert.Equal(5, copy.Flags());
        Assert.Equal(i.Value(), copy.Value());
        FieldValueNode other = new FieldValueNode(null, null);
        node.SetFlags(7);
        other.CopyFrom(node);
        Assert.Equal("v", other.Value());
        Assert.Same(field, other.Field());
        Assert.Equal(7, ((FieldValueNode)node.Clone()).Flags());
    }

    [Fact]
    public void InternedStringReadsBackWipesTheOriginalAndCopiesStayApart()
    {
        string original = new string("secret".ToCharArray());
        InternedString s = new InternedString(original);
        Assert.Equal("secret", s.GetValue());
        // The source string's six characters are overwritten with zeros in place, while the stored
        // value still reads back.
        Assert.Equal(new string('\0', 6), original);
        Assert.Equal("secret", s.GetValue());

        InternedString copy = s;
        s.SetValue("other");
        Assert.Equal("other", s.GetValue());
        // The assigned copy keeps the old value after s is changed, and Clear leaves null.
        Assert.Equal("secret", copy.Resolve());
        s.Clear();
        Assert.Null(s.GetValue());
    }

    [Fact]
    public void AppSettingsReaderDefaultsWithoutSettings()
    {
        Assert.False(AppSettingsReader.IsDevelopment());
        Assert.True(AppSettingsReader.IsEnabled());
        Assert.Equal(EncodedStrings.Get(-448943156), AppSettingsReader.GetMode());
        Assert.Equal(EncodedStrings.Get(-448943292), AppSettingsReader.GetClientTag());
    }

    [Fact]
    public void ErrorReportSenderWithoutItsMarkerFileSendsNothing()
    {
        ErrorReportSender sender = new ErrorReportSender("http://127.0.0.1:9/", new Dictionary<string, string> { { "a", "b" } });
        bool completed = false;
        sender.AddCompleted(() => completed = true);
        sender.Submit();
        // Without the marker file nothing is sent: Response is a fixed EncodedStrings entry and
        // the completion callback never runs.
        Assert.Equal(EncodedStrings.Get(-448944557), sender.Response);
        Assert.False(completed);
    }

    [Fact]
    public void TaggedValuesAreEqualWhateverTheirTag()
    {
        // Equality, inequality and hash codes compare only the first argument; the tag is ignored.
        Assert.True(new TaggedValue(5, 1) == new TaggedValue(5, 2));
        Assert.True(new TaggedValue(5, 1).Equals(new TaggedValue(5, 2)));
        Assert.Equal(new TaggedValue(5, 1).GetHashCode(), new TaggedValue(5, 2).GetHashCode());
        Assert.True(new TaggedValue(5, 1) != new TaggedValue(6, 1));
    }
}
