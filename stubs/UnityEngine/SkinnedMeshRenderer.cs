// Stand-in for the Unity engine's SkinnedMeshRenderer: a renderer that keeps its own mesh. Nothing is drawn.
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
	}
}
