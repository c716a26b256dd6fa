// Stand-in for UnityEngine's legacy input (Input, KeyCode): reads the host-set table of
// StandIn.HostInput that the Rewired stand-in reads too. Keys are buttons named as the KeyCode
// ("UpArrow"); legacy buttons and axes go by their own names ("Player1Jump", "Player1Horizontal").
// No map categories apply here.
namespace UnityEngine
{
    public enum KeyCode
    {
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key)
        {
            return StandIn.HostInput.IsHeld(key.ToString());
        }

        public static bool GetButtonDown(string buttonName)
        {
            return StandIn.HostInput.IsDown(buttonName);
        }

        public static float GetAxisRaw(string axisName)
        {
            return StandIn.HostInput.Axis(axisName);
        }
    }
}
