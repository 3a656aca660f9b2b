// Stand-in for Unity: Time (the stand-in's own clock, advanced by Engine.Step).
using System;

namespace UnityEngine
{
    public static class Time
    {
        /// Kept in double so long runs do not drift; Unity's float values are read from these.
        internal static double timeD;
        internal static double unscaledTimeD;
        private static float scale = 1f;

        public static float time => (float)timeD;

        public static float deltaTime { get; internal set; }

        public static float unscaledTime => (float)unscaledTimeD;

        public static float unscaledDeltaTime { get; internal set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get => scale;
            set => scale = Math.Max(0f, value);
        }

        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            timeD = 0;
            unscaledTimeD = 0;
            scale = 1f;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
