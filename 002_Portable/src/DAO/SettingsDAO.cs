/*
 * Reads and writes the single Settings object kept in the data store. Getters never return null,
 * and the language setters use read-modify-write.
 */
using Portable.Models.App;

namespace Portable.DAO
{
    class SettingsDAO : BaseDAO
    {
        public SettingsDAO(IDataAccess dao) : base(dao)
        {
        }

        /// <summary>
        /// This returns a new default Settings when nothing is stored, so callers may change the
        /// result and save it without a null check.
        /// </summary>
        public Settings GetSettings()
        {
            Settings settings = dao.Get<Settings>(KeysDict.Settings);

            if (settings == null)
            {
                settings = new Settings();
            }

            return settings;
        }

        public void SetSettings(Settings settings)
        {
            dao.Save(KeysDict.Settings, settings);
        }


        public string GetLanguage()
        {
            Settings settings = GetSettings();
            // The language falls back to "en" when none is stored.
            return settings.language ?? "en";
        }

        /// <summary>
        /// The whole object is loaded and saved again, so the other settings fields are kept.
        /// </summary>
        public void SetLanguage(string language)
        {
            Settings settings = GetSettings();
            settings.language = language;
            SetSettings(settings);
        }
    }
}
