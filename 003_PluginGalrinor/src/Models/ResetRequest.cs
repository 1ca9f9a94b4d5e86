/*
 * Plain data for a reset request: ID, customer code, request time and cancel flag.
 */
using System;

namespace Plugin.Galrinor.Models;

public class ResetRequest
{
	public long Id { get; set; }

	public string CustomerCd { get; set; }

	public DateTime RequestDatetime { get; set; }

	public bool IsCanceled { get; set; }
}
