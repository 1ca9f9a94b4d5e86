/*
 * Immutable description of a mobile: id, number, name and customer code, set once by the
 * constructor and never checked.
 */
namespace Plugin.MLoca.Models
{
    public class Mobile
    {
        public Mobile(string id, string no, string name, string customerCd)
        {
            Id = id;
            No = no;
            Name = name;
            CustomerCd = customerCd;
        }

        public string Id { get; private set; }

        public string No { get; private set; }

        public string Name { get; private set; }

        public string CustomerCd { get; private set; }
    }
}
