/*
 * Defines two empty message types, one signalling a service start and one a stop, carrying no
 * data.
 */
namespace Plugin.Galrinor
{
    public class GalrinorServiceStartMessage
    {
        public GalrinorServiceStartMessage()
        {
        }
    }

    public class GalrinorServiceStopMessage
    {
        public GalrinorServiceStopMessage()
        {
        }
    }
}
