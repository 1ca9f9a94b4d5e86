/*
 * Immutable record of a customer code and a fixed list of button names, which the constructor
 * copies.
 */
namespace Plugin.MLoca.Models
{
    public class BizButtonSetting
    {
        public BizButtonSetting(string customerCd, int btnCount, string[] btnNames)
        {
            CustomerCd = customerCd;
            BtnCount = btnCount;
            BtnNames = new string[BtnCount];
            // Copies only the first btnCount names. A shorter btnNames array throws
            // IndexOutOfRangeException, and a negative btnCount fails when the array is created.
            for (var i = 0; i < BtnCount; i++)
            {
                BtnNames[i] = btnNames[i];
            }
        }

        public string CustomerCd { get; private set; }

        public int BtnCount { get; private set; }

        public string[] BtnNames { get; private set; }
    }
}
