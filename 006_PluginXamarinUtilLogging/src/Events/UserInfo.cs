/*
 * User part of the app-start event, holding Source.OrgId.
 */
using Newtonsoft.Json;

namespace Plugin.XamarinUtil.Logging.Events
{
	class UserInfo
	{
		[JsonProperty("org_id")]
		public string OrgId { get; set; }
	}
}
