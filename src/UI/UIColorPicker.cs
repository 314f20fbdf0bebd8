/*
 * Lets the user pick a color with a hue slider and a saturation/brightness field, where an
 * indicator sprite marks the chosen spot. Awake wires the field's mouse events and the slider's
 * value change to handlers. Each path ends in UpdateSelectedColor, which reads the indicator's
 * center back, turns it into m_Color and raises eventColorUpdated. The indicator's position is
 * therefore the state the color is derived from, so it must be placed before that call. Setting
 * color from code places the indicator from the given color and then recomputes the color from
 * that spot.
 */
namespace ColossalFramework.UI
{
	using ColossalFramework.Math;
	using System;
	using UnityEngine;

	public class UIColorPicker : UICustomControl
	{
		public UISlider m_HueSlider;
		public UITextureSprite m_HSBField;
		public UISprite m_Indicator;
		private Color m_Hue = Color.white;
		private Color m_Color = Color.white;

		public event PropertyChangedEventHandler<Color> eventColorUpdated;

		private void Awake()
		{
			this.m_HSBField.eventMouseDown += new MouseEventHandler(this.OnIndicatorDown);
			this.m_HSBField.eventMouseMove += new MouseEventHandler(this.OnIndicatorMove);
			// The full name is needed because the nested PropertyChangedEventHandler<T> below
			// hides the namespace one, whose handlers also receive the sending component.
			this.m_HueSlider.eventValueChanged += new ColossalFramework.UI.PropertyChangedEventHandler<float>(this.OnHueChanged);
		}

		public Color color
		{
			get
			{
				return this.m_Color;
			}
			set
			{
				// Order matters: UpdateHotSpot reads this.color, so m_Color must be stored first,
				// and UpdateSelectedColor then replaces it with the color found at the indicator's
				// new spot.
				this.hue = HSBColor.GetHue(value);
				this.m_Color = value;
				this.UpdateHotSpot();
				this.UpdateHSBField();
				this.UpdateSelectedColor();
			}
		}

		public Color hue
		{
			get
			{
				return this.m_Hue;
			}
			set
			{
				// object.Equals boxes both colors and compares them by value, so the slider is
				// only touched when the hue really differs.
				if (!object.Equals(value, this.m_Hue))
				{
					this.m_Hue = value;
					if (this.m_HueSlider != null)
					{
						this.m_HueSlider.value = HSBColor.FromColor(value).h;
					}
				}
			}
		}

		private void OnHueChanged(UIComponent comp, float val)
		{
			// The slider value becomes a hue at full saturation, brightness and alpha, which
			// GetColor produces at the field's right edge (t = 1, darkness = 0).
			this.m_Hue = new HSBColor(val, 1f, 1f, 1f).ToColor();
			this.UpdateHSBField();
			this.UpdateSelectedColor();
		}

		private void OnIndicatorDown(UIComponent comp, UIMouseEventParameter p)
		{
			this.UpdateHotSpot(p);
		}

		private void OnIndicatorMove(UIComponent comp, UIMouseEventParameter p)
		{
			// Only a drag with the left button moves the indicator; hovering does nothing.
			if (p.buttons == UIMouseButton.Left)
			{
				this.UpdateHotSpot(p);
			}
		}

		private void UpdateHSBField()
		{
			if (this.m_HSBField.renderMaterial != null)
			{
				// The field's material is tinted with the hue converted by Color.gamma; without a
				// material, nothing is tinted.
				this.m_HSBField.renderMaterial.color = this.m_Hue.gamma;
			}
		}

		private void UpdateHotSpot()
		{
			HSBColor color = HSBColor.FromColor(this.color);
			// Saturation maps to x and brightness to y measured from the top, e.g. s 0.5, b 0.25
			// on a 200x100 field gives (100, 75); half the indicator size is then subtracted so
			// its center lands there.
			Vector2 p = new Vector2(color.s * this.m_HSBField.width, (1f - color.b) * this.m_HSBField.height);
			this.m_Indicator.relativePosition = p - (this.m_Indicator.size * 0.5f);
		}

		private void UpdateHotSpot(UIMouseEventParameter p)
		{
			Vector2 hitPosition;
			// If the ray misses the field, the indicator and the color stay unchanged.
			if (this.m_HSBField.GetHitPosition(p.ray, out hitPosition))
			{
				this.m_Indicator.relativePosition = hitPosition - (this.m_Indicator.size * 0.5f);
				this.UpdateSelectedColor();
			}
		}

		private void UpdateSelectedColor()
		{
			// The indicator's center, the inverse of the offset applied when it was placed, is the
			// point sampled.
			Vector2 picked = ((Vector2) this.m_Indicator.relativePosition) + (this.m_Indicator.size * 0.5f);
			this.m_Color = this.GetColor(picked.x, picked.y, this.m_HSBField.width, this.m_HSBField.height, this.m_Hue);
			if (this.eventColorUpdated != null)
			{
				this.eventColorUpdated(this.m_Color);
			}
		}

		private Color GetColor(float x, float y, float width, float height, Color hue)
		{
			// Example: x 150 of 200 gives t 0.75, and y 25 of 100 gives darkness 0.25, so the
			// result is Lerp(white, hue, 0.75) * 0.75; clamping maps points outside the field to
			// its edges.
			float t = x / width;
			float darkness = y / height;
			t = Mathf.Clamp01(t);
			darkness = Mathf.Clamp01(darkness);
			Color result = Color.Lerp(Color.white, hue, t) * (1f - darkness);
			// Multiplying a Color by a scalar also scales alpha, so alpha is reset to opaque.
			result.a = 1f;
			return result;
		}

		/// <summary>
		/// This and the members below forward to the UIComponent found on the same GameObject.
		/// </summary>
		public Vector2 size
		{
			get
			{
				return base.component.size;
			}
		}

		public UIComponent parent
		{
			get
			{
				return base.component.parent;
			}
		}

		public bool containsFocus
		{
			get
			{
				return base.component.containsFocus;
			}
		}

		public void Focus()
		{
			base.component.Focus();
			base.component.zOrder = int.MaxValue;
		}

		public bool Raycast(Ray ray)
		{
			return base.component.Raycast(ray);
		}

		public delegate void PropertyChangedEventHandler<T>(T value);
	}
}
