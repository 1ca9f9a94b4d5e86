/*
 * API client contract that uploads a position with its address for an identity. It nests event
 * argument types whose properties can only be set by their constructors.
 */
using System;
using static Plugin.MLoca.MLocaApiClient;
using Plugin.MLoca.Models;
using System.Threading.Tasks;

namespace Plugin.MLoca
{
    public interface IMLocaApiCelint
    {
        Task UploadLocationAsync(IdentityInfo id, PositionAt pos, Address address);

        /// <summary>
        /// Wraps the gateway as a single IpEndpoint, unlike the address-and-port form in IMLoca.
        /// </summary>
        public class MGateAddressChangedEventArgs : EventArgs
        {
            public MGateAddressChangedEventArgs(IpEndpoint ep)
            {
                this.Endpoint = ep;
            }
            public IpEndpoint Endpoint { get; private set; }
        }
        public class MobileChangedEventArgs : EventArgs
        {
            public MobileChangedEventArgs(Mobile mobile)
            {
                this.Mobile = mobile;
            }

            public Mobile Mobile { get; private set; }
        }
    }
}
