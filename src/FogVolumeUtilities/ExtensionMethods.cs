/*
 * Provides a linear range remap and a frame-skipping check.
 */
using UnityEngine;

namespace FogVolumeUtilities
{
    public static class ExtensionMethods
    {
        public static float Remap( this float value, float from1, float to1, float from2, float to2)
        {
            // For example, 5 taken from 0–10 to 0–100 gives 50.
            return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
        }

        public static bool TimeSnap( int Frames ) {
            var result = true;

            if ( UnityEngine.Application.isPlaying ) {

                // True on the first three frames, then every (Frames+1)th frame; with Frames 2,
                // only frame counts divisible by 3.
                result = ( UnityEngine.Time.frameCount <= 3 || UnityEngine.Time.frameCount % ( 1 + Frames ) == 0 );

                return result;
            }

            return true;
        }

    }
}
