/*
 * Declares the delegate signatures for component events and the parameter objects passed to them.
 * Every parameter class extends UIEventParameter, which holds the source and a used flag that only
 * Use can set. Mouse, key and focus parameters are fixed once built, because their properties have
 * private setters. Drag parameters leave state, data and target publicly writable, so a handler
 * changes the same object it was given.
 */
using UnityEngine;

namespace ColossalFramework.UI
{
	public delegate void PropertyChangedEventHandler<T>(UIComponent component, T value);

	public delegate void MouseEventHandler(UIComponent component, UIMouseEventParameter eventParam);

	public delegate void KeyPressHandler(UIComponent component, UIKeyEventParameter eventParam);

	public delegate void FocusEventHandler(UIComponent component, UIFocusEventParameter eventParam);

	public delegate void DragEventHandler(UIComponent component, UIDragEventParameter eventParam);

	public delegate void ChildComponentEventHandler(UIComponent container, UIComponent child);

	/// <summary>
	/// Base of the event parameters: the component the event started at and whether a handler used it.
	/// </summary>
	public class UIEventParameter
	{
		public UIEventParameter(UIComponent source)
		{
			this.source = source;
		}

		/// <summary>
		/// The setter is internal, so code in this assembly can re-point the source after
		/// construction, while handlers can only read it.
		/// </summary>
		public UIComponent source { get; internal set; }

		/// <summary>
		/// The flag starts false and only Use sets it, and nothing resets it, so an instance stays
		/// used once any handler has called Use.
		/// </summary>
		public bool used { get; private set; }

		public void Use()
		{
			used = true;
		}
	}

	public class UIMouseEventParameter : UIEventParameter
	{
		/// <summary>
		/// Buttons, clicks, ray, position and both deltas keep their default values here: no
		/// buttons, 0 clicks and zero vectors.
		/// </summary>
		public UIMouseEventParameter(UIComponent source) : base(source)
		{
		}

		/// <summary>
		/// Only the ray and position are set, so buttons, clicks and the deltas stay at their
		/// defaults.
		/// </summary>
		public UIMouseEventParameter(UIComponent source, Ray ray, Vector2 position) : base(source)
		{
			this.ray = ray;
			this.position = position;
		}

		public UIMouseEventParameter(UIComponent source, UIMouseButton buttons, int clicks, Ray ray, Vector2 position, Vector2 moveDelta, float wheelDelta) : base(source)
		{
			this.buttons = buttons;
			this.clicks = clicks;
			this.ray = ray;
			this.position = position;
			this.moveDelta = moveDelta;
			this.wheelDelta = wheelDelta;
		}

		public UIMouseButton buttons { get; private set; }

		public int clicks { get; private set; }

		public Ray ray { get; private set; }

		/// <summary>The mouse position in screen pixels.</summary>
		public Vector2 position { get; private set; }

		public Vector2 moveDelta { get; private set; }

		public float wheelDelta { get; private set; }
	}

	public class UIKeyEventParameter : UIEventParameter
	{
		public UIKeyEventParameter(UIComponent source, KeyCode keycode, char character, bool shift, bool capsLock, bool control) : base(source)
		{
			this.keycode = keycode;
			this.character = character;
			this.shift = shift;
			this.capsLock = capsLock;
			this.control = control;
		}

		public KeyCode keycode { get; private set; }

		public char character { get; private set; }

		public bool shift { get; private set; }

		public bool capsLock { get; private set; }

		public bool control { get; private set; }
	}

	public class UIFocusEventParameter : UIEventParameter
	{
		/// <summary>
		/// The source is gotFocus, so source and gotFocus always name the same component.
		/// </summary>
		public UIFocusEventParameter(UIComponent gotFocus, UIComponent lostFocus) : base(gotFocus)
		{
			this.gotFocus = gotFocus;
			this.lostFocus = lostFocus;
		}

		public UIComponent gotFocus { get; private set; }

		public UIComponent lostFocus { get; private set; }
	}

	/// <summary>
	/// A drag starts with state None; a handler of OnDragStart sets state Dragging and the data to carry.
	/// </summary>
	public class UIDragEventParameter : UIEventParameter
	{
		/// <summary>
		/// State, data, position and target keep their defaults: the enum's zero member, null, the
		/// zero vector and null.
		/// </summary>
		public UIDragEventParameter(UIComponent source) : base(source)
		{
		}

		public UIDragEventParameter(UIComponent source, UIDragDropState state, object data, Vector2 position) : base(source)
		{
			this.state = state;
			this.data = data;
			this.position = position;
		}

		/// <summary>
		/// Chains to the four-argument constructor first, so state, data and position are set
		/// before target.
		/// </summary>
		public UIDragEventParameter(UIComponent source, UIDragDropState state, object data, Vector2 position, UIComponent target) : this(source, state, data, position)
		{
			this.target = target;
		}

		/// <summary>
		/// A public setter, so a handler can write the state directly; Cancel is just a shortcut
		/// for one value.
		/// </summary>
		public UIDragDropState state { get; set; }

		public object data { get; set; }

		/// <summary>
		/// Unlike state, data and target, the position cannot be changed after construction.
		/// </summary>
		public Vector2 position { get; private set; }

		/// <summary>The component the drag ended on.</summary>
		public UIComponent target { get; set; }

		/// <summary>The drop is refused; the drag ends as cancelled.</summary>
		public void Cancel()
		{
			// Cancel does not call Use, so the used flag stays as it was.
			state = UIDragDropState.Cancelled;
		}
	}
}
