/*
 * Stores and reads values in the app's default shared preferences, keyed by the name of a KeysDict
 * value. Save writes each value as a JSON string, and Get parses that string back into the
 * requested type.
 */
using Android.Content;
using Newtonsoft.Json;
using Portable;

namespace Android
{
	using Android.Preferences;

	public class DataAccess : IDataAccess
	{
		/// <summary>
		/// This field is static, so every DataAccess instance uses the context that was passed to
		/// the most recently constructed one.
		/// </summary>
		private static Context context;

		public DataAccess(Context c)
		{
			context = c;
		}

		public T Get<T>(KeysDict key)
		{
            using (var sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(context)) 
			{
				return JsonConvert.DeserializeObject<T>(sharedPreferences.GetString(key.ToString(), ""));
			}
		}

		public void Save<T>(KeysDict key, T value)
		{
            using (var sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(context))
			{
				using (var editor = sharedPreferences.Edit())
				{
					var valueSerialized = JsonConvert.SerializeObject(value);

					editor.PutString(key.ToString(), valueSerialized);
					editor.Apply();
				}
			}

		}
	}
}
