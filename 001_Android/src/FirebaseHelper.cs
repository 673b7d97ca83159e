using Android.App;
using Android.Content;
using Android.OS;

public static class FirebaseHelper
{

	public static void CreateNotificationChannel()
	{
		var context = Android.MainActivity._context;

		if (Build.VERSION.SdkInt < BuildVersionCodes.O)
		{
			// Notification channels are new in API 26 (and not a part of the
			// support library). There is no need to create a notification
			// channel on older versions of Android.
			return;
		}

		// Creating a channel that already exists with this ID only updates its name and
		// description; importance set here is fixed after the first creation.
		var channel = new NotificationChannel(FirebaseConsts.CHANNEL_ID, FirebaseConsts.CHANNEL_NAME, NotificationImportance.Default)
		{
			Description = FirebaseConsts.CHANNEL_DESCRIPTION
		};

		var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
		notificationManager.CreateNotificationChannel(channel);
	}
}
