using Xamarin.Forms;

namespace AndroidApp.Controls
{
    /// <summary>
    /// The chat's text entry; a platform renderer may restyle it.
    /// </summary>
    public class CustomEditor : Editor
    {
    }

    /// <summary>
    /// The "Sign in with Apple" button; a platform renderer may draw Apple's own button.
    /// </summary>
    public class AppleSignInButton : Button
    {
    }
}
