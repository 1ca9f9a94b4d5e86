/*
 * Plain data for the administrator's settings, serialised with Newtonsoft.Json. Copy builds a deep
 * copy by a JSON round trip, so changes to the copy's FunctionRestrictions never reach the
 * original. All flags default to false except MLocaChat and MLocaUserSetting. When deserialising,
 * a key missing from the JSON keeps that default.
 */
namespace Galrinor.Shared.Data.Local
{
    /// <summary>
    /// What the administrator's app setting decides on this device, kept as JSON by Settings.
    /// </summary>
    public class AdminSettings
    {
        public string MaintePassword { get; set; }

        /// <summary>
        /// A new instance always starts with an object here; JSON that gives this key as null sets
        /// it to null.
        /// </summary>
        public FunctionRestrictions FunctionRestrictions { get; set; } = new FunctionRestrictions();

        public AdminSettings Copy()
        {
            // Only public settable properties survive the round trip; each copy costs a full
            // serialise and parse.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<AdminSettings>(Newtonsoft.Json.JsonConvert.SerializeObject(this));
        }
    }

    /// <summary>
    /// The functions the app setting allows; the defaults are those of the setting's payload.
    /// </summary>
    public class FunctionRestrictions
    {
        public bool TalkModeIndividual { get; set; }
        public bool TalkModeGroup { get; set; }
        public bool TalkModeChannel { get; set; }
        public bool TalkModeAll { get; set; }
        public bool TalkModeDispatcher { get; set; }
        public bool TalkModeDispatcherAll { get; set; }
        public bool TalkModeAround { get; set; }
        public bool TalkModeIpTalk { get; set; }
        public bool Monitoring { get; set; }
        /// <summary>
        /// Default true: JSON without this key still allows it, while other missing keys give
        /// false.
        /// </summary>
        public bool MLocaChat { get; set; } = true;
        public bool TalkDisconnect { get; set; }
        public bool TalkExit { get; set; }
        public bool GroupSetting { get; set; }
        public bool ChannelSetting { get; set; }
        public bool NameChange { get; set; }
        public bool EndCallSetting { get; set; }
        public bool MissedCallSetting { get; set; }
        public bool MLocaSetting { get; set; }
        public bool MLocaUserSetting { get; set; } = true;
        public bool ChatSetting { get; set; }
        public bool DrivingMode { get; set; }
        public bool CodeChange { get; set; }
        public bool AuthCodeGenerate { get; set; }
        public bool Deauthorize { get; set; }
        public bool ChangeAppMode { get; set; }
        public bool GoogleAppSetting { get; set; }
        public bool ForceCallIndividual { get; set; }
        public bool ForceCallGroup { get; set; }
        public bool ForceCallChannel { get; set; }
        public bool ForceCallAll { get; set; }
        public bool ForceCallDispatcher { get; set; }
        public bool ForceCallAround { get; set; }
        public bool ForceDifferentDestinations { get; set; }
        /// <summary>
        /// A byte, 0 when unset or absent from the JSON.
        /// </summary>
        public byte ForceCallMethod { get; set; }
    }
}
