// Stand-in for Android on this machine: Android.OS, with only what the app calls. The device
// reports itself as a generic Android 13 phone.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal void Put(string key, object value) => values[key] = value;

        public string GetString(string key) => values.TryGetValue(key, out object value) ? value as string : null;

        /// <summary>0 when the key is missing or holds no number, as on Android.</summary>
        public int GetInt(string key) => values.TryGetValue(key, out object value) && value is int number ? number : 0;
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        O = 26,
        Tiramisu = 33
    }

    public static class Build
    {
        public static string Manufacturer => "generic";
        public static string Model => "Generic Phone";

        public static class VERSION
        {
            public static string Release => "13";
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        public static void KillProcess(int pid)
        {
            if (pid == MyPid()) Environment.Exit(0);
        }
    }
}
