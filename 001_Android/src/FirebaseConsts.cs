/*
 * Settings for the push notification channel and the notification icon, read from the application
 * meta-data in the manifest through MainActivity._context. Each getter reads the meta-data again
 * every time it is used, and falls back to a fixed value whenever the lookup throws.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Icu.Text;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using System.Text;

// https://developer.android.com/training/notify-user/channels
public static class FirebaseConsts
{
	/// <summary>
	/// FirebaseHelper creates the channel with this ID, and notifications are posted to the same
	/// ID.
	/// </summary>
	public const string CHANNEL_ID = "PushNotifications_V1";

	private const string MANIFEST_CHANNEL_NAME = "NOTIFICATION_CHANNEL_NAME";
	private const string MANIFEST_CHANNEL_DESCRIPTION = "NOTIFICATION_CHANNEL_DESCRIPTION";
	private const string APPLICATION_ICON_DRAWABLE = "com.google.firebase.messaging.default_notification_icon";
	private const string APPLICATION_ICON_COLOR = "com.google.firebase.messaging.default_notification_color";

	/// <summary>
	/// If the lookup throws, the name falls back to "Push notifications". If only the key is
	/// missing, Bundle.GetString gives null.
	/// </summary>
	public static string CHANNEL_NAME
	{
		get
		{
			try
			{
				return Android.MainActivity._context.PackageManager
				   .GetApplicationInfo(Android.MainActivity._context.PackageName, PackageInfoFlags.MetaData).MetaData.GetString(MANIFEST_CHANNEL_NAME);
			}
			catch (Exception ex)
			{
				return "Push notifications";
			}
		}
	}

	public static string CHANNEL_DESCRIPTION
	{
		get
		{
			try
			{
				return Android.MainActivity._context.PackageManager
				   .GetApplicationInfo(Android.MainActivity._context.PackageName, PackageInfoFlags.MetaData).MetaData.GetString(MANIFEST_CHANNEL_DESCRIPTION);
			}
			catch (Exception ex)
			{
				// When the lookup fails, the channel is created without a description.
				return null;
			}
		}
	}

	public static int APP_ICON
	{
		get
		{
			try
			{
				// For a missing key, GetInt gives 0, and this getter returns 0 as well when the
				// lookup throws.
				return Android.MainActivity._context.PackageManager
				   .GetApplicationInfo(Android.MainActivity._context.PackageName, PackageInfoFlags.MetaData).MetaData.GetInt(APPLICATION_ICON_DRAWABLE);
			}
			catch (Exception ex)
			{
				return 0;
			}
		}
	}

	public static int ICON_COLOR
	{
		get
		{
			try
			{
				return Android.MainActivity._context.PackageManager
				   .GetApplicationInfo(Android.MainActivity._context.PackageName, PackageInfoFlags.MetaData).MetaData.GetInt(APPLICATION_ICON_COLOR);
			}
			catch (Exception ex)
			{
				// GetInt returns 0 for a missing key too; SendLocalNotification then keeps the
				// default colour, as 0 is not a valid resource ID.
				return 0;
			}
		}
	}
}
