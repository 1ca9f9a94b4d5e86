/*
 * Address and port pair with value equality, used to name UDP destinations. The address stays a
 * string until it is sent.
 */
namespace Plugin.MLoca.Net
{
    public class IPEndPoint
    {
        public static IPEndPoint Empty = new IPEndPoint("0.0.0.0", 0);
        public string Address { get; private set; }
        public int Port { get; private set; }

        public IPEndPoint(string address, int port)
        {
            Address = address;
            Port = port;
        }

        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            // The address check is exact string equality, so two spellings of one address count as
            // different endpoints.
            return (obj is IPEndPoint && obj != null && ((IPEndPoint)obj).Address == this.Address && ((IPEndPoint)obj).Port == this.Port);
        }
    }
}
