// Stand-in for the Cloud Shadows FX asset (EntroPi.CloudShadows): keeps its coverage and speed; nothing is drawn.
using UnityEngine;

namespace EntroPi
{
    public class CloudShadows : MonoBehaviour
    {
        public float CoverageModifier;
        public float SpeedMultiplier = 1f;
    }
}
