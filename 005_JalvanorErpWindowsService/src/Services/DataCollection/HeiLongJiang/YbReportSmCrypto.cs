/*
 * Provides the SM4 and SM2/SM3 operations used for report submission. SM4 encrypts a UTF-8 payload
 * under a UTF-8 text key, and SM3withSM2 signs with a Base64 private key plus a signer ID taken
 * from the service code. BouncyCastle's DER signature is converted into a fixed 64-byte R||S form
 * before Base64 encoding. The curve domain is built once from the named sm2p256v1 curve and shared
 * by every call.
 */
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.Encoders;

namespace Jalvanor.Erp.Windows.Service.Services.DataCollection.HeiLongJiang;

/// <summary>
/// SM2/SM3/SM4 国密算法工具。
/// </summary>
public static class YbReportSmCrypto
{
    private static readonly X9ECParameters Sm2Curve = GMNamedCurves.GetByName("sm2p256v1");
    private static readonly ECDomainParameters Sm2Domain =
        new(Sm2Curve.Curve, Sm2Curve.G, Sm2Curve.N);

    /// <summary>SM4 ECB + PKCS5Padding 加密，输出 Base64（规定的SM4加密方式，iv可为空）。</summary>
    public static string Sm4EncryptEcb(string secretKey, string plaintext)
    {
        if (string.IsNullOrEmpty(secretKey))
            throw new ArgumentException("SM4 密钥为空", nameof(secretKey));

        // SM4 uses a 128-bit key, so the key text must encode to exactly 16 UTF-8 bytes.
        byte[] key = Encoding.UTF8.GetBytes(secretKey);
        // .NET 侧为 PKCS7，与 Java 的 PKCS5Padding 字节级一致
        IBufferedCipher cipher = CipherUtilities.GetCipher("SM4/ECB/PKCS7Padding");
        cipher.Init(true, ParameterUtilities.CreateKeyParameter("SM4", key));
        // Null plaintext is encrypted as an empty string, which still yields one full 16-byte
        // padding block.
        byte[] output = cipher.DoFinal(Encoding.UTF8.GetBytes(plaintext ?? string.Empty));
        return Convert.ToBase64String(output);
    }

    /// <summary>
    /// SM2 with SM3（HSM2）签名，返回 Base64: ASN.1 解包成 64 字节纯 R||S 后再编码。
    /// signId 参与 SM2 内部 ZA 计算，必须传接口编码且与验签方一致。
    /// </summary>
    public static string SignSm3WithSm2(string serviceSignBase64, string serviceCode, string input)
    {
        // Treats the decoded Base64 bytes as a raw big-endian private scalar, not as a wrapped key
        // structure.
        ECPrivateKeyParameters priKey = new(
            new Org.BouncyCastle.Math.BigInteger(Hex.ToHexString(Convert.FromBase64String(serviceSignBase64)), 16),
            Sm2Domain);

        byte[] signIdBytes = Encoding.UTF8.GetBytes(serviceCode ?? string.Empty);
        byte[] inputBytes = Encoding.UTF8.GetBytes(input ?? string.Empty);

        ISigner signer = SignerUtilities.GetSigner("SM3withSM2");
        // The service code bytes serve as the SM2 user ID in the ZA hash, so the verifier must use
        // the same code or the signature will not verify.
        signer.Init(true, new ParametersWithID(priKey, signIdBytes));
        signer.BlockUpdate(inputBytes, 0, inputBytes.Length);

        // The signer returns a DER SEQUENCE of two INTEGERs, R and S.
        byte[] derSign = signer.GenerateSignature();
        return Convert.ToBase64String(RsAsn1ToPlainByteArray(derSign));
    }

    /// <summary>ASN.1(DER) 解包为 64 字节纯 R||S 字节流（R、S 各左补零至 32 字节）。</summary>
    private static byte[] RsAsn1ToPlainByteArray(byte[] rsDer)
    {
        Asn1Sequence seq = Asn1Sequence.GetInstance(rsDer);
        Org.BouncyCastle.Math.BigInteger r = DerInteger.GetInstance(seq[0]).Value;
        Org.BouncyCastle.Math.BigInteger s = DerInteger.GetInstance(seq[1]).Value;

        byte[] rBytes = BigIntToFixedLengthBytes(r);
        byte[] sBytes = BigIntToFixedLengthBytes(s);

        byte[] result = new byte[64];
        // R fills bytes 0–31 and S fills bytes 32–63 of the result.
        Buffer.BlockCopy(rBytes, 0, result, 0, rBytes.Length);
        Buffer.BlockCopy(sBytes, 0, result, 32, sBytes.Length);
        return result;
    }

    private static byte[] BigIntToFixedLengthBytes(Org.BouncyCastle.Math.BigInteger rOrS)
    {
        // ToByteArray gives big-endian two's complement bytes. A 256-bit value with its top bit
        // set comes out as 33 bytes led by 0x00, and a small value can be shorter. For example, 31
        // bytes are copied to offset 1, leaving byte 0 as zero, and anything longer is rejected
        // below.
        byte[] bytes = rOrS.ToByteArray();
        if (bytes.Length == 32)
            return bytes;
        if (bytes.Length == 33 && bytes[0] == 0)
            return Arrays.CopyOfRange(bytes, 1, 33);   // 去掉符号位 0x00
        if (bytes.Length < 32)
        {
            byte[] extended = new byte[32];
            Arrays.Fill(extended, (byte)0);
            Buffer.BlockCopy(bytes, 0, extended, 32 - bytes.Length, bytes.Length); // 左补零
            return extended;
        }
        throw new ArgumentException("非法的 SM2 签名 R/S: " + Hex.ToHexString(bytes));
    }
}
