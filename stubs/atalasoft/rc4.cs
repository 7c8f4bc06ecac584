// Stand-in for Atalasoft's Rc4 class (a commercial library no registry serves), with only the members
// legacy_password calls. It does RC4 for real through torrirex.crypto.cli.arc4.
namespace Atalasoft
{
    public class Rc4
    {
        private readonly byte[] key_;

        public Rc4(byte[] key)
        {
            key_ = key;
        }

        public byte[] Process(byte[] data)
        {
            return torrirex.crypto.cli.arc4.process(key_, data);
        }
    }
}
