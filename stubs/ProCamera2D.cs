// Stand-in for the ProCamera2D plug-in's shake (Com.LuisPedroFonseca.ProCamera2D): a plain stand-in
// that keeps whether the camera is shaking; there is no camera to move.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class ProCamera2DShake : MonoBehaviour
    {
        public bool IsShaking { get; private set; }

        public void Shake(int presetIndex)
        {
            IsShaking = true;
        }

        public void StopShaking()
        {
            IsShaking = false;
        }
    }
}
