/*
 * Wraps BouncyCastle for the SM3, SM2 and SM4 operations the medical-insurance helpers use. SM2
 * keys are built from raw numbers on one shared sm2p256v1 domain. Signatures are made and checked
 * with the same user ID, which is mixed into the hash together with the message. SM4 works on byte
 * arrays, and callers such as SM4Utils and SMUtil handle the text and hex conversion around it.
 */
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.HeiLongJiang
{
    /// <summary>
    /// 国密算法（BouncyCastle）：SM3 摘要、SM2（sm2p256v1）带用户 ID 的 SM3withSM2 签名/验签
    /// （签名值为 r||s 各 32 字节），SM4 ECB（PKCS7 填充）。
    /// </summary>
    public static class GmUtil
    {
        /// <summary>
        /// The curve is loaded once. Sm2Domain is shared by every key made from D or X,Y, so
        /// private and public keys sit on the same curve.
        /// </summary>
        private static readonly X9ECParameters Sm2Curve = GMNamedCurves.GetByName("sm2p256v1");
        private static readonly ECDomainParameters Sm2Domain = new ECDomainParameters(Sm2Curve.Curve, Sm2Curve.G, Sm2Curve.N, Sm2Curve.H);

        public static byte[] Sm3(byte[] data)
        {
            var digest = new SM3Digest();
            digest.BlockUpdate(data, 0, data.Length);
            var result = new byte[digest.GetDigestSize()];
            digest.DoFinal(result, 0);
            return result;
        }

        public static ECPrivateKeyParameters GetPrivatekeyFromD(BigInteger d) => new ECPrivateKeyParameters(d, Sm2Domain);

        /// <summary>
        /// A public key is built from its affine X and Y, which must be a point on sm2p256v1.
        /// </summary>
        public static ECPublicKeyParameters GetPublickeyFromXY(BigInteger x, BigInteger y) =>
            new ECPublicKeyParameters(Sm2Curve.Curve.CreatePoint(x, y), Sm2Domain);

        public static byte[] SignSm3WithSm2(byte[] msg, byte[] userId, ECPrivateKeyParameters privateKey)
        {
            // PlainDsaEncoding gives a fixed 64-byte r||s, each 32 bytes, instead of DER.
            var signer = new SM2Signer(PlainDsaEncoding.Instance, new SM3Digest());
            // Fresh randomness is used for each signature, so signing the same message twice gives
            // different bytes that both verify.
            signer.Init(true, new ParametersWithID(new ParametersWithRandom(privateKey, new SecureRandom()), userId));
            signer.BlockUpdate(msg, 0, msg.Length);
            return signer.GenerateSignature();
        }

        public static bool VerifySm3WithSm2(byte[] msg, byte[] userId, byte[] rs, AsymmetricKeyParameter publicKey)
        {
            var signer = new SM2Signer(PlainDsaEncoding.Instance, new SM3Digest());
            signer.Init(false, new ParametersWithID(publicKey, userId));
            signer.BlockUpdate(msg, 0, msg.Length);
            // Verification needs the same 64-byte r||s layout and the same userId that were used
            // when signing.
            return signer.VerifySignature(rs);
        }

        public static byte[] Sm4EncryptECB(byte[] key, byte[] data) => Sm4ECB(true, key, data);

        public static byte[] Sm4DecryptECB(byte[] key, byte[] data) => Sm4ECB(false, key, data);

        private static byte[] Sm4ECB(bool forEncryption, byte[] key, byte[] data)
        {
            // SM4 uses 16-byte blocks and, with PKCS7 padding, always adds padding. A 20-byte
            // input encrypts to 32 bytes, and a 16-byte input also encrypts to 32.
            var cipher = new PaddedBufferedBlockCipher(new SM4Engine(), new Pkcs7Padding());
            cipher.Init(forEncryption, new KeyParameter(key));
            return cipher.DoFinal(data);
        }
    }
}
