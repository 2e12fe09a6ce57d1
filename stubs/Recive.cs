// Stand-in for the Linkage Center client library's reply classes: each reads a reply of the server's stand-in (AMI),
// the command, a five-character status, then its data.
using System.Text;

namespace DOALinkageCenter.Models
{
    public abstract class Recive
    {
        protected Recive(byte[] reply)
        {
            string text = Encoding.UTF8.GetString(reply).TrimEnd('\0');
            ReturnStatus5 = text.Substring(4, 5);
            Data = text.Substring(9);
        }

        public string ReturnStatus5 { get; private set; }

        protected string Data { get; private set; }
    }

    public class Recive9080 : Recive
    {
        public Recive9080(ref byte[] reply) : base(reply) { }

        public string XKey32 { get { return Data.Substring(0, 32); } }
    }

    public class Recive9081 : Recive
    {
        public Recive9081(ref byte[] reply) : base(reply) { }

        public string TKey32 { get { return Data.Substring(0, 32); } }
    }

    public class Recive5000 : Recive
    {
        public Recive5000(ref byte[] reply) : base(reply) { }

        public string DataJSON { get { return Data; } }
    }

    public class Recive5090 : Recive
    {
        public Recive5090(ref byte[] reply) : base(reply) { }
    }
}
