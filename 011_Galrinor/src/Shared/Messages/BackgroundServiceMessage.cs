/*
 * Two message classes with no behavior: a start message carrying a mobile id as a string, and a
 * stop message carrying nothing.
 */
namespace Galrinor.Shared.Messages
{
    public class BackgroundServiceStartMessage
    {
        public BackgroundServiceStartMessage(string mobileId)
        {
            MobileId = mobileId;
        }
        public string MobileId { get; set; }

    }

    public class BackgroundServiceStopMessage
    {
        public BackgroundServiceStopMessage()
        {
        }
    }
}
