/*
 * Marker for cover spots; GetCoverPoint skips those with inCover true.
 */
using UnityEngine;

namespace Belderix.AI
{
    public class CoverPoint : MonoBehaviour
    {
        public bool inCover;
    }
}
