/*
 * Defines a component type with no members of its own.
 */
using UnityEngine;

namespace TaldaRio.UI
{
    public class UIWidgetPool : MonoBehaviour
    {
    }
}
