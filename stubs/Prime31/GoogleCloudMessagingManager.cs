// Plain stand-in for the Prime31 Google Cloud Messaging plugin: its events are never raised.
using System;

namespace Prime31
{
	public static class GoogleCloudMessagingManager
	{
		public static event Action<string> registrationSucceededEvent;
	}
}
