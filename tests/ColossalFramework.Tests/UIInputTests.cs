/*
 * Tests UIInput, which turns mouse, wheel and key input into UI events, by acting as a user in a
 * view. Person builds a ViewScope, adds any given scripts and then UIInput to the view's
 * GameObject, and offers moves, presses, clicks, drags, keys, typing and wheel steps. Each action
 * sets the engine's Input state or queues a GUI event, then runs frames. ScriptedMouse is an input
 * translator that supplies the mouse from test fields when placed beside UIInput. Each test lays
 * out components at fixed pixel positions and checks the event order, focus, hover state and
 * values that result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ColossalFramework.UI;
using UnityEngine;
using Xunit;

namespace ColossalFramework.Tests
{
	/// <summary>
	/// A view (ViewScope) with a UIInput beside it and a person at the mouse and keyboard. Places are the view's
	/// pixels from its upper left corner (y down), which on the 800x600 screen are screen pixels with y flipped;
	/// every action runs a frame of 1/60 s.
	/// </summary>
	public sealed class Person : IDisposable
	{
		public readonly ViewScope scope;
		public readonly UIInput input;

		/// <summary>The scripts go on the view's GameObject before the UIInput.</summary>
		public Person(string tag, params Type[] scripts)
		{
			scope = new ViewScope(tag);
			foreach (Type script in scripts)
				scope.view.gameObject.AddComponent(script);
			input = scope.view.gameObject.AddComponent<UIInput>();
			// the clock past the double-click time of the first click
			Wait(1f);
		}

		public T Add<T>(string name, float x, float y, float width, float height) where T : UIComponent
		{
			T component = scope.Add<T>(name);
			// Position is relative to the parent, y down; the size is in view pixels.
			component.relativePosition = new Vector3(x, y);
			component.size = new Vector2(width, height);
			return component;
		}

		public void Frames(int count = 1)
		{
			scope.Frames(count);
		}

		public void Wait(float seconds)
		{
			// Runs one frame with the chosen delta, so UI timers such as the double-click window
			// and the tooltip delay jump by that much, then restores the old delta.
			float delta = Time.deltaTime;
			Time.deltaTime = seconds;
			PlayerLoop.RunFrame();
			Time.deltaTime = delta;
		}

		public void MoveTo(float x, float y)
		{
			// Input's y counts up from the bottom, so view y 100 on the 600-high screen becomes
			// 500.
			Input.mousePosition = new Vector3(x, Screen.height - y);
			Frames();
		}

		public void MoveTo(UIComponent component)
		{
			// Aims at the centre; absolutePosition is the upper left corner in the same y-down
			// pixels. A button at 110,110 of size 80x30 is aimed at 150,125.
			Vector3 position = component.absolutePosition;
			MoveTo(position.x + component.width / 2, position.y + component.height / 2);
		}

		public void Press()
		{
			// Button 0 is the left button; the frame after setting it sees the press.
			Input.SetMouseButton(0, true);
			Frames();
		}

		public void Release()
		{
			Input.SetMouseButton(0, false);
			Frames();
		}

		/// <summary>A click, then a pause so that the next one is not a double click.</summary>
		public void Click(UIComponent component)
		{
			MoveTo(component);
			Press();
			Release();
			// Tests that press right after a Wait(0.5f) get a single click, so half a second is
			// past the double-click window.
			Wait(0.5f);
		}

		public void Drag(float fromX, float fromY, float toX, float toY)
		{
			// Press, one move, release: the held pointer covers the whole distance in a single
			// frame.
			MoveTo(fromX, fromY);
			Press();
			MoveTo(toX, toY);
			Release();
		}

		/// <summary>A key pressed and released: the GUI events, and the text it types into Input.inputString.</summary>
		public void Key(KeyCode key, EventModifiers modifiers = EventModifiers.None, string typed = "")
		{
			// The first frame carries the key down, the typed text and the KeyDown event; the
			// second carries the key up and the KeyUp event.
			Input.SetKey(key, true);
			Input.inputString = typed;
			PlayerLoop.QueueEvent(new Event { type = EventType.KeyDown, keyCode = key, modifiers = modifiers });
			Frames();
			Input.SetKey(key, false);
			PlayerLoop.QueueEvent(new Event { type = EventType.KeyUp, keyCode = key, modifiers = modifiers });
			Frames();
		}

		public void Type(string text)
		{
			// Sets typed text for one frame and queues no key events, so only text input handling
			// sees it.
			Input.inputString = text;
			Frames();
		}

		public void Wheel(float delta)
		{
			// Sets the scroll axis for one frame.
			Input.SetAxis("Mouse ScrollWheel", delta);
			Frames();
		}

		public void Dispose()
		{
			// Releases the button and parks the mouse off-screen for a frame before the view is
			// disposed, so no press or hover carries into the next test.
			Input.SetMouseButton(0, false);
			Input.mousePosition = new Vector3(-1, -1);
			Frames();
			scope.Dispose();
		}
	}

	/// <summary>Input from elsewhere than the engine's Input: a mouse that the test moves and presses.</summary>
	public class ScriptedMouse : MonoBehaviour, IInputTranslator
	{
		/// <summary>
		/// Screen pixels with y up, as in Input.mousePosition: (140, 485) is view y 600 - 485 =
		/// 115.
		/// </summary>
		public Vector2 position;
		public bool held;
		/// <summary>
		/// Held state as of the last LateUpdate, so Down and Up report a change of held until the
		/// end of the frame in which it is read.
		/// </summary>
		bool m_WasHeld;

		/// <summary>
		/// Keys and axes report nothing, so only the mouse comes from here.
		/// </summary>
		public bool GetKeyDown(KeyCode key) { return false; }

		public bool GetKeyUp(KeyCode key) { return false; }

		public float GetAxis(string axisName) { return 0f; }

		public Vector2 GetMousePosition() { return position; }

		public bool GetMouseButton(int button) { return button == 0 && held; }

		public bool GetMouseButtonDown(int button) { return button == 0 && held && !m_WasHeld; }

		public bool GetMouseButtonUp(int button) { return button == 0 && !held && m_WasHeld; }

		public void LateUpdate() { m_WasHeld = held; }
	}

	public class UIInputTests : IClassFixture<PlayerFixture>
	{
		[Fact]
		public void ClickPressesThenHoversAndReachesTheTopmostComponent()
		{
			using (Person person = new Person("input1"))
			{
				UIPanel panel = person.Add<UIPanel>("Panel", 100, 100, 300, 200);
				UIButton button = panel.AddUIComponent<UIButton>();
				button.relativePosition = new Vector3(10, 10);
				button.size = new Vector2(80, 30);
				List<string> seen = new List<string>();
				button.eventButtonStateChanged += (c, state) => seen.Add(state.ToString());
				button.eventClick += (c, p) => seen.Add("click");
				button.eventDoubleClick += (c, p) => seen.Add("double");
				button.eventDisabledClick += (c, p) => seen.Add("disabled");
				panel.eventClick += (c, p) => seen.Add("panel " + p.source.name);
				// One frame lays out the new components before the mouse arrives.
				person.Frames();
				person.MoveTo(button);
				person.Press();
				person.Release();
				// The press shows Pressed. The release gives the click, which bubbles to the panel
				// with the button as source, and the state returns to Hovered.
				Assert.Equal(new[] { "Hovered", "Pressed", "click", "panel UIButton", "Hovered" }, seen);
				Assert.True(button.hasFocus);

				// Return on the focused button clicks it, a newline typed does nothing; two quick clicks are a double click
				seen.Clear();
				// The typed newline alone raises nothing; the Return key clicks the focused button
				// with no Pressed state.
				person.Type("\n");
				person.Key(KeyCode.Return, typed: "\r");
				// After half a second the next press is a single click; the second press follows
				// with no wait, so it raises double and no click.
				person.Wait(0.5f);
				person.Press();
				person.Release();
				person.Press();
				person.Release();
				Assert.Equal(new[] { "click", "panel UIButton", "Pressed", "click", "panel UIButton", "Hovered", "Pressed", "double", "Hovered" }, seen);

				seen.Clear();
				// A disabled button shows the Disabled state when hovered and raises
				// eventDisabledClick in place of eventClick.
				button.isEnabled = false;
				person.Wait(0.5f);
				person.Click(button);
				Assert.Equal(new[] { "Disabled", "disabled" }, seen);
				button.isEnabled = true;

				// a button over the first one takes the click where they overlap; a used click stops there
				UIButton cover = panel.AddUIComponent<UIButton>();
				// Added after the first button, the cover lies over it. Its centre, 70,35 in the
				// panel, falls inside the first button's 10..90 by 10..40.
				cover.relativePosition = new Vector3(30, 20);
				cover.size = new Vector2(80, 30);
				// Use keeps the click from bubbling to the panel, as the empty seen list shows.
				cover.eventClick += (c, p) => p.Use();
				// its group lies outside its parents and hears the click once
				cover.group = person.Add<UIPanel>("Radio", 500, 100, 10, 10);
				UITests.Receiver radio = cover.group.gameObject.AddComponent<UITests.Receiver>();
				person.Frames();
				seen.Clear();
				person.Click(cover);
				Assert.Empty(seen);
				Assert.Equal(1, radio.clicks);
				// The cover stays hovered after the click because the mouse is still on it.
				Assert.Same(cover, UIInput.hoveredComponent);
				// The panel's centre, 250,200, is clear of both buttons, so only the panel hears
				// the click, with itself as source.
				person.Click(panel);
				Assert.Equal(new[] { "panel Panel" }, seen);
			}
		}

		[Fact]
		public void HoverRaisesEnterAndLeaveAndShowsTheTooltipAfterTheDelay()
		{
			using (Person person = new Person("input2"))
			{
				UILabel tip = person.Add<UILabel>("Tip", 0, 0, 100, 20);
				tip.Hide();
				// This label becomes the view's tooltip box; it starts hidden.
				person.scope.view.defaultTooltipBox = tip;
				UIButton button = person.Add<UIButton>("Button", 200, 100, 80, 30);
				button.tooltip = "Builds a road";
				List<string> seen = new List<string>();
				button.eventMouseEnter += (c, p) => seen.Add("enter");
				button.eventMouseLeave += (c, p) => seen.Add("leave");
				button.eventTooltipEnter += (c, p) => seen.Add("tip enter");
				button.eventTooltipLeave += (c, p) => seen.Add("tip leave");
				button.eventMouseHover += (c, p) => seen.Add("hover");
				person.Frames();
				person.MoveTo(button);
				// Ten frames of 1/60 s are about 0.17 s of hovering: enter and tooltip enter fire
				// at once, but the tip is not shown yet.
				person.Frames(10);
				Assert.Equal(new[] { "enter", "tip enter" }, seen);
				Assert.False(tip.isVisible);
				// Half a second more passes the delay. The next frame raises hover and shows the
				// tip with the button's text, placed below the button at x 200 and y 100 + 30 =
				// 130.
				person.Wait(0.5f);
				person.Frames();
				Assert.Equal("hover", seen[2]);
				Assert.True(tip.isVisible);
				Assert.Equal("Builds a road", tip.text);
				Assert.Equal(new Vector3(200, 130), tip.relativePosition);
				// Moving off raises leave, then tooltip leave, hides the tip and clears the
				// hovered component.
				person.MoveTo(500, 500);
				Assert.Equal(new[] { "leave", "tip leave" }, seen.GetRange(seen.Count - 2, 2));
				Assert.False(tip.isVisible);
				Assert.Null(UIInput.hoveredComponent);
			}
		}

		[Fact]
		public void CheckBoxesAndRadioGroupsToggleOnClickAndSpace()
		{
			using (Person person = new Person("input3"))
			{
				UIPanel group = person.Add<UIPanel>("Group", 100, 100, 300, 100);
				UICheckBox[] boxes = new UICheckBox[3];
				for (int i = 0; i < 3; i++)
				{
					boxes[i] = group.AddUIComponent<UICheckBox>();
					boxes[i].relativePosition = new Vector3(20 + 60 * i, 20);
					boxes[i].size = new Vector2(20, 20);
				}
				// Boxes 0 and 1 share the panel as their group and act as radio buttons; box 2 has
				// no group and toggles.
				boxes[0].group = boxes[1].group = group;
				// a sprite that is not interactive lets the click through to its box, which takes the focus
				UISprite sprite = boxes[2].AddUIComponent<UISprite>();
				sprite.size = boxes[2].size;
				sprite.isInteractive = false;
				person.Frames();
				// The click lands on the sprite, which covers the whole box, yet box 2 is checked
				// and focused.
				person.Click(boxes[2]);
				Assert.True(boxes[2].isChecked);
				Assert.True(boxes[2].hasFocus);
				// Space toggles the focused plain box off; the next click checks it again.
				person.Key(KeyCode.Space, typed: " ");
				Assert.False(boxes[2].isChecked);
				person.Click(boxes[2]);
				Assert.True(boxes[2].isChecked);

				person.Click(boxes[0]);
				// Checking box 1 unchecks box 0 in the same group.
				person.Click(boxes[1]);
				Assert.False(boxes[0].isChecked);
				Assert.True(boxes[1].isChecked);
				// Space on the checked radio button keeps it checked
				person.Key(KeyCode.Space, typed: " ");
				Assert.True(boxes[1].isChecked);
				// Clicking box 0 moves the check back; box 2, outside the group, keeps its own
				// state.
				person.Click(boxes[0]);
				Assert.True(boxes[0].isChecked);
				Assert.False(boxes[1].isChecked);
				Assert.True(boxes[2].isChecked);
			}
		}

		[Fact]
		public void DraggingAndTheWheelMoveSlidersAndProgressBarsByTheirStep()
		{
			using (Person person = new Person("input4"))
			{
				UISlider slider = person.Add<UISlider>("Slider", 100, 100, 200, 20);
				// Range 0 to 10 over 200 pixels, so each pixel is 0.05, and values snap to steps
				// of 2.
				slider.maxValue = 10;
				slider.stepSize = 2;
				slider.scrollWheelAmount = 2;
				List<float> values = new List<float>();
				slider.eventValueChanged += (c, v) => values.Add(v);
				person.Frames();
				// The press at x 140 is 40 pixels in, giving 2. At x 235, 135 pixels give 6.75,
				// which snaps to 6. At x 400 the value clamps to 10.
				person.MoveTo(140, 110);
				person.Press();
				person.MoveTo(235, 110);
				person.MoveTo(400, 110);
				person.Release();
				Assert.Equal(new[] { 2f, 6f, 10f }, values);
				person.MoveTo(slider);
				// One wheel step moves by the wheel amount of 2, from 10 to 8.
				person.Wheel(-1);
				Assert.Equal(8f, slider.value);
				// the arrows step by the wheel amount on the focused slider
				person.Key(KeyCode.LeftArrow);
				Assert.Equal(6f, slider.value);
				// step 0 keeps the value where it is dragged; a step set again snaps it
				slider.stepSize = 0;
				// At x 174 the pointer is 74 pixels in, and 74 × 0.05 = 3.7, kept unsnapped.
				// Setting step 1 then rounds the value to 4.
				person.Drag(140, 110, 174, 110);
				Assert.Equal(3.7f, slider.value, 3);
				slider.stepSize = 1;
				Assert.Equal(4f, slider.value);

				UIProgressBar bar = person.Add<UIProgressBar>("Bar", 100, 200, 100, 10);
				// As a slider the bar takes drags and the wheel. A drag to 75 of its 100 pixels
				// gives 0.75, so its range here is 0 to 1.
				bar.performAsSlider = true;
				person.Frames();
				person.Drag(110, 205, 175, 205);
				Assert.Equal(0.75f, bar.value, 3);
				// A wheel step of 1 lowers the bar by 0.1 here, from 0.75 to 0.65.
				person.Wheel(1);
				Assert.Equal(0.65f, bar.value, 3);
				bar.performAsSlider = false;
				// With performAsSlider off, the wheel leaves the value alone.
				person.Wheel(1);
				Assert.Equal(0.65f, bar.value, 3);
			}
		}

		[Fact]
		public void ClickingATabSelectsItsPageAndTheArrowsMoveTheSelection()
		{
			using (Person person = new Person("input5"))
			{
				UITabstrip strip = person.Add<UITabstrip>("Strip", 100, 100, 300, 30);
				UITabContainer pages = person.Add<UITabContainer>("Pages", 100, 130, 300, 100);
				// Each AddTab also adds a page to this container, and a page is visible only while
				// its tab is selected.
				strip.tabPages = pages;
				strip.navigateWithArrowTabKeys = true;
				UIButton first = strip.AddTab("First", true);
				first.size = new Vector2(60, 30);
				strip.AddTab("Second");
				UIButton third = strip.AddTab("Third");
				UIKeyShortcuts shortcuts = person.scope.view.gameObject.AddComponent<UIKeyShortcuts>();
				int shortcutRuns = 0;
				// A view-wide Ctrl+Right shortcut, used to check where keys go with and without
				// focus.
				shortcuts.SetShortcut(KeyCode.RightArrow, EventModifiers.Control, () => shortcutRuns++);
				person.Frames();
				Assert.Equal(new[] { true, false, false }, pages.components.Select(page => page.isVisible));
				person.Click(third);
				Assert.Equal(2, strip.selectedIndex);
				Assert.Equal(new[] { false, false, true }, pages.components.Select(page => page.isVisible));
				// The click focused the strip, so arrow keys go to it: two Left presses move the
				// selection from 2 to 0.
				person.Key(KeyCode.LeftArrow);
				person.Key(KeyCode.LeftArrow);
				Assert.Equal(0, strip.selectedIndex);
				Assert.True(pages.components[0].isVisible);
				// Ctrl+Right moves the focused strip to 1, and the shortcut does not run.
				person.Key(KeyCode.RightArrow, EventModifiers.Control);
				Assert.Equal(1, strip.selectedIndex);
				Assert.Equal(0, shortcutRuns);

				// with nothing focused the key goes to the shortcuts, which match the modifiers
				person.MoveTo(700, 500);
				// Clicking empty screen clears the focus.
				person.Press();
				person.Release();
				Assert.Null(UIView.activeComponent);
				// Plain Right does not match the Ctrl+Right shortcut, while Control with
				// FunctionKey does, so FunctionKey is ignored in the match. The unfocused strip
				// stays at 1.
				person.Key(KeyCode.RightArrow);
				person.Key(KeyCode.RightArrow, EventModifiers.Control | EventModifiers.FunctionKey);
				Assert.Equal(1, shortcutRuns);
				Assert.Equal(1, strip.selectedIndex);
			}
		}

		[Fact]
		public void TextFieldEditsSelectsUsesTheClipboardUndoesSubmitsAndCancels()
		{
			using (Person person = new Person("input6"))
			{
				UITextField field = person.Add<UITextField>("Field", 100, 100, 200, 30);
				// With a limit of 10 characters, typing 12345 after ellell keeps only 1234.
				field.maxLength = 10;
				List<string> seen = new List<string>();
				field.eventTextSubmitted += (c, t) => seen.Add("submitted " + t);
				field.eventTextCancelled += (c, t) => seen.Add("cancelled " + t);
				person.Frames();
				// a field never drawn takes the click and the focus
				person.Click(field);
				Assert.True(field.hasFocus);
				// Typing hello, Backspace removes the o, then Home and Delete remove the h,
				// leaving ell.
				person.Type("hello");
				person.Key(KeyCode.Backspace, typed: "\b");
				person.Key(KeyCode.Home);
				person.Key(KeyCode.Delete);
				Assert.Equal("ell", field.text);
				person.Key(KeyCode.End);
				// From the end, two Shift+Left presses select the last two characters, ll.
				person.Key(KeyCode.LeftArrow, EventModifiers.Shift);
				person.Key(KeyCode.LeftArrow, EventModifiers.Shift);
				Assert.Equal("ll", field.selectedText);
				person.Key(KeyCode.C, EventModifiers.Control);
				Assert.Equal("ll", Clipboard.text);
				// Ctrl+A selects all and Ctrl+X cuts it, putting ell on the clipboard.
				person.Key(KeyCode.A, EventModifiers.Control);
				person.Key(KeyCode.X, EventModifiers.Control);
				Assert.Equal("", field.text);
				Assert.Equal("ell", Clipboard.text);
				person.Key(KeyCode.V, EventModifiers.Control);
				person.Key(KeyCode.V, EventModifiers.Control);
				Assert.Equal("ellell", field.text);
				// Undo reverts one paste, and redo applies it again.
				person.Key(KeyCode.Z, EventModifiers.Control);
				Assert.Equal("ell", field.text);
				person.Key(KeyCode.Y, EventModifiers.Control);
				Assert.Equal("ellell", field.text);
				person.Type("12345");
				Assert.Equal("ellell1234", field.text);
				// Return submits the text and drops the focus.
				person.Key(KeyCode.Return, typed: "\r");
				Assert.Equal(new[] { "submitted ellell1234" }, seen);
				Assert.False(field.hasFocus);

				person.Click(field);
				person.Key(KeyCode.A, EventModifiers.Control);
				person.Type("road");
				Assert.Equal("road", field.text);
				// Escape restores the text from before the edit, passes it to eventTextCancelled
				// and drops the focus.
				person.Key(KeyCode.Escape);
				Assert.Equal("cancelled ellell1234", seen[1]);
				Assert.Equal("ellell1234", field.text);
				Assert.False(field.hasFocus);

				// drawn with 8-pixel glyphs: a click places the cursor at the character, a drag selects, a double click selects the word
				field.font = UITextTests.NewFont(person.scope);
				field.horizontalAlignment = UIHorizontalAlignment.Left;
				field.text = "big road";
				person.Frames();
				// x 134 is 34 pixels in, 4.25 glyphs, so the cursor goes to index 4, before
				// "road". The release at 69 pixels is past 8 glyphs, so the selection ends at 8,
				// the end of the text.
				person.MoveTo(100 + 4 * 8 + 2, 115);
				person.Press();
				Assert.Equal(4, field.selectionStart);
				Assert.Equal(0, field.selectionLength);
				person.MoveTo(100 + 8 * 8 + 5, 115);
				person.Release();
				Assert.Equal("road", field.selectedText);
				person.Wait(0.5f);
				// 10 pixels in is inside "big"; two quick presses there select the whole word.
				person.MoveTo(110, 115);
				person.Press();
				person.Release();
				person.Press();
				person.Release();
				Assert.Equal("big", field.selectedText);
			}
		}

		[Fact]
		public void DragHandleMovesItsTargetAndResizeHandleKeepsTheSizeLimits()
		{
			using (Person person = new Person("input7"))
			{
				UIPanel window = person.Add<UIPanel>("Window", 100, 100, 200, 150);
				window.minimumSize = new Vector2(100, 80);
				window.maximumSize = new Vector2(300, 200);
				UIDragHandle handle = window.AddUIComponent<UIDragHandle>();
				UIResizeHandle grip = window.AddUIComponent<UIResizeHandle>();
				grip.edges = UIResizeHandle.ResizeEdge.Right | UIResizeHandle.ResizeEdge.Bottom;
				person.Frames();
				// The drag handle takes the window's width of 200 and a height of 30.
				Assert.Equal(new Vector2(200, 30), handle.size);
				// Dragging the handle by (60, 40) moves the window by the same amount, from
				// 100,100 to 160,140.
				person.Drag(150, 110, 210, 150);
				Assert.Equal(new Vector3(160, 140), window.relativePosition);
				// the window stays on the screen
				person.Drag(200, 150, 10, 150);
				Assert.Equal(new Vector3(0, 140), window.relativePosition);

				Vector3 corner = window.absolutePosition + (Vector3)window.size;
				// The press is 5 pixels inside the lower right corner, where the grip picks it up.
				person.MoveTo(corner.x - 5, corner.y - 5);
				person.Press();
				// The pointer is now 50 and 30 pixels from the press, so 200x150 becomes 250x180.
				person.MoveTo(corner.x + 45, corner.y + 25);
				Assert.Equal(new Vector2(250, 180), window.size);
				// Larger moves are capped at maximumSize, 300x200.
				person.MoveTo(corner.x + 300, corner.y + 300);
				Assert.Equal(new Vector2(300, 200), window.size);
				// The pointer ends 185 and 135 pixels left of and above the press, which would
				// give 15x15. minimumSize holds the window at 100x80, and the position stays put
				// because only the right and bottom edges move.
				person.MoveTo(corner.x - 190, corner.y - 140);
				person.Release();
				Assert.Equal(new Vector2(100, 80), window.size);
				Assert.Equal(new Vector3(0, 140), window.relativePosition);
			}
		}

		[Fact]
		public void DragAndDropCarriesItsDataToTheTargetAndEndsCancelledOnNothing()
		{
			using (Person person = new Person("input8"))
			{
				UIPanel source = person.Add<UIPanel>("Source", 100, 100, 50, 50);
				UIPanel zone = person.Add<UIPanel>("Zone", 300, 100, 100, 100);
				UIPanel target = zone.AddUIComponent<UIPanel>();
				target.size = new Vector2(50, 50);
				List<string> seen = new List<string>();
				source.eventDragStart += (c, p) =>
				{
					// The source accepts the drag by setting the state to Dragging, giving the
					// data and using the event.
					p.state = UIDragDropState.Dragging;
					p.data = "crate";
					p.Use();
				};
				source.eventDragEnd += (c, p) => seen.Add("end " + p.state + " " + p.data + " " + (p.target != null ? p.target.name : "-"));
				target.eventDragEnter += (c, p) => seen.Add("enter " + p.data);
				target.eventDragOver += (c, p) => seen.Add("over " + p.data);
				target.eventDragLeave += (c, p) => seen.Add("leave " + p.data);
				// the drop bubbles from the target to the zone, which takes it
				zone.eventDragDrop += (c, p) =>
				{
					seen.Add("drop " + p.data + " on " + p.source.name);
					p.state = UIDragDropState.Dropped;
					p.Use();
				};
				person.Frames();
				person.MoveTo(source);
				person.Press();
				// The pointer leaves the source to start the drag, enters the target, moves within
				// it, leaves everything, comes back onto the target and is released there.
				person.MoveTo(130, 130);
				person.MoveTo(320, 120);
				person.MoveTo(330, 125);
				person.MoveTo(500, 300);
				person.MoveTo(320, 120);
				person.Release();
				// The target's handlers all see the same data. The drop reaches the zone with the
				// target as source, and the end handler sees the Dropped state that the zone set.
				Assert.Equal(new[] { "enter crate", "over crate", "leave crate", "enter crate", "drop crate on UIPanel", "end Dropped crate UIPanel" }, seen);

				seen.Clear();
				// The pause keeps this press from being read as a double click.
				person.Wait(0.5f);
				person.MoveTo(source);
				person.Press();
				person.MoveTo(130, 130);
				person.MoveTo(500, 300);
				person.Release();
				// Released over nothing, only the end event fires, with CancelledNoTarget and no
				// target.
				Assert.Equal(new[] { "end CancelledNoTarget crate -" }, seen);
			}
		}

		[Fact]
		public void WhileAComponentIsModalClicksOutsideItReachNothing()
		{
			using (Person person = new Person("input9"))
			{
				UIButton outside = person.Add<UIButton>("Outside", 100, 100, 80, 30);
				UIPanel dialog = person.Add<UIPanel>("Dialog", 300, 100, 200, 100);
				UIButton ok = dialog.AddUIComponent<UIButton>();
				ok.size = new Vector2(80, 30);
				List<string> clicks = new List<string>();
				outside.eventClick += (c, p) => clicks.Add("outside");
				ok.eventClick += (c, p) => clicks.Add("ok");
				person.Frames();
				// While the dialog is modal, input outside it reaches nothing, not even hover.
				UIView.PushModal(dialog);
				person.Click(outside);
				Assert.Null(UIInput.hoveredComponent);
				person.Click(ok);
				Assert.Equal(new[] { "ok" }, clicks);
				// After PopModal the outside button takes clicks again.
				UIView.PopModal();
				person.Click(outside);
				Assert.Equal(new[] { "ok", "outside" }, clicks);
			}
		}

		[Fact]
		public void AnInputTranslatorBesideTheInputFeedsTheMouse()
		{
			using (Person person = new Person("input10", typeof(ScriptedMouse)))
			{
				ScriptedMouse mouse = person.scope.view.GetComponent<ScriptedMouse>();
				UIButton button = person.Add<UIButton>("Button", 100, 100, 80, 30);
				int clicks = 0;
				button.eventClick += (c, p) => clicks++;
				// The engine mouse rests at view 700,500, away from the button, so any click must
				// come from the translator.
				person.MoveTo(700, 500);
				// Screen y 485 is view y 600 - 485 = 115, inside the button's 100..130, and x 140
				// is inside 100..180.
				mouse.position = new Vector2(140, 485);
				person.Frames();
				// The frame after held turns true sees a button down, so the button is pressed;
				// releasing before the next frame gives one click.
				mouse.held = true;
				person.Frames();
				Assert.Equal(UIButton.ButtonState.Pressed, button.state);
				mouse.held = false;
				person.Frames();
				Assert.Equal(1, clicks);
			}
		}
	}
}
