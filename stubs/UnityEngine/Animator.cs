// Stand-in for the Unity engine's Animator: the settings a packaged object keeps (root motion, update and culling
// modes); no animation runs.
namespace UnityEngine
{
	public enum AnimatorUpdateMode
	{
		Normal,
		AnimatePhysics,
		UnscaledTime
	}

	public enum AnimatorCullingMode
	{
		AlwaysAnimate,
		CullUpdateTransforms,
		CullCompletely
	}

	public class Animator : Behaviour
	{
		public bool applyRootMotion { get; set; }

		public AnimatorUpdateMode updateMode { get; set; }

		public AnimatorCullingMode cullingMode { get; set; }
	}
}
