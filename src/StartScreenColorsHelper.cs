using System;
using System.Runtime.InteropServices;

namespace TouchScreenProfiles
{
    // immersive colour names handed to uxtheme
    public enum ImmersiveColors
    {
        ImmersiveStartSelectionBackground
    }

    // uxtheme.dll exports for the user's accent colours, imported by ordinal
    internal static class StartScreenColorsHelper
    {
        /// <summary>
        /// Binding is by ordinal: the C# names may change, the EntryPoint numbers may not.
        /// </summary>
        [DllImport("uxtheme.dll", EntryPoint = "#95")]
        internal static extern uint GetImmersiveColorFromColorSetEx(uint colorSet, uint colorType, bool ignoreHighContrast, uint highContrastCacheMode);

        /// <summary>
        /// The caller allocates and frees the string behind pName.
        /// </summary>
        [DllImport("uxtheme.dll", EntryPoint = "#96")]
        internal static extern uint GetImmersiveColorTypeFromName(IntPtr pName);

        [DllImport("uxtheme.dll", EntryPoint = "#98")]
        internal static extern uint GetImmersiveUserColorSetPreference(bool forceCheckRegistry, bool skipCheckOnFail);
    }
}
