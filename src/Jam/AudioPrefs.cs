using UnityEngine;

namespace Jam
{
    internal static class AudioPrefs
    {
        // Reads a volume; if missing, can seed from a legacy key, else returns default.
        public static float GetVolume(string key, float defaultValue, string legacyKey = null)
        {
            if (PlayerPrefs.HasKey(key)) return PlayerPrefs.GetFloat(key);

            // A null or empty legacyKey skips migration entirely.
            if (!string.IsNullOrEmpty(legacyKey) && PlayerPrefs.HasKey(legacyKey))
            {
                var v = PlayerPrefs.GetFloat(legacyKey);
                PlayerPrefs.SetFloat(key, v); // seed new key so UI/runtime are in sync
                return v;
            }
            // The default is not written back, so the key stays absent and later calls repeat this
            // lookup.
            return defaultValue;
        }
    }
}
