using System;

namespace DrivableExcavator.Logic
{
    // Which of a sound's controls follow the machine's movement, and how loud a sound is.
    public static class SoundLevel
    {
        // True when the control's name holds one of the comma-separated parts of controls, case
        // ignored. Example: "speed,rpm" follows "EngineRPM" but not "Gear"; blank parts are skipped, so
        // "" or " , " follows nothing.
        public static bool Follows(string name, string controls)
        {
            foreach (string part in controls.Split(','))
            {
                string word = part.Trim();
                if (word.Length > 0 && name.Contains(word, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        // The level in decibels, 20 log10 of the audibility, never under -80, which silence (0 or
        // less) also gives. Example: 0.5 gives -6.0, 1 gives 0 and 0.00001 gives -100, held at -80.
        public static float Db(float audibility)
        {
            return audibility > 0f ? Math.Max(-80f, 20f * (float)Math.Log10(audibility)) : -80f;
        }
    }
}
