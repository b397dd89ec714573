// Plain stand-in for the Prime31 Google Cloud Messaging plugin: registration never happens.
namespace Prime31
{
	public static class GoogleCloudMessaging
	{
		public static void register(string gcmSenderId)
		{
		}
	}
}
