// Stand-in for the Standard Assets image effects: the greyscale effect is a flag on the camera; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Grayscale : MonoBehaviour { }
}
