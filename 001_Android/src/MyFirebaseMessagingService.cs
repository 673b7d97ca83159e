using Firebase.Messaging;
using System;
using Android;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Portable;
using Newtonsoft.Json;

[Service(Exported = false)]
[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
public class MyFirebaseMessagingService : FirebaseMessagingService
{
	public override void OnNewToken(string token)
	{
		// The activity may not have been created yet: Firebase also hands out tokens while the app
		// runs in the background.
		(MainActivity._dataAccess ?? new DataAccess(this)).Save(KeysDict.FirebaseToken, token);
		base.OnNewToken(token);
	}

	public override void OnMessageReceived(RemoteMessage message)
	{
		// GetNotification() returns null for data-only messages, which show nothing.
		if (message.GetNotification() != null)
			SendLocalNotification(message.GetNotification().Title, message.GetNotification().Body);
	}

	public void SendLocalNotification(string messageTitle, string messageBody)
	{
        var intent = MainActivity._context.PackageManager.GetLaunchIntentForPackage(MainActivity._context.PackageName);
        // Request code 0 means every notification shares one pending intent for the launch intent,
        // so it must not be one-shot: each of them opens the app.
        var pendingIntent = PendingIntent.GetActivity(MainActivity._context, 0, intent, PendingIntentFlags.Immutable);

        // The channel ID must match the one FirebaseHelper.CreateNotificationChannel registers, or
        // on API 26 and later the notification is not shown.
        var notificationBuilder = new NotificationCompat.Builder(this, FirebaseConsts.CHANNEL_ID)
            .SetSmallIcon(FirebaseConsts.APP_ICON)
            .SetColor(FirebaseConsts.ICON_COLOR == 0 ? NotificationCompat.ColorDefault : ContextCompat.GetColor(MainActivity._context, FirebaseConsts.ICON_COLOR))
            .SetContentTitle(messageTitle)
            .SetContentText(messageBody)
            .SetStyle(new NotificationCompat.BigTextStyle().BigText(messageBody))
            .SetAutoCancel(true)
            .SetContentIntent(pendingIntent);
		
		// A random ID from 1 upward keeps earlier notifications instead of replacing them; two
		// messages drawing the same number would collide.
		NotificationManagerCompat.From(this).Notify(new Random().Next(1, int.MaxValue), notificationBuilder.Build());
	}

	Bitmap DrawableToBitmap(Drawable drawable)
	{
		Bitmap bitmap = null;

		if (drawable is BitmapDrawable)
		{
			BitmapDrawable bitmapDrawable = (BitmapDrawable)drawable;
			if (bitmapDrawable.Bitmap != null)
			{
				return bitmapDrawable.Bitmap;
			}
		}

		// A drawable with no intrinsic size (a colour, for example) reports -1, so a 1x1 bitmap is
		// used to keep CreateBitmap from getting a non-positive size.
		if (drawable.IntrinsicWidth <= 0 || drawable.IntrinsicHeight <= 0)
		{
			bitmap = Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888);
		}
		else
		{
			bitmap = Bitmap.CreateBitmap(drawable.IntrinsicWidth, drawable.IntrinsicHeight, Bitmap.Config.Argb8888);
		}

		Canvas canvas = new Canvas(bitmap);
		drawable.SetBounds(0, 0, canvas.Width, canvas.Height);
		drawable.Draw(canvas);
		return bitmap;
	}
}
