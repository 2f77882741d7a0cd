/*
 * Holds one read-only flag, set to false.
 */
using UnityEngine;
namespace mixpanel.detail {
	public class IOSIdentifiers
	{
		public static readonly bool MIXPANEL_USE_IOS_IFA_ENABLED = false;
	}
}
