using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.Encoders;
using System;
using System.IO;

namespace Jalvanor.Erp.Windows.Service.Services.Nhsa;

/// <summary>
/// 医保接口 SM2 签名工具类。
/// </summary>
internal static class NhsaSm2
{
    private static readonly X9ECParameters Sm2Curve = GMNamedCurves.GetByName("sm2p256v1");
    private static readonly ECDomainParameters Sm2Domain = new(Sm2Curve.Curve, Sm2Curve.G, Sm2Curve.N);
    private const int RsLength = 32;

    /// <summary>
    /// SM2 签名（SM3withSM2）。
    /// </summary>
    public static byte[] Sign(byte[] message, byte[] privateKeyD)
    {
        if (message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }

        if (privateKeyD == null)
        {
            throw new ArgumentNullException(nameof(privateKeyD));
        }

        // The private key bytes are read as an unsigned big-endian integer.
        var privateKey = new ECPrivateKeyParameters(new BigInteger(1, privateKeyD), Sm2Domain);

        // A fresh SecureRandom makes each signature different even for the same message.
        var signer = SignerUtilities.InitSigner("SM3withSM2", true, privateKey, new SecureRandom());
        signer.BlockUpdate(message, 0, message.Length);
        var rsDer = signer.GenerateSignature();

        return RsAsn1ToPlainByteArray(rsDer);
    }

    /// <summary>
    /// BouncyCastle 生成的 SM2 签名是 ASN.1 DER 格式的 R 和 S，
    /// 需要转换为 r(32 bytes) || s(32 bytes) 的 64 字节数组。
    /// </summary>
    /// <param name="rsDer">DER 编码的签名（r 和 s）。</param>
    /// <returns>由 32 字节的 R 和 32 字节的 S 拼接成的 64 字节数组</returns>
    private static byte[] RsAsn1ToPlainByteArray(byte[] rsDer)
    {
        if (rsDer == null)
        {
            throw new InvalidDataException("SM2 签名失败：BouncyCastle 未返回签名数据");
        }

        var asn1 = Asn1Sequence.GetInstance(rsDer);

        // BigInteger.ToByteArray is signed big-endian, so a value with the top bit set gains a
        // leading 0 and small values are shorter than 32 bytes; both are normalized here.
        var rOrS0 = BigIntToFixedLengthBytes(DerInteger.GetInstance(asn1[0]).Value);
        var rOrS1 = BigIntToFixedLengthBytes(DerInteger.GetInstance(asn1[1]).Value);

        var plain64 = new byte[64];
        System.Buffer.BlockCopy(rOrS0, 0, plain64, 0, rOrS0.Length);
        // S always starts at byte 32, so the output is R‖S with each half fixed at 32 bytes.
        System.Buffer.BlockCopy(rOrS1, 0, plain64, RsLength, rOrS1.Length);

        return plain64;
    }

    /// <summary>
    /// 将签名的 R 或 S 转换为 32 字节：
    /// 长度为 33 且首字节为 0 时去掉该 0，长度少于 32 时在前面补 0。
    /// </summary>
    /// <param name="rOrS">R 或者 S。</param>
    /// <returns>32 字节的大整数。</returns>
    private static byte[] BigIntToFixedLengthBytes(BigInteger rOrS)
    {
        var rOrSBytes = rOrS.ToByteArray();

        if (rOrSBytes.Length == RsLength)
        {
            return rOrSBytes;
        }

        // A 33-byte result starting with 0 is only the sign byte; dropping it leaves the 32
        // magnitude bytes.
        if (rOrSBytes.Length == RsLength + 1 && rOrSBytes[0] == 0)
        {
            return Arrays.CopyOfRange(rOrSBytes, 1, RsLength + 1);
        }

        if (rOrSBytes.Length < RsLength)
        {
            var r = new byte[RsLength];
            Arrays.Fill(r, 0);

            // Left-padding with zeros keeps the big-endian value, e.g. a 31-byte R is copied to
            // offset 1.
            System.Buffer.BlockCopy(rOrSBytes, 0, r, RsLength - rOrSBytes.Length, rOrSBytes.Length);
            return r;
        }

        // Anything longer than 33 bytes cannot be a sm2p256v1 R or S, so it is rejected rather
        // than truncated.
        throw new InvalidDataException("非法的 SM2 签名 R/S: " + Hex.ToHexString(rOrSBytes));
    }
}
