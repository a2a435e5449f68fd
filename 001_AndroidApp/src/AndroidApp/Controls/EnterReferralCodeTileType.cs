/*
 * Declares another empty public class, also holding no members or behavior.
 */
namespace AndroidApp.Controls {
    public class EnterReferralCodeTileType {
    }
}
