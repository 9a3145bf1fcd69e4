namespace HxSM2Sharp
{
    /// <summary>
    /// SM3 杂凑算法 (GM/T 0004)，由 BouncyCastle 实现
    /// </summary>
    public class SM3Digest : Org.BouncyCastle.Crypto.Digests.SM3Digest
    {
        public SM3Digest()
        {
        }

        public SM3Digest(SM3Digest t) : base(t)
        {
        }
    }
}
