/*
 * Wraps the Xamarin.Essentials haptic call so callers can fire one or more click or long-press
 * pulses without handling errors. Every exception, including the unsupported-device one, is
 * swallowed.
 */
using System;
using Xamarin.Essentials;

namespace AndroidApp.Utils
{
    public static class Taptic
    {
        public static void SendHapticClick(int count = 1)
        {
            try
            {
                // Pulses are sent back to back with no pause. A count of zero or less sends none,
                // and an exception stops the remaining pulses.
                for (int i = 0; i < count; i++)
                    HapticFeedback.Perform(HapticFeedbackType.Click);
            }
            catch (FeatureNotSupportedException)
            {
                // Feature not supported on device
            }
            catch (Exception)
            {
                // Other error has occurred.
            }
        }

        public static void SendHapticLongPress(int count = 1)
        {
            try
            {
                // Same loop and error handling as SendHapticClick, with the long-press pattern.
                for (int i = 0; i < count; i++)
                    HapticFeedback.Perform(HapticFeedbackType.LongPress);
            }
            catch (FeatureNotSupportedException)
            {
                // Feature not supported on device
            }
            catch (Exception)
            {
                // Other error has occurred.
            }
        }
    }
}
