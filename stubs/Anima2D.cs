// Stand-in for the Anima2D plugin: a sprite mesh and the component that shows one; nothing is drawn.
using UnityEngine;

namespace Anima2D
{
	public class SpriteMesh : ScriptableObject { }

	public class SpriteMeshInstance : Behaviour
	{
		public SpriteMesh spriteMesh { get; set; }
	}
}
