/*
 * Lets the user drag a target component, which defaults to this handle's parent, by pressing and
 * moving the mouse over the handle. OnMouseDown brings the target to the front and records where
 * the cursor ray meets the target's plane. Each left-button OnMouseMove projects the cursor onto a
 * camera-facing plane through that point, moves the target by the difference, can clamp it inside
 * the view, and stores the new point. OnMouseUp snaps the target to whole pixels. m_LastPosition
 * carries state between the handlers, so a move depends on a preceding mouse-down.
 */
using UnityEngine;

namespace ColossalFramework.UI
{
	[ExecuteInEditMode]
	[UIComponentMenu("Handle/Drag")]
	public class UIDragHandle : UIComponent
	{
		[SerializeField]
		protected bool m_ConstrainToScreen = true;

		[SerializeField]
		protected UIComponent m_Target;

		private Vector3 m_LastPosition;

		public bool constrainToScreen
		{
			get
			{
				return m_ConstrainToScreen;
			}
			set
			{
				m_ConstrainToScreen = value;
			}
		}

		public UIComponent target
		{
			get
			{
				return m_Target;
			}
			set
			{
				m_Target = value;
			}
		}

		public override void Start()
		{
			base.Start();
			// Falling back to the parent means the later handlers have a target to move whenever a
			// parent exists.
			if (m_Target == null)
			{
				m_Target = parent;
			}
			// A zero-sized handle becomes a 30-unit strip across the top of the target, anchored
			// to stretch with it, or 200 by 25 with no parent.
			if (size.magnitude <= float.Epsilon)
			{
				if (parent != null)
				{
					size = new Vector2(m_Target.width, 30f);
					anchor = (UIAnchorStyle.Top | UIAnchorStyle.Left | UIAnchorStyle.Right);
					relativePosition = Vector2.zero;
				}
				else
				{
					size = new Vector2(200f, 25f);
				}
			}
		}

		protected internal override void OnMouseDown(UIMouseEventParameter p)
		{
			if (target != null)
			{
				target.BringToFront();
			}
			else
			{
				GetRootContainer().BringToFront();
			}
			p.Use();
			// The cursor's hit point on a plane through the target becomes the origin for the
			// first move's delta.
			Plane plane = new Plane(m_Target.transform.TransformDirection(Vector3.back), m_Target.transform.position);
			Ray ray = p.ray;
			float enter = 0f;
			plane.Raycast(ray, out enter);
			m_LastPosition = ray.origin + ray.direction * enter;
			base.OnMouseDown(p);
		}

		protected internal override void OnMouseMove(UIMouseEventParameter p)
		{
			p.Use();
			if (UIMouseButtonExtensions.IsFlagSet(p.buttons, UIMouseButton.Left))
			{
				Ray ray = p.ray;
				float enter = 0f;
				Vector3 normal = GetUIView().uiCamera.transform.TransformDirection(Vector3.back);
				Plane plane = new Plane(normal, m_LastPosition);
				plane.Raycast(ray, out enter);
				// The cursor is snapped to pixel units, so the target moves by whole-pixel deltas
				// that match the cursor's travel.
				Vector3 cursorPosition = (ray.origin + ray.direction * enter).Quantize(m_Target.PixelsToUnits());
				Vector3 delta = cursorPosition - m_LastPosition;
				Vector3[] corners = GetUIView().GetCorners();
				Vector3 newPosition = (m_Target.transform.position + delta).Quantize(m_Target.PixelsToUnits());
				// The target's edges are taken relative to its transform position and converted to
				// world units, so they compare directly with the view corners.
				Vector3 upperLeft = m_Target.pivot.TransformToUpperLeft(m_Target.size, m_Target.arbitraryPivotOffset);
				Vector3 lowerRight = upperLeft + new Vector3(m_Target.size.x, 0f - m_Target.size.y);
				upperLeft *= m_Target.PixelsToUnits();
				lowerRight *= m_Target.PixelsToUnits();
				// Each clamp puts the offending edge exactly on the view edge. Y grows upward
				// here, so the top edge may not pass corners[0].y and the bottom may not pass
				// corners[2].y.
				if (m_ConstrainToScreen)
				{
					if (newPosition.x + upperLeft.x < corners[0].x)
					{
						newPosition.x = corners[0].x - upperLeft.x;
					}
					if (newPosition.x + lowerRight.x > corners[1].x)
					{
						newPosition.x = corners[1].x - lowerRight.x;
					}
					if (newPosition.y + upperLeft.y > corners[0].y)
					{
						newPosition.y = corners[0].y - upperLeft.y;
					}
					if (newPosition.y + lowerRight.y < corners[2].y)
					{
						newPosition.y = corners[2].y - lowerRight.y;
					}
				}
				m_Target.transform.position = newPosition;
				// The snapped cursor is stored rather than the clamped position, so the next delta
				// still follows the cursor after a clamp.
				m_LastPosition = cursorPosition;
			}
			base.OnMouseMove(p);
		}

		protected internal override void OnMouseUp(UIMouseEventParameter p)
		{
			base.OnMouseUp(p);
			// The drag can leave the target between pixels, so the release snaps it back onto the
			// pixel grid.
			m_Target.MakePixelPerfect();
		}
	}
}
