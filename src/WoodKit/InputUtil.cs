using UnityEngine;

namespace WoodKit;

internal static class InputUtil
{
    /// <summary>The key went down this frame, read even while the game ignores keys for typing.</summary>
    public static bool RawDown(KeyCode k) => Input.GetKeyDown(k);
}
