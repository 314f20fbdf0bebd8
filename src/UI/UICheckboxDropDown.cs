/*
 * Implements a drop-down whose popup lists items with a checkbox each. The state lives in three
 * parallel arrays (item text, checked flags, user data) indexed by item position. A click on the
 * trigger button opens the popup. The popup is built fresh under the root container, with one
 * UICheckBox per item, and each box carries its index. Toggling a box writes back through
 * OnCheckedChangedInternal and raises eventCheckedChanged. The popup and its cloned scrollbar are
 * torn down on a click outside, on loss of focus, on disable or destroy, or when one of several
 * appearance setters runs, so the next open rebuilds them with current settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ColossalFramework;
using ColossalFramework.UI;
using UnityEngine;

namespace ColossalFramework.UI
{
	[ExecuteInEditMode, UIComponentMenu("Checkbox Drop Down")]
	public class UICheckboxDropDown : UIInteractiveComponent
	{
		/// <summary>
		/// Automatic places the list below unless its bottom would fall past the parent's bottom
		/// edge or off the bottom of the screen (see CalculatePopupPosition).
		/// </summary>
		public enum PopupListPosition
		{
			Below,
			Above,
			Automatic
		}

		/// <summary>
		/// Handlers get the popup panel and an overridden flag by reference; this class starts the
		/// flag at false and never reads it back after the call.
		/// </summary>
		public delegate void PopupEventHandler(UICheckboxDropDown checkboxdropdown, UIScrollablePanel popup, ref bool overridden);

		public delegate void AfterPopupClosedHandler(UICheckboxDropDown checkboxdropdown);

		[SerializeField]
		protected UIComponent m_TriggerButton;

		[SerializeField]
		protected bool[] m_Checked = new bool[0];

		[SerializeField]
		protected object[] m_ItemUserData = new object[0];

		[SerializeField]
		protected int m_ListHeight = 200;

		[SerializeField]
		protected int m_ItemHeight = 25;

		[SerializeField]
		protected string m_CheckedSprite;

		[SerializeField]
		protected string m_UncheckedSprite;

		[SerializeField]
		protected string m_ItemHighlight = "";

		[SerializeField]
		protected string m_ItemHover = "";

		[SerializeField]
		protected string m_ListBackground = "";

		[SerializeField]
		protected Vector2 m_ListOffset = Vector2.zero;

		[SerializeField]
		protected RectOffset m_TextFieldPadding;

		[SerializeField]
		protected RectOffset m_ItemPadding;

		[SerializeField]
		protected UICheckboxDropDown.PopupListPosition m_ListPosition;

		[SerializeField]
		protected int m_ListWidth;

		[SerializeField]
		protected bool m_AutoListWidth;

		[SerializeField]
		protected string[] m_Items = new string[0];

		[SerializeField]
		protected Color32 m_PopupTextColor = Color.white;

		[SerializeField]
		protected Color32 m_PopupColor = Color.black;

		[SerializeField]
		protected RectOffset m_ListPadding;

		[SerializeField]
		protected UIScrollbar m_ListScrollbar;

		[SerializeField]
		protected bool m_ClampListToScreen;

		/// <summary>
		/// Keeps OnTriggerClick from being subscribed twice; LateUpdate keeps retrying the attach
		/// while this is false.
		/// </summary>
		private bool m_EventsAttached;

		/// <summary>
		/// Non-null exactly while a popup is open; OpenPopup and ClosePopup test it to stay
		/// idempotent.
		/// </summary>
		private UIScrollablePanel m_Popup;

		private UIScrollbar m_ActiveScrollbar;

		public bool clampListToScreen
		{
			get
			{
				return this.m_ClampListToScreen;
			}
			set
			{
				this.m_ClampListToScreen = value;
			}
		}

		public UIScrollbar listScrollbar
		{
			get
			{
				return this.m_ListScrollbar;
			}
			set
			{
				if (value != this.m_ListScrollbar)
				{
					this.m_ListScrollbar = value;
					this.Invalidate();
				}
			}
		}

		public Vector2 listOffset
		{
			get
			{
				return this.m_ListOffset;
			}
			set
			{
				// Moves shorter than one unit are ignored; for example (0,0) to (0.5,0.5) is about
				// 0.71 apart, so the old offset stays.
				if (Vector2.Distance(this.m_ListOffset, value) > 1f)
				{
					this.m_ListOffset = value;
					this.Invalidate();
				}
			}
		}

		public string listBackground
		{
			get
			{
				return this.m_ListBackground;
			}
			set
			{
				if (value != this.m_ListBackground)
				{
					// Closing the popup forces the next open to rebuild it with the new
					// background.
					this.ClosePopup();
					this.m_ListBackground = value;
					this.Invalidate();
				}
			}
		}

		public string itemHover
		{
			get
			{
				return this.m_ItemHover;
			}
			set
			{
				if (value != this.m_ItemHover)
				{
					this.m_ItemHover = value;
					this.Invalidate();
				}
			}
		}

		public string itemHighlight
		{
			get
			{
				return this.m_ItemHighlight;
			}
			set
			{
				if (value != this.m_ItemHighlight)
				{
					this.ClosePopup();
					this.m_ItemHighlight = value;
					this.Invalidate();
				}
			}
		}

		public object GetItemUserData(int i)
		{
			// An out-of-range index yields a boxed false rather than null, so callers cannot tell
			// it apart from stored false data.
			if (i >= 0 && i < this.m_ItemUserData.Length)
			{
				return this.m_ItemUserData[i];
			}
			return false;
		}

		public bool GetChecked(int i)
		{
			// Any out-of-range index, including the -1 that GetIndex returns for unknown text,
			// reads as unchecked.
			return i >= 0 && i < this.m_Checked.Length && this.m_Checked[i];
		}

		public int GetIndex(string item)
		{
			for (int i = 0; i < this.m_Items.Length; i++)
			{
				// Returns the first match, so with duplicate texts only the earliest is reachable
				// by name.
				if (this.m_Items[i].Equals(item))
				{
					return i;
				}
			}
			return -1;
		}

		public bool GetChecked(string item)
		{
			return this.GetChecked(this.GetIndex(item));
		}

		public void SetItemUserData(int i, object userData)
		{
			if (i >= 0 && i < this.m_ItemUserData.Length)
			{
				this.m_ItemUserData[i] = userData;
			}
		}

		public void SetChecked(int i, bool ischecked)
		{
			// Indexes outside the array, such as -1 for an unknown name, are ignored without
			// raising events.
			if (i >= 0 && i < this.m_Checked.Length)
			{
				this.m_Checked[i] = ischecked;
				this.OnCheckedChanged(i);
				this.Invalidate();
			}
		}

		public void SetChecked(string item, bool ischecked)
		{
			this.SetChecked(this.GetIndex(item), ischecked);
		}

		public void SetChecked(bool[] isChecked)
		{
			// The caller's array is kept by reference, not copied; a length mismatch is ignored,
			// and no eventCheckedChanged is raised.
			if (this.m_Checked.Length == isChecked.Length)
			{
				this.m_Checked = isChecked;
				this.Invalidate();
			}
		}

		public string uncheckedSprite
		{
			get
			{
				// A null sprite name reads as an empty string.
				if (this.m_UncheckedSprite == null)
				{
					return "";
				}
				return this.m_UncheckedSprite;
			}
			set
			{
				if (this.m_UncheckedSprite == null || !this.m_UncheckedSprite.Equals(value))
				{
					this.m_UncheckedSprite = value;
				}
				// Invalidate runs even when the value did not change.
				this.Invalidate();
			}
		}

		public string checkedSprite
		{
			get
			{
				if (this.m_CheckedSprite == null)
				{
					return "";
				}
				return this.m_CheckedSprite;
			}
			set
			{
				if (this.m_CheckedSprite == null || !this.m_CheckedSprite.Equals(value))
				{
					this.m_CheckedSprite = value;
				}
				this.Invalidate();
			}
		}

		public RectOffset textFieldPadding
		{
			get
			{
				if (this.m_TextFieldPadding == null)
				{
					this.m_TextFieldPadding = new RectOffset();
				}
				return this.m_TextFieldPadding;
			}
			set
			{
				// Padding is constrained before the comparison, so a value that only differs
				// before constraining causes no Invalidate.
				value = RectExtensions.ConstrainPadding(value);
				if (!object.Equals(value, this.m_TextFieldPadding))
				{
					this.m_TextFieldPadding = value;
					this.Invalidate();
				}
			}
		}

		public RectOffset itemPadding
		{
			get
			{
				if (this.m_ItemPadding == null)
				{
					this.m_ItemPadding = new RectOffset();
				}
				return this.m_ItemPadding;
			}
			set
			{
				value = RectExtensions.ConstrainPadding(value);
				if (!object.Equals(value, this.m_ItemPadding))
				{
					this.m_ItemPadding = value;
					this.Invalidate();
				}
			}
		}

		public Color32 popupTextColor
		{
			get
			{
				return this.m_PopupTextColor;
			}
			set
			{
				// There is no change check, so any assignment closes an open popup.
				this.ClosePopup();
				this.m_PopupTextColor = value;
				this.Invalidate();
			}
		}

		public Color32 popupColor
		{
			get
			{
				return this.m_PopupColor;
			}
			set
			{
				this.ClosePopup();
				this.m_PopupColor = value;
				this.Invalidate();
			}
		}

		public int itemHeight
		{
			get
			{
				return this.m_ItemHeight;
			}
			set
			{
				// Heights below 1 are clamped; 0 or -5 both become 1.
				value = Mathf.Max(1, value);
				if (value != this.m_ItemHeight)
				{
					this.ClosePopup();
					this.m_ItemHeight = value;
					this.Invalidate();
				}
			}
		}

		public string[] items
		{
			get
			{
				// A null items array resets all three parallel arrays together so their lengths
				// stay equal.
				if (this.m_Items == null)
				{
					this.m_Items = new string[0];
					this.m_Checked = new bool[0];
					this.m_ItemUserData = new object[0];
				}
				return this.m_Items;
			}
			set
			{
				this.ClosePopup();
				if (value == null)
				{
					value = new string[0];
				}
				this.m_Items = value;
				// Same-length assignment keeps the previous check states and user data by
				// position; a new length starts everything unchecked and null.
				if (this.m_Checked.Length != this.m_Items.Length)
				{
					this.m_Checked = new bool[this.m_Items.Length];
				}
				if (this.m_ItemUserData.Length != this.m_Items.Length)
				{
					this.m_ItemUserData = new object[this.m_Items.Length];
				}
				this.Invalidate();
			}
		}

		public RectOffset listPadding
		{
			get
			{
				if (this.m_ListPadding == null)
				{
					this.m_ListPadding = new RectOffset();
				}
				return this.m_ListPadding;
			}
			set
			{
				value = RectExtensions.ConstrainPadding(value);
				if (!object.Equals(value, this.m_ListPadding))
				{
					this.m_ListPadding = value;
					this.Invalidate();
				}
			}
		}

		public UICheckboxDropDown.PopupListPosition listPosition
		{
			get
			{
				return this.m_ListPosition;
			}
			set
			{
				if (value != this.m_ListPosition)
				{
					this.ClosePopup();
					this.m_ListPosition = value;
					this.Invalidate();
				}
			}
		}

		public bool autoListWidth
		{
			get
			{
				return this.m_AutoListWidth;
			}
			set
			{
				this.m_AutoListWidth = value;
			}
		}

		public int listWidth
		{
			get
			{
				return this.m_ListWidth;
			}
			set
			{
				this.m_ListWidth = value;
			}
		}

		public int listHeight
		{
			get
			{
				return this.m_ListHeight;
			}
			set
			{
				this.m_ListHeight = value;
				this.Invalidate();
			}
		}

		public UIComponent triggerButton
		{
			get
			{
				return this.m_TriggerButton;
			}
			set
			{
				if (value != this.m_TriggerButton)
				{
					// Unsubscribing from the old button first means its clicks stop opening the
					// popup.
					this.DetachChildEvents();
					this.m_TriggerButton = value;
					this.AttachChildEvents();
					this.Invalidate();
				}
			}
		}

		public event UICheckboxDropDown.PopupEventHandler eventDropdownOpen;

		public event UICheckboxDropDown.PopupEventHandler eventDropdownClose;

		public event PropertyChangedEventHandler<int> eventCheckedChanged;

		public event UICheckboxDropDown.AfterPopupClosedHandler eventAfterDropdownClose;

		protected internal virtual void OnCheckedChanged(int i)
		{
			if (this.eventCheckedChanged != null)
			{
				this.eventCheckedChanged(this, i);
			}
			// After the event, the index is passed upward through InvokeUpward under the name
			// OnSelectedIndexChanged.
			this.InvokeUpward("OnSelectedIndexChanged", new object[]
			{
				i
			});
		}

		protected internal virtual void OnCheckedChangedInternal(UIComponent c, bool isChecked)
		{
			// objectUserData holds the boxed item index set in OpenPopup; components without it
			// are ignored.
			if (c.objectUserData != null)
			{
				int index = (int)c.objectUserData;
				// Writes the array directly rather than through SetChecked, so no Invalidate
				// follows the toggle.
				this.m_Checked[index] = isChecked;
				this.OnCheckedChanged(index);
			}
		}

		protected internal override void OnMouseWheel(UIMouseEventParameter p)
		{
			base.OnMouseWheel(p);
		}

		public override void OnEnable()
		{
			base.OnEnable();
			// In play mode a missing or invalid font is replaced by the view's default font.
			bool hasValidFont = this.font != null && this.font.isValid;
			if (Application.isPlaying && !hasValidFont)
			{
				this.font = this.GetUIView().defaultFont;
			}
		}

		public override void OnDisable()
		{
			base.OnDisable();
			// Closing here keeps the popup, which lives on the root container, from outliving the
			// disabled drop-down.
			this.ClosePopup();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			this.ClosePopup();
			this.DetachChildEvents();
		}

		public override void Update()
		{
			base.Update();
			// Handles the case of a left click outside the popup, once per frame.
			this.CheckForPopupClose();
		}

		public override void LateUpdate()
		{
			base.LateUpdate();
			// In edit mode no click events are attached and no focus-based closing happens.
			if (!Application.isPlaying)
			{
				return;
			}
			if (!this.m_EventsAttached)
			{
				this.AttachChildEvents();
			}
			// The same focus test as PopupLostFocus, repeated every frame while a popup is open.
			if (this.m_Popup != null && !this.m_Popup.containsFocus && (this.m_ActiveScrollbar == null || !this.m_ActiveScrollbar.containsFocus))
			{
				this.ClosePopup();
			}
		}

		private void CheckForPopupClose()
		{
			if (this.m_Popup == null)
			{
				return;
			}
			// Acts only in the frame the left button goes down, not while it is held.
			if (!Input.GetMouseButtonDown(0))
			{
				return;
			}
			Camera camera = this.GetCamera();
			Ray ray = camera.ScreenPointToRay(Input.mousePosition);
			// A click on the popup or on its scrollbar keeps it open; a click anywhere else closes
			// it.
			if (this.m_Popup.Raycast(ray))
			{
				return;
			}
			if (this.m_ActiveScrollbar != null && this.m_ActiveScrollbar.Raycast(ray))
			{
				return;
			}
			this.ClosePopup();
		}

		private void AttachChildEvents()
		{
			if (this.triggerButton != null && !this.m_EventsAttached)
			{
				this.m_EventsAttached = true;
				this.triggerButton.eventClick += new MouseEventHandler(this.OnTriggerClick);
			}
		}

		private void DetachChildEvents()
		{
			if (this.triggerButton != null && this.m_EventsAttached)
			{
				this.triggerButton.eventClick -= new MouseEventHandler(this.OnTriggerClick);
				this.m_EventsAttached = false;
			}
		}

		private void OnTriggerClick(UIComponent child, UIMouseEventParameter mouseEvent)
		{
			this.OpenPopup();
		}

		public void AddItem(string item, bool isChecked)
		{
			this.AddItem(item, isChecked, null);
		}

		public void AddItem(string item, bool isChecked, object userData)
		{
			// All three arrays grow by one; the new user-data array is sized from m_Checked, which
			// relies on the parallel lengths being equal.
			string[] newItems = new string[this.items.Length + 1];
			bool[] newChecked = new bool[this.m_Checked.Length + 1];
			object[] newUserData = new object[this.m_Checked.Length + 1];
			Array.Copy(this.items, newItems, this.items.Length);
			newItems[this.items.Length] = item;
			Array.Copy(this.m_Checked, newChecked, this.m_Checked.Length);
			newChecked[this.m_Checked.Length] = isChecked;
			Array.Copy(this.m_ItemUserData, newUserData, this.m_ItemUserData.Length);
			newUserData[this.m_ItemUserData.Length] = userData;
			// The items setter closes the popup and, because the lengths differ, swaps in blank
			// check and user-data arrays; the two assignments below must come after it to put the
			// copies back.
			this.items = newItems;
			this.m_Checked = newChecked;
			this.m_ItemUserData = newUserData;
		}

		public void Clear()
		{
			// Goes through the setter so an open popup is closed first.
			this.items = new string[0];
			this.m_Checked = new bool[0];
			this.m_ItemUserData = new object[0];
		}

		private Vector3 CalculatePopupPosition(int height)
		{
			// ratio turns pixel sizes into world units; the positions below are worked in world
			// space.
			float ratio = this.PixelsToUnits();
			Vector3 upperLeft = this.pivot.TransformToUpperLeft(this.size, this.arbitraryPivotOffset);
			Vector3 origin = base.transform.position + upperLeft * ratio;
			Vector3 scaledDirection = this.GetScaledDirection(Vector3.down);
			Vector3 offset = this.TransformOffset(this.listOffset) * ratio;
			// Below puts the popup's top at the component's bottom edge; above shifts it up by the
			// popup's own height so the popup ends at the component's top. Both include the list
			// offset.
			Vector3 belowPosition = origin + offset + scaledDirection * this.size.y * ratio;
			Vector3 abovePosition = origin + offset - scaledDirection * this.m_Popup.size.y * ratio;
			if (this.listPosition == UICheckboxDropDown.PopupListPosition.Above)
			{
				return abovePosition;
			}
			if (this.listPosition == UICheckboxDropDown.PopupListPosition.Below)
			{
				return belowPosition;
			}
			// Automatic mode compares in pixel space along the scaled down direction: the parent's
			// bottom edge against where the popup's bottom would sit if placed below.
			Vector3 parentUpperLeft = this.m_Popup.transform.parent.position / ratio + this.m_Popup.parent.pivot.TransformToUpperLeft(this.size, this.arbitraryPivotOffset);
			Vector3 parentBottom = parentUpperLeft + scaledDirection * this.parent.size.y;
			Vector3 popupBottom = belowPosition / ratio + scaledDirection * this.m_Popup.size.y;
			// A smaller y means further down, so a popup reaching past the parent's bottom goes
			// above.
			if (popupBottom.y < parentBottom.y)
			{
				return abovePosition;
			}
			// A bottom that projects to screen y of 0 or less would leave the screen, so the popup
			// goes above instead.
			if (this.GetCamera().WorldToScreenPoint(popupBottom * ratio).y <= 0f)
			{
				return abovePosition;
			}
			return belowPosition;
		}

		private Vector2 CalculatePopupSize()
		{
			// Returns the open popup's size, or zero while closed.
			if (this.m_Popup != null)
			{
				return this.m_Popup.size;
			}
			return new Vector2(0f, 0f);
		}

		public float CalculatePopupWidth(int height)
		{
			if (this.m_Popup != null)
			{
				return this.m_Popup.size.x;
			}
			return 0f;
		}

		private bool OpenPopup()
		{
			// Returns false, with no side effects, when a popup is already open or there are no
			// items.
			if (this.m_Popup != null || this.items.Length == 0)
			{
				return false;
			}
			UIComponent rootContainer = this.GetRootContainer();
			// The popup is parented to the root container rather than to this component, so it can
			// sit over other UI and is placed in world space below.
			this.m_Popup = rootContainer.AddUIComponent<UIScrollablePanel>();
			this.m_Popup.size = new Vector2(this.width, (float)this.itemHeight);
			this.m_Popup.anchor = (UIAnchorStyle.Top | UIAnchorStyle.Left);
			this.m_Popup.builtinKeyNavigation = this.builtinKeyNavigation;
			this.m_Popup.scrollWheelDirection = UIOrientation.Vertical;
			this.m_Popup.name = base.cachedName + " - CheckboxDropdown List";
			// DontSave keeps the temporary popup out of saved scenes.
			this.m_Popup.gameObject.hideFlags = HideFlags.DontSave;
			this.m_Popup.atlas = this.atlas;
			this.m_Popup.backgroundSprite = this.listBackground;
			this.m_Popup.anchor = UIAnchorStyle.None;
			this.m_Popup.pivot = UIPivotPoint.TopLeft;
			this.m_Popup.autoLayout = true;
			this.m_Popup.autoLayoutDirection = LayoutDirection.Vertical;
			this.m_Popup.scrollPadding = this.listPadding;
			this.m_Popup.autoLayoutPadding = this.itemPadding;
			this.m_Popup.color = this.popupColor;
			this.m_Popup.clipChildren = true;
			// The largest zOrder puts the popup above its siblings.
			this.m_Popup.zOrder = int.MaxValue;
			float maxItemWidth = 0f;
			for (int i = 0; i < this.items.Length; i++)
			{
				UICheckBox checkBox = this.m_Popup.AddUIComponent<UICheckBox>();
				checkBox.anchor = (UIAnchorStyle.Top | UIAnchorStyle.Left | UIAnchorStyle.Right);
				// Each row spans the drop-down width minus the list and item horizontal paddings.
				checkBox.size = new Vector2((float)this.width - (float)this.listPadding.horizontal - (float)this.itemPadding.horizontal, (float)this.itemHeight);
				// The index stored here is what OnCheckedChangedInternal reads back to update
				// m_Checked.
				checkBox.objectUserData = i;
				checkBox.eventCheckChanged += new PropertyChangedEventHandler<bool>(this.OnCheckedChangedInternal);
				checkBox.name = "Box " + i;
				UILabel label = checkBox.AddUIComponent<UILabel>();
				label.anchor = (UIAnchorStyle.Top | UIAnchorStyle.Left | UIAnchorStyle.Right);
				checkBox.label = label;
				label.font = this.font;
				label.text = this.items[i];
				label.textColor = this.popupTextColor;
				label.textScale = this.textScale;
				// The label starts one itemHeight to the right, leaving room for the square
				// checkbox sprite.
				label.relativePosition = new Vector3((float)this.itemHeight, 0f);
				label.padding = this.textFieldPadding;
				label.useDropShadow = this.useDropShadow;
				label.dropShadowColor = this.dropShadowColor;
				label.dropShadowOffset = this.dropShadowOffset;
				label.useGradient = this.useGradient;
				label.bottomColor = this.bottomColor;
				label.useOutline = this.useOutline;
				label.outlineColor = this.outlineColor;
				label.outlineSize = this.outlineSize;
				UISprite uncheckedBox = checkBox.AddUIComponent<UISprite>();
				uncheckedBox.anchor = (UIAnchorStyle.Top | UIAnchorStyle.Left);
				uncheckedBox.atlas = this.atlas;
				uncheckedBox.spriteName = this.uncheckedSprite;
				uncheckedBox.size = new Vector2((float)this.itemHeight, (float)this.itemHeight);
				uncheckedBox.relativePosition = new Vector3(0f, 0f, 0f);
				// The checked sprite is a child of the unchecked one at the same spot and size,
				// and it is handed to the checkbox as checkedBoxObject.
				UISprite checkedBox = uncheckedBox.AddUIComponent<UISprite>();
				checkedBox.anchor = (UIAnchorStyle.Top | UIAnchorStyle.Left);
				checkedBox.atlas = this.atlas;
				checkedBox.spriteName = this.checkedSprite;
				checkedBox.size = new Vector2((float)this.itemHeight, (float)this.itemHeight);
				checkedBox.relativePosition = new Vector3(0f, 0f, 0f);
				checkBox.checkedBoxObject = checkedBox;
				checkBox.isChecked = this.m_Checked[i];
				// The widest sprite-plus-label row sets the popup's width later.
				maxItemWidth = Mathf.Max(maxItemWidth, uncheckedBox.width + label.width);
				UISprite hoversprite = checkBox.AddUIComponent<UISprite>();
				hoversprite.relativePosition = new Vector3(0f, 0f, 0f);
				hoversprite.FitTo(checkBox);
				hoversprite.atlas = this.atlas;
				hoversprite.spriteName = this.itemHover;
				// The hover highlight starts hidden; the mouse enter and leave handlers below show
				// and hide it.
				hoversprite.opacity = 0f;
				hoversprite.zOrder = 0;
				checkBox.eventMouseEnter += delegate(UIComponent c, UIMouseEventParameter p)
				{
					hoversprite.opacity = 1f;
				};
				checkBox.eventMouseLeave += delegate(UIComponent c, UIMouseEventParameter p)
				{
					hoversprite.opacity = 0f;
				};
			}
			// Width example: maxItemWidth 150, list padding 10 and text padding 4 give 164, which
			// a 200-pixel drop-down raises to 200. Height example: 12 rows of 25 fit to about 300
			// and are capped to a listHeight of 200.
			this.m_Popup.FitChildren(new Vector2((float)this.listPadding.horizontal, (float)this.listPadding.vertical));
			this.m_Popup.width = maxItemWidth + (float)this.listPadding.horizontal + (float)this.textFieldPadding.horizontal;
			if (this.m_Popup.width < (float)this.width)
			{
				this.m_Popup.width = (float)this.width;
			}
			this.m_Popup.height = Mathf.Min(this.m_Popup.height, (float)this.listHeight);
			Vector3 position = this.CalculatePopupPosition((int)this.m_Popup.size.y);
			this.m_Popup.transform.position = position;
			this.m_Popup.transform.rotation = base.transform.rotation;
			// Height reaching listHeight means the list was capped, so a scrollbar clone is
			// attached beside the popup. The popup is widened by the scrollbar's width, and the
			// scrollbar sits at its right edge.
			if (this.m_Popup.size.y >= (float)this.listHeight && this.listScrollbar != null)
			{
				GameObject scrollbarObject = UnityEngine.Object.Instantiate<GameObject>(this.listScrollbar.gameObject);
				rootContainer.AttachUIComponent(scrollbarObject);
				this.m_ActiveScrollbar = scrollbarObject.GetComponent<UIScrollbar>();
				this.m_ActiveScrollbar.canFocus = false;
				this.m_Popup.width += this.m_ActiveScrollbar.width;
				this.m_Popup.verticalScrollbar = this.m_ActiveScrollbar;
				this.m_ActiveScrollbar.height = this.m_Popup.height;
				this.m_ActiveScrollbar.relativePosition = this.m_Popup.relativePosition + new Vector3(this.m_Popup.width - this.m_ActiveScrollbar.width, 0f);
				// Keeps the scrollbar as tall as the popup if the popup is resized later.
				this.m_Popup.eventSizeChanged += delegate(UIComponent component, Vector2 size)
				{
					this.m_ActiveScrollbar.height = component.height;
				};
			}
			if (this.clampListToScreen)
			{
				Vector3 relativePosition = this.m_Popup.relativePosition;
				this.m_Popup.ClampToScreen();
				// When clamping moved the popup, the scrollbar is shifted by the same delta so it
				// stays aligned.
				if (relativePosition != this.m_Popup.relativePosition && this.m_ActiveScrollbar != null)
				{
					this.m_ActiveScrollbar.relativePosition += this.m_Popup.relativePosition - relativePosition;
				}
			}
			// The popup takes focus, so a later focus loss can close it through PopupLostFocus.
			this.m_Popup.eventLeaveFocus += new FocusEventHandler(this.PopupLostFocus);
			this.m_Popup.Focus();
			if (this.eventDropdownOpen != null)
			{
				// The overridden flag is created for the handlers but has no effect here.
				bool overridden = false;
				this.eventDropdownOpen(this, this.m_Popup, ref overridden);
			}
			// The popup is also sent through Invoke under the name OnDropdownOpen.
			this.Invoke("OnDropdownOpen", new object[]
			{
				this.m_Popup
			});
			return true;
		}

		public void ClosePopup()
		{
			if (this.m_Popup == null)
			{
				return;
			}
			this.m_Popup.eventLeaveFocus -= new FocusEventHandler(this.PopupLostFocus);
			UIComponent rootContainer = this.GetRootContainer();
			// Check handlers are removed before destruction so torn-down boxes cannot write into
			// m_Checked.
			UICheckBox[] checkBoxes = this.m_Popup.GetComponentsInChildren<UICheckBox>();
			for (int i = 0; i < checkBoxes.Length; i++)
			{
				if (checkBoxes[i] != null)
				{
					checkBoxes[i].eventCheckChanged -= new PropertyChangedEventHandler<bool>(this.OnCheckedChangedInternal);
					UnityEngine.Object.Destroy(checkBoxes[i].gameObject);
				}
			}
			UILabel[] labels = this.m_Popup.GetComponentsInChildren<UILabel>();
			for (int j = 0; j < labels.Length; j++)
			{
				UnityEngine.Object.Destroy(labels[j].gameObject);
			}
			UISprite[] sprites = this.m_Popup.GetComponentsInChildren<UISprite>();
			for (int k = 0; k < sprites.Length; k++)
			{
				// Unity defers Destroy to the end of the frame, so objects already queued are
				// still found by these searches.
				UISprite childSprite = sprites[k].GetComponentInChildren<UISprite>();
				if (childSprite != null)
				{
					UnityEngine.Object.Destroy(childSprite.gameObject);
				}
				UnityEngine.Object.Destroy(sprites[k].gameObject);
			}
			// Close handlers run after the children are queued for destruction but while the popup
			// object is still present.
			if (this.eventDropdownClose != null)
			{
				bool overridden = false;
				this.eventDropdownClose(this, this.m_Popup, ref overridden);
			}
			if (this.m_ActiveScrollbar != null)
			{
				rootContainer.RemoveUIComponent(this.m_ActiveScrollbar);
				UnityEngine.Object.Destroy(this.m_ActiveScrollbar.gameObject);
			}
			rootContainer.RemoveUIComponent(this.m_Popup);
			UnityEngine.Object.Destroy(this.m_Popup.gameObject);
			// Clearing both references lets OpenPopup build a new popup; eventAfterDropdownClose
			// then fires with everything removed.
			this.m_Popup = null;
			this.m_ActiveScrollbar = null;
			if (this.eventAfterDropdownClose != null)
			{
				this.eventAfterDropdownClose(this);
			}
		}

		private void PopupLostFocus(UIComponent component, UIFocusEventParameter p)
		{
			// Closes only when focus has moved outside both the popup and its scrollbar.
			if (this.m_Popup != null && !this.m_Popup.containsFocus && (this.m_ActiveScrollbar == null || !this.m_ActiveScrollbar.containsFocus))
			{
				this.ClosePopup();
			}
		}
	}
}
