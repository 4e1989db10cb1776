/*
 * Reports whether a mouse button went down on this frame.
 */
using UnityEngine;

namespace ElleFen;

internal static class Keys
{
    public static bool MouseDown(int button) => Input.GetMouseButtonDown(button);
}
