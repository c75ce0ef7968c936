// Stand-in for Standard Assets' CrossPlatformInput: virtual axes and buttons that the host sets.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        static Dictionary<string, float> axes = new();
        static Dictionary<string, int> downs = new(), ups = new();

        public static float GetAxis(string name) => axes.GetValueOrDefault(name);

        public static bool GetButtonDown(string name) => downs.GetValueOrDefault(name, -1) == Engine.frameCount;

        public static bool GetButtonUp(string name) => ups.GetValueOrDefault(name, -1) == Engine.frameCount;

        /// <summary>Held at this value until it is set again.</summary>
        public static void SetAxis(string name, float value) => axes[name] = value;

        /// <summary>Down for the next frame only.</summary>
        public static void SetButtonDown(string name) => downs[name] = Engine.frameCount + 1;

        public static void SetButtonUp(string name) => ups[name] = Engine.frameCount + 1;
    }
}
