// Stand-in for the Unity engine's Camera: real projection maths, orthographic and perspective, between world
// space and screen pixels (origin bottom left). The camera looks along its transform's forward (+z); its pixel
// size is the Screen's. No rendering.
using System;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		Depth = 3,
		Nothing = 4
	}

	public enum TransparencySortMode
	{
		Default,
		Perspective,
		Orthographic
	}

	public class Camera : Behaviour
	{
		public bool orthographic { get; set; }

		/// <summary>Half the view's height in world units (orthographic).</summary>
		public float orthographicSize { get; set; } = 5f;

		/// <summary>Vertical field of view in degrees (perspective).</summary>
		public float fieldOfView { get; set; } = 60f;

		public float nearClipPlane { get; set; } = 0.3f;

		public float farClipPlane { get; set; } = 1000f;

		public RenderTexture targetTexture { get; set; }

		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

		public Color backgroundColor { get; set; }

		public int cullingMask { get; set; } = -1;

		public int eventMask { get; set; } = -1;

		public TransparencySortMode transparencySortMode { get; set; }

		public int pixelWidth
		{
			get { return Screen.width; }
		}

		public int pixelHeight
		{
			get { return Screen.height; }
		}

		public float aspect
		{
			get { return (float)pixelWidth / pixelHeight; }
		}

		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera camera in FindObjectsOfType<Camera>())
				{
					if (camera.isActiveAndEnabled && camera.gameObject.tag == "MainCamera")
						return camera;
				}
				return null;
			}
		}

		/// <summary>Half the view's extent at the given depth, in world units.</summary>
		Vector2 HalfExtent(float depth)
		{
			float halfHeight = orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
			return new Vector2(halfHeight * aspect, halfHeight);
		}

		Vector3 ToCamera(Vector3 world)
		{
			return Quaternion.Inverse(transform.rotation) * (world - transform.position);
		}

		Vector3 FromCamera(Vector3 local)
		{
			return transform.rotation * local + transform.position;
		}

		/// <summary>Screen pixels (x, y) and, in z, the distance in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = ToCamera(position);
			Vector2 half = HalfExtent(local.z);
			float nx = half.x != 0f ? local.x / half.x : 0f;
			float ny = half.y != 0f ? local.y / half.y : 0f;
			return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, local.z);
		}

		/// <summary>The world point at the screen pixel (x, y) and the distance z in front of the camera.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfExtent(position.z);
			float nx = position.x / pixelWidth * 2f - 1f;
			float ny = position.y / pixelHeight * 2f - 1f;
			return FromCamera(new Vector3(nx * half.x, ny * half.y, position.z));
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
		}

		/// <summary>A ray from the near plane through the screen pixel, along the camera's forward or the view line.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			if (orthographic)
				return new Ray(near, transform.rotation * Vector3.forward);
			return new Ray(near, near - transform.position);
		}
	}
}
