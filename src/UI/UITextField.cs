using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using ColossalFramework.Globalization;
using ColossalFramework.PlatformServices;

namespace ColossalFramework.UI
{
    [ExecuteInEditMode]
    [UIComponentMenu("Text Field")]
    public class UITextField : UIInteractiveComponent
    {
        public event PropertyChangedEventHandler<bool> eventReadOnlyChanged;
        public event PropertyChangedEventHandler<string> eventPasswordCharacterChanged;
        public event PropertyChangedEventHandler<string> eventTextChanged;
        public event PropertyChangedEventHandler<string> eventTextSubmitted;
        public event PropertyChangedEventHandler<string> eventTextCancelled;

        /// <summary>
        /// Shared by every text field, since it is static. It also sets the starting capacity of
        /// each field's undo list when the field is created. At 0 the undo history is never
        /// trimmed.
        /// </summary>
        public static int kUndoLimit = 20;

        #region Public properties

        #region Text attributes

        /// <summary>
        /// Composition text exists only while the field has focus, because m_HasImeInput is set and
        /// cleared by the focus handlers. Unfocused fields never show another field's pending IME
        /// text.
        /// </summary>
        private string compositionString
        {
            get
            {
                return m_HasImeInput ? Input.compositionString : String.Empty;
            }
        }

        [SerializeField]
        protected string m_PasswordChar = "*";

        [SerializeField]
        protected Color32 m_SelectionBackground = new Color32(0, 105, 210, 255);

        [SerializeField]
        protected string m_SelectionSprite = "";

        [SerializeField]
        protected float m_CursorBlinkTime = 0.45f;

        [SerializeField]
        protected int m_CursorWidth = 1;

        [SerializeField]
        protected int m_MaxLength = 1024;

        /// <summary>
        /// Allow the field to wrap the text and create new lines when
        /// the width of the box is exceeded.
        /// </summary>
        public bool multiline
        {
            get { return m_Multiline; }
            set { m_Multiline = value; }
        }

        /// <summary>
        /// Allow the field to automatically submit the field value when the
        /// element is unfocused <see cref="eventTextSubmitted"/>. If the flag
        /// is set to false, the text field will cancel all changes that were made
        /// to the field value and return to the previous field value.
        /// </summary>
        public bool submitOnFocusLost
        {
            get
            {
                return m_SubmitOnFocusLost;
            }
            set
            {
                m_SubmitOnFocusLost = value;
            }
        }

        #endregion

        #region Selection range

        /// <summary>
        /// Gets or sets the index of the first selected character in the text. If
        /// the current start index is the same as the end index, then there
        /// is no character selected.
        /// </summary>
        public int selectionStart
        {
            get
            {
                return m_SelectionStart;
            }
            set
            {
                if (value != m_SelectionStart)
                {
                    // Clamped to [0, text length]. The end is then pushed forward so that start
                    // never exceeds end.
                    m_SelectionStart = Mathf.Max(0, Mathf.Min(value, m_Text.Length));
                    m_SelectionEnd = Mathf.Max(m_SelectionEnd, m_SelectionStart);
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the index of the last selected character in the text. If
        /// the current start index is the same as the end index, then there
        /// is no character selected.
        /// </summary>
        public int selectionEnd
        {
            get
            {
                return m_SelectionEnd;
            }
            set
            {
                if (value != m_SelectionEnd)
                {
                    // Clamped to [0, text length]. The start is then pulled back so that it never
                    // exceeds end.
                    m_SelectionEnd = Mathf.Max(0, Mathf.Min(value, m_Text.Length));
                    m_SelectionStart = Mathf.Min(m_SelectionStart, m_SelectionEnd);
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets the number of selected characters in the current text.
        /// </summary>
        public int selectionLength
        {
            get { return m_SelectionEnd - m_SelectionStart; }
        }

        /// <summary>
        /// Gets the selected text of this text field.
        /// </summary>
        public string selectedText
        {
            get
            {
                // An equal start and end means no selection, so Substring is never reached with a
                // zero length.
                if (m_SelectionEnd == m_SelectionStart)
                    return "";
                return m_Text.Substring(m_SelectionStart, selectionLength);
            }
        }

        #endregion

        #region User input

        /// <summary>
        /// Gets or sets a value indicating whether the entire text is to be selected when the
        /// field receives focus.
        /// </summary>
        public bool selectOnFocus
        {
            get { return m_SelectOnFocus; }
            set { m_SelectOnFocus = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether only numbers are allowed to be entered
        /// in the field.
        /// </summary>
        public bool numericalOnly
        {
            get { return m_NumericalOnly; }
            set { m_NumericalOnly = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether floating point numbers are allowed to be
        /// entered in the field. Takes effect only when <see cref="numericalOnly"/> is set
        /// to <b>true</b>
        /// </summary>
        public bool allowFloats
        {
            get { return m_AllowFloats; }
            set { m_AllowFloats = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the field should accept negative values.
        /// Takes effect only when <see cref="numericalOnly"/> is set to <b>true</b>
        /// </summary>
        public bool allowNegative
        {
            get { return m_AllowNegative; }
            set { m_AllowNegative = value; }
        }

        #endregion

        #region Decorating properties

        [SerializeField]
        protected RectOffset m_Padding;

        /// <summary>
        /// Gets or sets the left, top, right and bottom padding of the text
        /// within the component
        /// </summary>
        public RectOffset padding
        {
            get
            {
                if (m_Padding == null) m_Padding = new RectOffset();
                return m_Padding;
            }
            set
            {
                // Padding is constrained before the comparison, so setting an equivalent value
                // does not invalidate.
                value = value.ConstrainPadding();
                if (!object.Equals(value, m_Padding))
                {
                    m_Padding = value;
                    Invalidate();
                }
            }
        }

        public bool isPasswordField
        {
            get
            {
                return m_IsPasswordField;
            }
            set
            {
                if (value != m_IsPasswordField)
                {
                    m_IsPasswordField = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// When set, every letter will be entered as this character. Used
        /// when <see cref="isPasswordField"/> is set.
        /// </summary>
        public string passwordCharacter
        {
            get
            {
                return m_PasswordChar;
            }
            set
            {
                // Only the first character is kept. For example, "#$" is stored as "#".
                if (!string.IsNullOrEmpty(value))
                {
                    m_PasswordChar = value[0].ToString();
                }
                else
                {
                    // Null or empty is stored as given. RenderText then shows the plain text even
                    // when isPasswordField is set.
                    m_PasswordChar = value;
                }
                OnPasswordCharacterChanged();
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the amount of time, in seconds, until the cursor
        /// switches between visible and hidden
        /// </summary>
        public float cursorBlinkTime
        {
            get { return m_CursorBlinkTime; }
            set { m_CursorBlinkTime = value; }
        }

        /// <summary>
        /// Gets or sets the width of the cursor, in pixels
        /// </summary>
        public int cursorWidth
        {
            get { return m_CursorWidth; }
            set { m_CursorWidth = value; }
        }

        /// <summary>
        /// When set, the user will not be able to make any changes to the field value
        /// </summary>
        public bool readOnly
        {
            get
            {
                return m_ReadOnly;
            }
            set
            {
                if (value != m_ReadOnly)
                {
                    m_ReadOnly = value;
                    OnReadOnlyChanged();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the text managed by this field
        /// </summary>
        public override string text
        {
            get
            {
                return m_Text;
            }
            set
            {
                // The value must not be null, because Length is read first. Longer input is cut to
                // maxLength rather than rejected.
                if (value.Length > maxLength)
                {
                    value = value.Substring(0, maxLength);
                }

                // Tabs become spaces, so the stored text never contains a tab. This runs after
                // truncation, so the length stays the same.
                value = value.Replace("\t", " ");

                // Assigning the current text again resets nothing and fires no change event.
                if (value != m_Text)
                {
                    m_Text = value;
                    // Any real text replacement moves the cursor and horizontal scroll back to the
                    // first character.
                    m_ScrollIndex = m_CursorIndex = 0;
                    OnTextChanged();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum allowed input length.
        /// </summary>
        public int maxLength
        {
            get
            {
                return m_MaxLength;
            }
            set
            {
                if (value != m_MaxLength)
                {
                    // Negative limits are clamped to 0, which makes the field accept no text.
                    m_MaxLength = Mathf.Max(0, value);
                    // Shortening below the current length goes through the text setter. That
                    // resets the cursor, fires eventTextChanged and records an undo step.
                    if (maxLength < m_Text.Length)
                    {
                        text = m_Text.Substring(0, maxLength);
                    }
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the sprite used to draw the background of the selected text
        /// </summary>
        public string selectionSprite
        {
            get
            {
                return m_SelectionSprite;
            }
            set
            {
                if (value != m_SelectionSprite)
                {
                    m_SelectionSprite = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the background color of the currently selected text
        /// </summary>
        public Color32 selectionBackgroundColor
        {
            get
            {
                return m_SelectionBackground;
            }
            set
            {
                m_SelectionBackground = value;
                Invalidate();
            }
        }

        #endregion

        #endregion

        #region Event notification

        /// <summary>
        /// Snapshot of the text and cursor index after one change.
        /// </summary>
        internal class UndoData
        {
            public string m_Text;
            public int m_Position;
        }

        /// <summary>
        /// Text captured when focus is gained. OnCancel restores it.
        /// </summary>
        private string m_UndoText = "";
        /// <summary>
        /// Index of the first character of each line. WrapText rebuilds it, and after a rebuild it
        /// always holds at least one entry, 0.
        /// </summary>
        private List<int> m_Lines = new List<int>();
        /// <summary>
        /// Undo history, oldest first. The entry at Count - m_UndoCount - 1 is the state currently
        /// shown.
        /// </summary>
        private List<UndoData> m_UndoData = new List<UndoData>(kUndoLimit);

        /// <summary>
        /// Records an undo snapshot unless the change comes from undo or redo itself. It then
        /// filters the text and notifies listeners, so handlers see the filtered text.
        /// </summary>
        protected internal virtual void OnTextChanged()
        {
            if (!m_Undoing)
            {
                // A new edit after some undos drops the redo entries. For example, with 5 entries
                // and 2 undone, indices 3 and 4 are removed before the new snapshot is added.
                m_UndoData.RemoveRange(m_UndoData.Count - m_UndoCount, m_UndoCount);
                m_UndoData.Add(new UndoData()
                {
                    m_Text = text,
                    m_Position = m_CursorIndex,
                });
                m_UndoCount = 0;

                // The oldest entry is dropped once the count reaches the limit. With kUndoLimit
                // 20, at most 19 snapshots remain after each edit.
                if (kUndoLimit != 0 && kUndoLimit <= m_UndoData.Count)
                    m_UndoData.RemoveAt(0);
            }

            FilterText();

            if (eventTextChanged != null)
                eventTextChanged(this, text);

            Invoke("OnTextChanged", text);
        }

        private void FilterText()
        {
            // Filtering applies only on the Rail backend, and never to empty, numeric or password
            // fields.
            if (PlatformService.apiBackend == APIBackend.Rail && !string.IsNullOrEmpty(m_Text) && !numericalOnly && !isPasswordField)
            {
                string filteredText = PlatformService.DirtyWordsFilter(m_Text, true);
                // A null result from the filter leaves the text unchanged.
                if (filteredText != null) m_Text = filteredText;
            }
        }

        protected internal virtual void OnPasswordCharacterChanged()
        {
            if (eventPasswordCharacterChanged != null)
                eventPasswordCharacterChanged(this, passwordCharacter);

            Invoke("OnPasswordCharacterChanged", passwordCharacter);
        }

        protected internal virtual void OnReadOnlyChanged()
        {
            if (eventReadOnlyChanged != null)
                eventReadOnlyChanged(this, readOnly);

            Invoke("OnReadOnlyChanged", readOnly);
        }

        protected internal virtual void OnSubmit()
        {
            // m_FocusForced is set before Unfocus. OnLostFocus then skips its own submit or
            // cancel, so a single Enter does not submit twice.
            m_FocusForced = true;
            Unfocus();

            if (eventTextSubmitted != null)
                eventTextSubmitted(this, text);

            InvokeUpward("OnTextSubmitted", text);
        }

        protected internal virtual void OnCancel()
        {
            // Set before Unfocus for the same reason as in OnSubmit, so that losing focus does not
            // submit the text being discarded.
            m_FocusForced = true;

            // m_Text is assigned directly, not through the text setter. Restoring the pre-focus
            // text therefore adds no undo entry and fires no eventTextChanged.
            m_Text = m_UndoText;

            Unfocus();

            if (eventTextCancelled != null)
                eventTextCancelled(this, text);

            InvokeUpward("OnTextCancelled", this, text);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Decides whether a character may be typed into a numeric field. The decimal separator and
        /// negative sign come from the current locale. Each may appear at most once, anywhere in
        /// the text. The negative sign is accepted when either allowFloats or allowNegative is set.
        /// </summary>
        private bool IsDigit(char character)
        {
            var decimalChar = LocaleManager.cultureInfo.NumberFormat.NumberDecimalSeparator;
            var negativeChar = LocaleManager.cultureInfo.NumberFormat.NegativeSign;

            return char.IsDigit(character) || (allowFloats && character.ToString() == decimalChar && !m_Text.Contains(decimalChar)) || ((allowFloats || allowNegative) && character.ToString() == negativeChar && !m_Text.Contains(negativeChar));
        }

        /// <summary>
        /// Inserts one printable character at the cursor, replacing any selection. Other handlers
        /// get the event first through base.OnKeyPress, and a handler that uses it suppresses the
        /// insert.
        /// </summary>
        protected internal override void OnKeyPress(UIKeyEventParameter p)
        {
            if (builtinKeyNavigation)
            {
                // Ignore control characters
                if (readOnly || char.IsControl(p.character))
                {
                    base.OnKeyPress(p);
                    return;
                }

                // Characters rejected by the numeric rule are passed on unused rather than
                // swallowed.
                if (numericalOnly && !IsDigit(p.character))
                {
                    base.OnKeyPress(p);
                    return;
                }

                base.OnKeyPress(p);
                if (p.used) return;

                // The selection is removed before the length check. A typed character that then
                // does not fit still deletes the selection.
                DeleteSelection();
                SetIMEPosition();

                // When the field is full the character is dropped, but the event is still marked
                // used.
                if (m_Text.Length < maxLength)
                {
                    if (m_CursorIndex == m_Text.Length)
                    {
                        m_Text += p.character;
                    }
                    else
                    {
                        m_Text = m_Text.Insert(m_CursorIndex, p.character.ToString());
                    }
                    m_CursorIndex++;
                    OnTextChanged();
                    Invalidate();
                }
                p.Use();
            }
            else
            {
                base.OnKeyPress(p);
            }
        }

        /// <summary>
        /// Clear any selected text, reset the cursor position, and
        /// then send a cancel event
        /// </summary>
        public void Cancel()
        {
            ClearSelection();
            m_CursorIndex = m_ScrollIndex = 0;
            Invalidate();
            OnCancel();
        }

        /// <summary>
        /// Handles editing and navigation keys. A read-only field returns before base.OnKeyDown, so
        /// none of these keys reach other handlers.
        /// </summary>
        protected internal override void OnKeyDown(UIKeyEventParameter p)
        {
            if (builtinKeyNavigation)
            {
                if (readOnly)
                {
                    return;
                }
                // Allow other key events to take precedent
                base.OnKeyDown(p);
                // Handlers reached through base.OnKeyDown can claim a key before the field acts on
                // it.
                if (p.used) { return; }

                switch (p.keycode)
                {
                    // Select all text
                    case KeyCode.A:
                        {
                            if (p.control)
                            {
                                SelectAll();
                            }
                            // The key is consumed even without Control.
                            p.Use();
                            break;
                        }

                    // Paste text from clipboard
                    case KeyCode.V:
                        {
                            if (p.control)
                            {
                                var data = Clipboard.text;
                                if (!string.IsNullOrEmpty(data))
                                {
                                    PasteAtCursor(data);
                                }
                            }
                            p.Use();
                            break;
                        }

                    case KeyCode.Insert:
                        {
                            // Shift+Insert pastes the same way as Control+V.
                            if (p.shift)
                            {
                                var data = Clipboard.text;
                                if (!string.IsNullOrEmpty(data))
                                {
                                    PasteAtCursor(data);
                                }
                            }
                            p.Use();
                            break;
                        }

                    // Copy selection to clipboard
                    case KeyCode.C:
                        {
                            if (p.control)
                            {
                                CopySelectionToClipboard();
                            }
                            p.Use();
                            break;
                        }

                    // Cut selection to clipboard
                    case KeyCode.X:
                        {
                            if (p.control)
                            {
                                CutSelectionToClipboard();
                            }
                            p.Use();
                            break;
                        }

                    // Delete token before cursor
                    case KeyCode.Backspace:
                        {
                            if (p.control)
                            {
                                DeletePreviousWord();
                            }
                            else
                            {
                                DeletePreviousChar();
                            }
                            p.Use();
                            break;
                        }

                    // Clear selection on escape
                    case KeyCode.Escape:
                        {
                            // Same steps as Cancel(): cursor and scroll return to 0, then the
                            // pre-focus text is restored.
                            ClearSelection();
                            m_CursorIndex = m_ScrollIndex = 0;
                            Invalidate();
                            OnCancel();
                            p.Use();
                            break;
                        }

                    // Submit on Enter
                    case KeyCode.Return:
                        {
                            // In a multiline field Enter inserts a line break and never submits.
                            if (m_Multiline)
                            {
                                AddLineBreak();
                            }
                            else
                            {
                                OnSubmit();
                            }
                            p.Use();
                            break;
                        }

                    // Move left by one word
                    case KeyCode.LeftArrow:
                        {
                            if (p.control && p.shift)
                            {
                                MoveSelectionPointLeftWord();
                            }
                            else if (p.control)
                            {
                                MoveToPreviousWord();
                            }
                            else if (p.shift)
                            {
                                MoveSelectionPointLeft();
                            }
                            else if (selectionLength > 0)
                            {
                                // Without modifiers, an existing selection collapses to its start
                                // instead of moving the cursor.
                                MoveToSelectionStart();
                            }
                            else
                            {
                                MoveToPreviousChar();
                            }
                            p.Use();
                            break;
                        }

                    // Move right by one word
                    case KeyCode.RightArrow:
                        {
                            if (p.control && p.shift)
                            {
                                MoveSelectionPointRightWord();
                            }
                            else if (p.control)
                            {
                                MoveToNextWord();
                            }
                            else if (p.shift)
                            {
                                MoveSelectionPointRight();
                            }
                            else if (selectionLength > 0)
                            {
                                MoveToSelectionEnd();
                            }
                            else
                            {
                                MoveToNextChar();
                            }
                            p.Use();
                            break;
                        }

                    // Undo
                    case KeyCode.Z:
                        {
                            // Each undo steps one entry further back. For example, with [a, ab,
                            // abc] the first undo reads index 1 ("ab") and the second reads index
                            // 0 ("a"). A third would read index -1.
                            if (p.control)
                            {
                                m_Undoing = true;
                                try
                                {
                                    m_UndoCount++;
                                    ClearSelection();
                                    // Goes through the text setter, which resets the cursor. The
                                    // cursor is overwritten on the next line with the stored
                                    // position.
                                    text = m_UndoData[m_UndoData.Count - m_UndoCount - 1].m_Text;
                                    m_CursorIndex = m_UndoData[m_UndoData.Count - m_UndoCount - 1].m_Position;
                                }
                                catch
                                {
                                    // Reading past either end of the list throws
                                    // ArgumentOutOfRangeException. The count is then restored, so
                                    // extra undos at the oldest entry do nothing.
                                    m_UndoCount--;
                                }
                                m_Undoing = false;
                            }

                            p.Use();
                            break;
                        }

                    // Redo
                    case KeyCode.Y:
                        {
                            if (p.control)
                            {
                                m_Undoing = true;
                                try
                                {
                                    // Redo moves toward the newest entry. Once m_UndoCount would
                                    // drop below 0 the read throws, and the catch below restores
                                    // it.
                                    m_UndoCount--;
                                    ClearSelection();
                                    text = m_UndoData[m_UndoData.Count - m_UndoCount - 1].m_Text;
                                    m_CursorIndex = m_UndoData[m_UndoData.Count - m_UndoCount - 1].m_Position;
                                }
                                catch
                                {
                                    m_UndoCount++;
                                }
                                m_Undoing = false;
                            }

                            p.Use();
                            break;
                        }

                    // Move up a line
                    case KeyCode.UpArrow:
                        {
                            // Up and Down are consumed but do nothing in a single-line field.
                            if (m_Multiline)
                            {
                                if (p.shift)
                                {
                                    MoveSelectionPointUp();
                                }
                                else
                                {
                                    MoveToUpChar();
                                }
                            }
                            p.Use();
                            break;
                        }

                    // Move down a line
                    case KeyCode.DownArrow:
                        {
                            if (m_Multiline)
                            {
                                if (p.shift)
                                {
                                    MoveSelectionPointDown();
                                }
                                else
                                {
                                    MoveToDownChar();
                                }
                            }
                            p.Use();
                            break;
                        }

                    // Move to start of text
                    case KeyCode.Home:
                        {
                            if (p.shift)
                            {
                                SelectToStart();
                            }
                            else
                            {
                                MoveToStart();
                            }
                            p.Use();
                            break;
                        }

                    // Move to end of text
                    case KeyCode.End:
                        {
                            if (p.shift)
                            {
                                SelectToEnd();
                            }
                            else
                            {
                                MoveToEnd();
                            }
                            p.Use();
                            break;
                        }

                    // Delete token after cursor
                    case KeyCode.Delete:
                        {
                            // With a selection, Delete removes only the selection, whatever
                            // modifiers are held.
                            if (m_SelectionStart != m_SelectionEnd)
                            {
                                DeleteSelection();
                            }
                            else if (p.control)
                            {
                                DeleteNextWord();
                            }
                            else
                            {
                                DeleteNextChar();
                            }
                            p.Use();
                            break;
                        }

                    // Keys not listed here are handed to base without being marked used.
                    default:
                        {
                            base.OnKeyDown(p);
                            return;
                        }
                }
            }
            else
            {
                base.OnKeyDown(p);
            }
        }

        /// <summary>
        /// Turns on IME composition and records the text for a later cancel. A read-only field gets
        /// neither the blink nor the select-on-focus.
        /// </summary>
        protected internal override void OnGotFocus(UIFocusEventParameter p)
        {
            base.OnGotFocus(p);

            m_HasImeInput = true;
            Input.imeCompositionMode = IMECompositionMode.On;

            // Called after m_HasImeInput is set, so the candidate window is placed for this field.
            SetIMEPosition();

            m_UndoText = this.text;

            if (!readOnly)
            {
                m_TimeSinceFocus = Time.realtimeSinceStartup;
                // The coroutine keeps running until focus is lost.
                StartCoroutine(MakeCursorBlink());

                if (selectOnFocus)
                {
                    // The whole text is selected without moving the cursor.
                    m_SelectionStart = 0;
                    m_SelectionEnd = m_Text.Length;
                }
            }

            Invalidate();
        }

        /// <summary>
        /// Submits or cancels according to submitOnFocusLost. When OnSubmit or OnCancel caused the
        /// focus loss, m_FocusForced skips that step.
        /// </summary>
        protected internal override void OnLostFocus(UIFocusEventParameter p)
        {
            base.OnLostFocus(p);

            m_HasImeInput = false;
            Input.imeCompositionMode = IMECompositionMode.Off;

            if (!m_FocusForced)
            {
                if (submitOnFocusLost)
                {
                    OnSubmit();
                }
                else
                {
                    OnCancel();
                }
            }
            // Reset here so the next ordinary focus loss submits or cancels again.
            m_FocusForced = false;
            m_CursorShown = false;
            ClearSelection();

            Invalidate();
            m_TimeSinceFocus = 0;
        }

        protected internal override void OnDoubleClick(UIMouseEventParameter p)
        {
            if (!readOnly && p.buttons.IsFlagSet(UIMouseButton.Left))
            {
                var index = GetCharIndexAt(p);
                SelectWordAtIndex(index);
            }

            base.OnDoubleClick(p);
        }

        protected internal override void OnClick(UIMouseEventParameter p)
        {
            p.Use();
            base.OnClick(p);
        }

        /// <summary>
        /// Places the cursor at the clicked character and starts a drag selection anchored there.
        /// Any existing selection collapses to the cursor.
        /// </summary>
        protected internal override void OnMouseDown(UIMouseEventParameter p)
        {
            if (!readOnly && p.buttons.IsFlagSet(UIMouseButton.Left))
            {
                var index = GetCharIndexAt(p);
                // Clicking on the current cursor position does not use the event.
                if (index != m_CursorIndex)
                {
                    m_CursorIndex = index;
                    m_CursorShown = true;
                    Invalidate();
                    p.Use();
                }
                // OnMouseMove spans the selection between this anchor and the pointer.
                m_MouseSelectionAnchor = m_CursorIndex;
                m_SelectionStart = m_SelectionEnd = m_CursorIndex;
            }

            base.OnMouseDown(p);
        }

        /// <summary>
        /// Moves the IME candidate window to the cursor. It sums the visible character widths from
        /// m_ScrollIndex up to the cursor, then converts UI units to screen pixels with the camera
        /// to fixed-size ratio.
        /// </summary>
        private void SetIMEPosition()
        {
            var view = GetUIView();
            var ratio = view.PixelsToUnits();
            var leftOffset = 0f;
            // The bound on m_CharWidths guards against the cursor lying past the widths measured
            // at the last rebuild.
            for (int i = m_ScrollIndex; i < m_CursorIndex && i < m_CharWidths.Length; i++)
            {
                leftOffset += m_CharWidths[i] / ratio;
            }
            var tl = pivot.TransformToUpperLeft(size, arbitraryPivotOffset);
            var paddedTopLeft = new Vector3(tl.x + padding.left, tl.y - padding.top);
            var textOffset = leftOffset + m_LeftOffset / ratio + padding.left;

            var winWidthRatio = (view.uiCamera.pixelWidth * 1F) / view.fixedWidth;
            var winHeightRatio = (view.uiCamera.pixelHeight * 1F) / view.fixedHeight;

            var p = view.uiCamera.WorldToScreenPoint(this.transform.position);
            // WorldToScreenPoint counts Y from the bottom of the screen. Flipping it gives a
            // top-down Y for the composition position.
            p.y = Screen.height - p.y;
            var pos = new Vector2(p.x + (paddedTopLeft.x + textOffset) * winWidthRatio, p.y + (paddedTopLeft.y + size.y * 1.5f) * winHeightRatio);
            Input.compositionCursorPos = pos;
        }

        protected internal override void OnMouseUp(UIMouseEventParameter p)
        {
            if (!readOnly && p.buttons.IsFlagSet(UIMouseButton.Left))
            {
                // Opens the platform gamepad keyboard, always in single-line mode and limited to
                // maxLength. The event is used only when the keyboard actually opens.
                if (PlatformService.ShowGamepadTextInput(isPasswordField ? GamepadTextInputMode.TextInputModeHidden : GamepadTextInputMode.TextInputModeNormal, GamepadTextInputLineMode.TextInputLineModeSingleLine, "Input", maxLength, text))
                {
                    p.Use();
                    // The handler below unsubscribes itself, so each opened keyboard delivers one
                    // result.
                    PlatformService.eventSteamGamepadInputDismissed += OnSteamInputDismissed;
                }
            }
            base.OnMouseUp(p);
        }

        /// <summary>
        /// Receives the gamepad keyboard result. A null string leaves the text unchanged. Either
        /// way the cursor moves to the end and the field loses focus.
        /// </summary>
        private void OnSteamInputDismissed(string str)
        {
            PlatformService.eventSteamGamepadInputDismissed -= OnSteamInputDismissed;

            if (str != null)
            {
                text = str;
                // Assigning through the text setter truncates to maxLength and records an undo
                // step before submitting.
                OnSubmit();
            }

            MoveToEnd();
            Unfocus();
        }

        /// <summary>
        /// Extends the drag selection while the left button is held. Nothing happens unless the
        /// field has focus.
        /// </summary>
        protected internal override void OnMouseMove(UIMouseEventParameter p)
        {
            if (!readOnly && hasFocus && p.buttons.IsFlagSet(UIMouseButton.Left))
            {
                var index = GetCharIndexAt(p);
                if (index != m_CursorIndex)
                {
                    m_CursorIndex = index;
                    m_CursorShown = true;
                    Invalidate();
                    p.Use();

                    // Start and end are ordered, so dragging left of the anchor still keeps start
                    // at or before end.
                    m_SelectionStart = Mathf.Min(m_MouseSelectionAnchor, index);
                    m_SelectionEnd = Mathf.Max(m_MouseSelectionAnchor, index);
                    return;
                }
            }

            base.OnMouseMove(p);
        }

        /// <summary>
        /// Converts the hit position into a character index. In single-line mode it counts the
        /// visible characters whose right edge lies left of the pointer.
        /// </summary>
        private int GetCharIndexAt(UIMouseEventParameter p)
        {
            var position = GetHitPosition(p);
            var pixelRatio = PixelsToUnits();
            var index = 0;
            if (m_Multiline)
            {
                var lineIndex = GetLineByVerticalPosition(position.y);
                index = GetIndexByHorizontalPosition(position.x, lineIndex);
            }
            else
            {
                index = m_ScrollIndex;
                var textOffset = m_LeftOffset / pixelRatio + padding.left;
                // m_CharWidths are in render units. Dividing by the pixel ratio brings them to the
                // units of the hit position. For example, with width 10 per character, left
                // padding 2, no scroll and pointer x = 25, the right edges fall at 12, 22 and 32,
                // so the index is 2.
                for (int i = m_ScrollIndex; i < m_CharWidths.Length; i++)
                {
                    textOffset += m_CharWidths[i] / pixelRatio;
                    if (textOffset < position.x)
                    {
                        index++;
                    }
                }
            }

            return index;
        }

        #endregion

        #region Coroutine

        /// <summary>
        /// Toggles the cursor every cursorBlinkTime seconds while focused. In edit mode it does
        /// nothing.
        /// </summary>
        private IEnumerator MakeCursorBlink()
        {
            if (Application.isPlaying)
            {
                m_CursorShown = true;
                while (hasFocus)
                {
                    yield return new WaitForSeconds(cursorBlinkTime);
                    m_CursorShown = !m_CursorShown;
                    Invalidate();
                }
                // The cursor is left hidden once focus is gone.
                m_CursorShown = false;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Clear any selected text
        /// </summary>
        public void ClearSelection()
        {
            // Collapses the selection to 0..0 rather than to the cursor. The drag anchor is reset
            // as well.
            m_SelectionStart = 0;
            m_SelectionEnd = 0;
            m_MouseSelectionAnchor = 0;
        }

        /// <summary>
        /// Move the cursor to the first character in the text field
        /// </summary>
        public void MoveToStart()
        {
            ClearSelection();
            SetCursorPos(0);
        }

        /// <summary>
        /// Move the cursor to the last character in the text field
        /// </summary>
        public void MoveToEnd()
        {
            ClearSelection();
            SetCursorPos(m_Text.Length);
        }

        /// <summary>
        /// Move the cursor to the next character in the text field, if not at last character
        /// </summary>
        public void MoveToNextChar()
        {
            ClearSelection();
            SetCursorPos(m_CursorIndex + 1);
        }

        /// <summary>
        /// Move the cursor to the previous character in the text field, if not at first character
        /// </summary>
        public void MoveToPreviousChar()
        {
            ClearSelection();
            SetCursorPos(m_CursorIndex - 1);
        }

        /// <summary>
        /// Move the cursor to the start of the next word in the text field, if not at
        /// last word
        /// </summary>
        public void MoveToNextWord()
        {
            // Each Move* method clears the selection first, because SetCursorPos does not.
            ClearSelection();
            if (m_CursorIndex == m_Text.Length) { return; }

            int index = FindNextWord(m_CursorIndex);
            SetCursorPos(index);
        }

        /// <summary>
        /// Move the cursor to the start of the previous word in the text field, if not at
        /// first word
        /// </summary>
        public void MoveToPreviousWord()
        {
            ClearSelection();
            if (m_CursorIndex == 0) { return; }

            int index = FindPreviousWord(m_CursorIndex);
            SetCursorPos(index);
        }

        /// <summary>
        /// Returns the start of the word before startIndex. Trailing separators are skipped first,
        /// then the search runs back to the previous separator. Whitespace, separator and
        /// punctuation characters all count as separators. For example, in "foo bar " index 8 gives
        /// 4.
        /// </summary>
        public int FindPreviousWord(int startIndex)
        {
            var newIndex = startIndex;
            for (; newIndex > 0; newIndex--)
            {
                var ch = m_Text[newIndex - 1];
                if (!char.IsWhiteSpace(ch) && !char.IsSeparator(ch) && !char.IsPunctuation(ch))
                {
                    break;
                }
            }

            // Reaching index 0 without a separator means the word starts the text.
            for (var i = newIndex; i >= 0; i--)
            {
                if (i == 0)
                {
                    newIndex = 0;
                    break;
                }

                var ch = m_Text[i - 1];
                if (char.IsWhiteSpace(ch) || char.IsSeparator(ch) || char.IsPunctuation(ch))
                {
                    newIndex = i;
                    break;
                }
            }

            return newIndex;
        }

        /// <summary>
        /// Returns the start of the next word after startIndex. The search finds the first
        /// separator at or after startIndex, then skips all consecutive separators. For example, in
        /// "foo bar" index 0 gives 4 and index 4 gives 7, the text length. An index at or past the
        /// end is returned unchanged.
        /// </summary>
        public int FindNextWord(int startIndex)
        {
            var length = m_Text.Length;
            var newIndex = startIndex;
            for (var i = newIndex; i < length; i++)
            {
                var ch = m_Text[i];
                if (char.IsWhiteSpace(ch) || char.IsSeparator(ch) || char.IsPunctuation(ch))
                {
                    newIndex = i;
                    break;
                }
                else if (i == length - 1)
                {
                    // No separator remains, so the result is the end of the text.
                    newIndex = length;
                }
            }
            while (newIndex < length)
            {
                var ch = m_Text[newIndex];
                if (!char.IsWhiteSpace(ch) && !char.IsSeparator(ch) && !char.IsPunctuation(ch))
                {
                    break;
                }
                newIndex++;
            }

            return newIndex;
        }

        /// <summary>
        /// Select the next word in the text field, moving the point, if not at
        /// last word
        /// </summary>
        public void MoveSelectionPointRightWord()
        {
            // Extends or shrinks the selection by a word. With no selection one starts at the
            // cursor. Otherwise the end that sits at the cursor moves. If the cursor is at neither
            // end, only the cursor moves.
            if (m_CursorIndex == m_Text.Length) { return; }

            int index = FindNextWord(m_CursorIndex);

            if (m_SelectionEnd == m_SelectionStart)
            {
                m_SelectionStart = m_CursorIndex;
                m_SelectionEnd = index;
            }
            else if (m_SelectionEnd == m_CursorIndex)
            {
                m_SelectionEnd = index;
            }
            else if (m_SelectionStart == m_CursorIndex)
            {
                m_SelectionStart = index;
            }

            SetCursorPos(index);
        }

        /// <summary>
        /// Select the previous word in the text field, moving the point, if not at
        /// first word
        /// </summary>
        public void MoveSelectionPointLeftWord()
        {
            if (m_CursorIndex == 0) { return; }

            int index = FindPreviousWord(m_CursorIndex);

            // Mirrors MoveSelectionPointRightWord, starting a new selection that ends at the
            // cursor.
            if (m_SelectionEnd == m_SelectionStart)
            {
                m_SelectionEnd = m_CursorIndex;
                m_SelectionStart = index;
            }
            else if (m_SelectionEnd == m_CursorIndex)
            {
                m_SelectionEnd = index;
            }
            else if (m_SelectionStart == m_CursorIndex)
            {
                m_SelectionStart = index;
            }

            SetCursorPos(index);
        }

        /// <summary>
        /// Select the next character in the text field, moving the point, if not at last character
        /// </summary>
        public void MoveSelectionPointRight()
        {
            if (m_CursorIndex == m_Text.Length) { return; }

            if (m_SelectionEnd == m_SelectionStart)
            {
                m_SelectionEnd = m_CursorIndex + 1;
                m_SelectionStart = m_CursorIndex;
            }
            else if (m_SelectionEnd == m_CursorIndex)
            {
                m_SelectionEnd++;
            }
            else if (m_SelectionStart == m_CursorIndex)
            {
                m_SelectionStart++;
            }

            SetCursorPos(m_CursorIndex + 1);
        }

        /// <summary>
        /// Select the previous character in the text field, moving the point, if not at
        /// first character
        /// </summary>
        public void MoveSelectionPointLeft()
        {
            // Mirrors MoveSelectionPointRight, one character to the left.
            if (m_CursorIndex == 0) { return; }

            if (m_SelectionEnd == m_SelectionStart)
            {
                m_SelectionEnd = m_CursorIndex;
                m_SelectionStart = m_CursorIndex - 1;
            }
            else if (m_SelectionEnd == m_CursorIndex)
            {
                m_SelectionEnd--;
            }
            else if (m_SelectionStart == m_CursorIndex)
            {
                m_SelectionStart--;
            }

            SetCursorPos(m_CursorIndex - 1);
        }

        /// <summary>
        /// Deselect the selection range, and move the cursor to the end of that selection
        /// </summary>
        public void MoveToSelectionEnd()
        {
            var tmp = m_SelectionEnd;
            ClearSelection();
            SetCursorPos(tmp);
        }

        /// <summary>
        /// Deselect the selection range, and move the cursor to the beginning of that selection
        /// </summary>
        public void MoveToSelectionStart()
        {
            var tmp = m_SelectionStart;
            ClearSelection();
            SetCursorPos(tmp);
        }

        /// <summary>
        /// Select all the text in the text field
        /// </summary>
        public void SelectAll()
        {
            // The cursor goes to the start and the view scrolls back to the first character.
            m_SelectionStart = 0;
            m_SelectionEnd = m_Text.Length;
            m_ScrollIndex = 0;
            SetCursorPos(0);
        }

        /// <summary>
        /// Select all the text from current cursor position to the start, moving the point
        /// </summary>
        public void SelectToStart()
        {
            if (m_CursorIndex == 0) { return; }

            // A new selection is anchored at the cursor.
            if (m_SelectionEnd == m_SelectionStart)
            {
                m_SelectionEnd = m_CursorIndex;
            }
            else if (m_SelectionEnd == m_CursorIndex)
            {
                // The cursor was at the selection end, so the old start becomes the fixed end
                // before the start moves to 0.
                m_SelectionEnd = m_SelectionStart;
            }
            m_SelectionStart = 0;
            SetCursorPos(0);
        }

        /// <summary>
        /// Select all the text from current cursor position to the end, moving the point
        /// </summary>
        public void SelectToEnd()
        {
            if (m_CursorIndex == m_Text.Length) { return; }

            if (m_SelectionEnd == m_SelectionStart)
            {
                m_SelectionStart = m_CursorIndex;
            }
            else if (m_SelectionStart == m_CursorIndex)
            {
                // The cursor was at the selection start, so the old end becomes the fixed start
                // before the end moves to the text length.
                m_SelectionStart = m_SelectionEnd;
            }
            m_SelectionEnd = m_Text.Length;
            SetCursorPos(m_Text.Length);
        }

        /// <summary>
        /// Select the alphanumeric word at the given index in the text field
        /// </summary>
        /// <param name="index">Index of character to select</param>
        public void SelectWordAtIndex(int index)
        {
            // Empty text selects nothing and leaves the cursor alone.
            if (m_Text.Length == 0) { return; }
            // Indexes past the end are clamped to the last character, so a double-click right of
            // the text selects the last word.
            index = Mathf.Max(Mathf.Min(m_Text.Length - 1, index), 0);
            char ch = m_Text[index];
            // A non-alphanumeric character is selected on its own, one character wide.
            if (!char.IsLetterOrDigit(ch))
            {
                m_SelectionStart = index;
                m_SelectionEnd = index + 1;
                m_MouseSelectionAnchor = 0;
            }
            else
            {
                m_SelectionStart = index;
                // Expands left while the preceding characters are letters or digits.
                for (int i = index; i > 0; i--)
                {
                    if (!char.IsLetterOrDigit(m_Text[i - 1])) { break; }
                    m_SelectionStart--;
                }

                m_SelectionEnd = index;
                // m_SelectionEnd is exclusive, one past the last letter or digit.
                for (int i = index; i < m_Text.Length; i++)
                {
                    if (!char.IsLetterOrDigit(m_Text[i])) { break; }
                    m_SelectionEnd = i + 1;
                }
            }
            // The cursor is placed at the selection start, directly and without SetCursorPos.
            m_CursorIndex = m_SelectionStart;
            Invalidate();
        }

        #endregion

        #region Copy, Paste & Text deletion

        /// <summary>
        /// Copy selection to clipboard, and delete selection
        /// </summary>
        private void CutSelectionToClipboard()
        {
            // The copy runs before the delete, so the clipboard receives the text about to be
            // removed.
            CopySelectionToClipboard();
            DeleteSelection();
        }

        /// <summary>
        /// Copy selected text to clipboard
        /// </summary>
        private void CopySelectionToClipboard()
        {
            if (m_SelectionStart == m_SelectionEnd) { return; }

            Clipboard.text = m_Text.Substring(m_SelectionStart, selectionLength);
        }

        /// <summary>
        /// Paste text at current position
        /// </summary>
        /// <param name="clipData">Text to paste</param>
        private void PasteAtCursor(string clipData)
        {
            // Replaces the selection, then inserts the clipboard text at the cursor. The deletion
            // and the insertion each fire OnTextChanged, so undo takes two steps.
            DeleteSelection();

            var builder = new StringBuilder(m_Text.Length + clipData.Length);
            builder.Append(m_Text);
            var length = clipData.Length;
            for (var i = 0; i < length; i++)
            {
                var ch = clipData[i];
                // Characters below space are dropped, which includes line breaks and tabs. Pasting
                // therefore never adds lines to a multiline field.
                if (ch >= ' ')
                {
                    builder.Insert(m_CursorIndex++, ch);
                }
            }
            // The cut to maxLength happens after insertion. The cursor may lie past the new end,
            // and SetCursorPos clamps it. For example, 8 characters with a limit of 10 and a
            // 5-character paste at the end give 13, cut to 10, with the cursor clamped to 10.
            builder.Length = Mathf.Min(builder.Length, maxLength);

            m_Text = builder.ToString();

            OnTextChanged();
            SetCursorPos(m_CursorIndex);
        }

        /// <summary>
        /// Move the cursor to a specific index, and clear selection
        /// </summary>
        /// <param name="index">New cursor index</param>
        private void SetCursorPos(int index)
        {
            // Clamps the index to [0, text length]. The selection is left as is, so callers that
            // mean to collapse it clear it themselves.
            index = Mathf.Max(0, Mathf.Min(m_Text.Length, index));
            // An unchanged index leaves scroll and cursor visibility untouched.
            if (index == m_CursorIndex) { return; }

            m_CursorIndex = index;
            m_CursorShown = hasFocus;
            // Only scrolls back to keep the cursor from sitting left of the view. Scrolling
            // forward happens in RenderText.
            m_ScrollIndex = Mathf.Min(m_ScrollIndex, m_CursorIndex);
            Invalidate();
        }

        /// <summary>
        /// Delete any selected text
        /// </summary>
        private void DeleteSelection()
        {
            // The cursor is moved before ClearSelection because it needs m_SelectionStart. In the
            // reverse order it would jump to 0.
            if (m_SelectionStart == m_SelectionEnd) { return; }

            m_Text = m_Text.Remove(m_SelectionStart, selectionLength);

            SetCursorPos(m_SelectionStart);
            ClearSelection();
            OnTextChanged();
            Invalidate();
        }

        /// <summary>
        /// Delete character after cursor
        /// </summary>
        private void DeleteNextChar()
        {
            ClearSelection();
            if (m_CursorIndex >= m_Text.Length) { return; }

            m_Text = m_Text.Remove(m_CursorIndex, 1);
            m_CursorShown = true;
            OnTextChanged();
            Invalidate();
        }

        /// <summary>
        /// Delete character before current position
        /// </summary>
        private void DeletePreviousChar()
        {
            // With a selection, Backspace removes just the selection and leaves the cursor at its
            // start.
            if (m_SelectionStart != m_SelectionEnd)
            {
                var pos = m_SelectionStart;
                DeleteSelection();
                SetCursorPos(pos);
                return;
            }

            // This point is reached only with an empty selection, so the clear is a no-op kept for
            // symmetry with the other deletes.
            ClearSelection();
            if (m_CursorIndex == 0) { return; }

            m_Text = m_Text.Remove(m_CursorIndex - 1, 1);
            m_CursorIndex--;
            m_CursorShown = true;
            OnTextChanged();
            Invalidate();
        }

        /// <summary>
        /// Delete from the cursor to the start of the next word
        /// </summary>
        private void DeleteNextWord()
        {
            ClearSelection();
            if (m_CursorIndex == m_Text.Length) { return; }

            int newIndex = FindNextWord(m_CursorIndex);
            // A word search that makes no progress removes everything after the cursor.
            if (newIndex == m_CursorIndex)
                newIndex = m_Text.Length;

            m_Text = m_Text.Remove(m_CursorIndex, newIndex - m_CursorIndex);
            OnTextChanged();
            Invalidate();
        }

        /// <summary>
        /// Delete from cursor to the start of the closest word to the left
        /// </summary>
        private void DeletePreviousWord()
        {
            ClearSelection();
            if (m_CursorIndex == 0) { return; }

            // Deletes back to the start of the previous word. A search that makes no progress
            // removes everything before the cursor.
            int newIndex = FindPreviousWord(m_CursorIndex);
            if (newIndex == m_CursorIndex)
                newIndex = 0;

            m_Text = m_Text.Remove(newIndex, m_CursorIndex - newIndex);
            OnTextChanged();
            // Called after the removal, so the clamp uses the shortened text.
            SetCursorPos(newIndex);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Called when a UIComponent is created on an existing GameObject. Sets the default size if none is set.
        /// Initfields set to ensure control is rendered.
        /// </summary>
        public override void OnEnable()
        {
            if (padding == null)
            {
                this.padding = new RectOffset();
            }

            base.OnEnable();

            // A zero size would give a field with no area to draw or click, so a 100 by 20 default
            // is used.
            if (size.magnitude == 0)
            {
                size = new Vector2(100, 20);
            }

            m_CursorShown = false;
            // Cursor and both scroll positions restart at 0 each time the component is enabled.
            m_CursorIndex = m_ScrollIndex = m_LineScrollIndex = 0;

            bool fontIsValid = (font != null) && font.isValid;
            // Only in play mode does a missing or invalid font fall back to the view's default
            // font.
            if (Application.isPlaying && !fontIsValid)
            {
                font = GetUIView().defaultFont;
            }
        }

        protected override void OnRebuildRenderData()
        {
            // Nothing is drawn without an atlas and a valid font. The previous render data is kept
            // in that case.
            if (atlas == null || font == null || !font.isValid) { return; }

            // The text buffer is reused when present. Otherwise a second buffer is added to
            // m_RenderData once.
            if (textRenderData != null)
            {
                textRenderData.Clear();
            }
            else
            {
                m_RenderData.Add(UIRenderData.Obtain());
            }
            renderData.material = atlas.material;
            textRenderData.material = atlas.material;
            // Background, selection and cursor go to renderData, and the glyphs go to
            // textRenderData. Both share the atlas material.
            RenderBackground();

            //Fills m_Lines with the char indexes of the beginning of the lines
            WrapText();
            //Renders text, selection and cursor
            RenderText();
        }

        /// <summary>
        /// Generates a string of password characters for password fields
        /// </summary>
        /// <param name="text">The text to be replaced with password characters</param>
        /// <returns></returns>
        private string PasswordDisplayText(string text)
        {
            // One mask character per character, so widths and wrapping match the masked display.
            // The passwordCharacter must not be empty here.
            return new string(passwordCharacter[0], text.Length);
        }

        /// <summary>
        /// Returns the background sprite's border when an atlas and sprite exist, and the text
        /// padding otherwise.
        /// </summary>
        private RectOffset GetSelectionPadding()
        {
            if (atlas == null)
            {
                return padding;
            }

            var spriteInfo = GetBackgroundSprite();

            if (spriteInfo == null)
            {
                return padding;
            }

            return spriteInfo.border;
        }

        public override void Update()
        {
            base.Update();

            // Required for IME to render correctly while typing
            if (!string.IsNullOrEmpty(Input.compositionString))
            {
                // An active composition is redrawn every frame, because typing into the IME does
                // not go through this field's key handlers.
                Invalidate();
            }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Method that renders the field text
        /// </summary>
        private void RenderText()
        {
            // Lays out and draws the visible part of the text. In multiline mode it scrolls by
            // lines. In single-line mode it scrolls by characters so the cursor stays visible. The
            // selection and cursor are drawn last.
            var pixelRatio = PixelsToUnits();
            var scaledSize = new Vector2(size.x - padding.horizontal, size.y - padding.vertical);

            var tl = pivot.TransformToUpperLeft(size, arbitraryPivotOffset);
            var offset = new Vector3(tl.x + padding.left, tl.y - padding.top, 0) * pixelRatio;

            // The pending IME composition is drawn as part of the text and is masked in password
            // fields.
            var wholeText = m_Text + compositionString;
            // An empty or null passwordCharacter shows the real text even when isPasswordField is
            // set.
            var textToRender = isPasswordField && !string.IsNullOrEmpty(passwordCharacter) ? PasswordDisplayText(wholeText) : wholeText;

            var color = isEnabled ? textColor : disabledTextColor;
            float textScaleMultiplier = GetTextScaleMultiplier();

            var renderableSize = scaledSize * pixelRatio;

            var lastVisibleLine = 0;

            // In multiline mode the visible line count is ceil(inner height / line height) - 1,
            // with a minimum of 1. For example, an inner height of 60 with lines of 16 gives
            // ceil(3.75) - 1 = 3.
            if (m_Multiline)
            {
                // Ensure that valid character position index is used
                m_CursorIndex = Mathf.Min(m_CursorIndex, textToRender.Length);

                // Text isn't scrolled horizontally in multiline mode
                m_ScrollIndex = 0;

                // Find how many lines are visible simultaneously
                var visibleLines = Mathf.Max(1, Mathf.CeilToInt((size.y - padding.vertical) / m_LineHeight) - 1);

                // Calculate where the scroll range should start and end
                var cursorLine = GetLineByIndex(m_CursorIndex, true);

                m_LineScrollIndex = Mathf.Min(m_LineScrollIndex, cursorLine);
                m_LineScrollIndex = Mathf.Max(m_LineScrollIndex, cursorLine - (visibleLines - 1));

                // Limited to existing lines, so short text draws fewer lines than fit.
                lastVisibleLine = Mathf.Min(m_LineScrollIndex + visibleLines - 1, m_Lines.Count - 1);
            }
            else
            {
                // Ensure that valid character position index is used
                m_CursorIndex = Mathf.Min(m_CursorIndex, textToRender.Length);
                // Horizontal scroll never passes the cursor or the end of the text.
                m_ScrollIndex = Mathf.Min(Mathf.Min(m_ScrollIndex, m_CursorIndex), textToRender.Length);

                // Reset line scroll index in case the text field has been changed from multiline
                m_LineScrollIndex = 0;
                m_LeftOffset = 0;

                switch (horizontalAlignment)
                {
                    case UIHorizontalAlignment.Left:
                        // Scroll forward as far as possible while keeping cursor visible
                        var w = 0f;
                        for (var i = m_ScrollIndex; i < m_CursorIndex; i++)
                        {
                            w += m_CharWidths[i];
                        }

                        // Drops leading characters until the width from the scroll position to the
                        // cursor fits. For example, with widths of 10, a renderable width of 35
                        // and the cursor at 5, scroll moves from 0 to 2, leaving a width of 30.
                        while (w >= renderableSize.x && m_ScrollIndex < m_CursorIndex)
                        {
                            w -= m_CharWidths[m_ScrollIndex++];
                        }

                        break;

                    case UIHorizontalAlignment.Center:
                    case UIHorizontalAlignment.Right:
                        // Centered and right-aligned text scrolls back from the cursor. It stops
                        // about 1.25 font sizes short of the full width, so room remains for the
                        // cursor.
                        m_ScrollIndex = Mathf.Max(0, Mathf.Min(m_CursorIndex, textToRender.Length - 1));
                        w = 0f;
                        var threshold = font.size * 1.25f * pixelRatio;
                        while (m_ScrollIndex > 0 && w < renderableSize.x - threshold)
                        {
                            w += m_CharWidths[--m_ScrollIndex];
                        }

                        // The offset places the visible run centered or at the right edge. It
                        // never goes below 0, so overlong text starts at the left padding.
                        var textWidth = textToRender.Length > 0 ? TextWidth(m_ScrollIndex, m_Text.Length) : 0;
                        if (horizontalAlignment == UIHorizontalAlignment.Center)
                        {
                            m_LeftOffset = Mathf.Max(0, (renderableSize.x - textWidth) * 0.5f);
                        }
                        else if (horizontalAlignment == UIHorizontalAlignment.Right)
                        {
                            m_LeftOffset = Mathf.Max(0, renderableSize.x - textWidth);
                        }
                        break;
                }
            }

            if (m_SelectionEnd != m_SelectionStart)
            {
                RenderSelection();
            }

            // In single-line mode both bounds are 0, so this runs once.
            for (var i = m_LineScrollIndex; i <= lastVisibleLine; i++)
            {
                using (UIFontRenderer textRenderer = font.ObtainRenderer())
                {
                    textRenderer.wordWrap = false;
                    textRenderer.maxSize = scaledSize;
                    textRenderer.pixelRatio = pixelRatio;
                    textRenderer.textScale = textScale * textScaleMultiplier;
                    textRenderer.characterSpacing = characterSpacing;
                    textRenderer.vectorOffset = offset;
                    textRenderer.multiLine = false;
                    textRenderer.textAlign = UIHorizontalAlignment.Left;
                    textRenderer.processMarkup = processMarkup;
                    textRenderer.colorizeSprites = colorizeSprites;

                    textRenderer.defaultColor = color;
                    textRenderer.bottomColor = useGradient ? bottomColor : (Color32?)null;
                    textRenderer.overrideMarkupColors = false;
                    textRenderer.opacity = CalculateOpacity();
                    textRenderer.outline = useOutline;
                    textRenderer.outlineSize = outlineSize;
                    textRenderer.outlineColor = outlineColor;
                    textRenderer.shadow = useDropShadow;
                    textRenderer.shadowColor = dropShadowColor;
                    textRenderer.shadowOffset = dropShadowOffset;

                    if (m_Multiline)
                    {
                        // Each line is drawn on its own. Lines step down by m_LineHeight from the
                        // first visible line, and each line has its own alignment offset.
                        var textSlice = textToRender.Substring(m_Lines[i], LineLength(i));
                        var lineOffset = new Vector3(CalculateLineLeftOffset(i), -(i - m_LineScrollIndex) * m_LineHeight * pixelRatio);
                        var vectorOffset = offset + lineOffset;
                        textRenderer.vectorOffset = vectorOffset;

                        textRenderer.Render(textSlice, textRenderData);
                    }
                    else
                    {
                        // Applied once, because the single-line case draws only one slice.
                        offset.x += m_LeftOffset;
                        textRenderer.vectorOffset = offset;

                        textRenderer.Render(textToRender.Substring(m_ScrollIndex), textRenderData);
                    }
                }
            }

            // The cursor is hidden while a selection exists, even during a blink-on phase.
            if (m_CursorShown && m_SelectionEnd == m_SelectionStart)
            {
                RenderCursor();
            }
        }

        /// <summary>
        /// Draws one box per visible line that the selection covers. Nothing is drawn without a
        /// selection sprite and an atlas.
        /// </summary>
        private void RenderSelection()
        {
            if (string.IsNullOrEmpty(selectionSprite) || atlas == null) { return; }

            var pixelRatio = PixelsToUnits();

            var tl = pivot.TransformToUpperLeft(size, arbitraryPivotOffset);
            var start = (tl + new Vector3(padding.left, -padding.top)) * pixelRatio;
            var textSize = new Vector3(size.x - padding.horizontal, size.y - padding.vertical) * pixelRatio;
            // Lines scrolled off above the view are skipped.
            var firstLine = Mathf.Max(GetLineByIndex(m_SelectionStart), m_LineScrollIndex);

            //Clamping the selection end point inside visible lines
            var lastLine = Mathf.Min(
                Mathf.FloorToInt((size.y - padding.vertical) / m_LineHeight) + m_LineScrollIndex,
                m_Lines.Count - 1);

            // The last box is limited to the lines that fit in the field and to the line holding
            // the selection end.
            lastLine = Mathf.Min(GetLineByIndex(m_SelectionEnd), lastLine);

            for (var line = firstLine; line <= lastLine; line++)
            {
                var offset = CalculateLineLeftOffset(line);
                var charIndex = m_Lines[line] + m_ScrollIndex;
                var left = 0f;
                // A selection starting on an earlier line makes the box begin at the line's left
                // edge.
                if (m_SelectionStart < m_Lines[line])
                {
                    left = start.x + offset;
                }
                else
                {
                    left = start.x + offset + TextWidth(charIndex, m_SelectionStart);
                }

                var top = start.y - (line - m_LineScrollIndex) * m_LineHeight * pixelRatio;
                // The bottom is limited to the inner area, so a partly visible last line is not
                // drawn below the field.
                var bottom = Mathf.Max(start.y - textSize.y, top - m_LineHeight * pixelRatio);

                float right = 0f;
                // A selection continuing past this line fills to the line's end. Otherwise the box
                // stops at the selection end, no wider than the field.
                if (m_SelectionEnd > m_Lines[line] + LineLength(line))
                {
                    right = start.x + offset + TextWidth(charIndex, m_Lines[line] + LineLength(line));
                }
                else
                {
                    right = Mathf.Min(start.x + offset + TextWidth(charIndex, this.selectionEnd), start.x + textSize.x);
                }
                RenderSelectionBox(left, top, right, bottom);
            }
        }

        /// <summary>
        /// Adds a quad in the selection color. Its vertex order tl, tr, br, bl must match the index
        /// pattern that AddTriangles adds.
        /// </summary>
        private void RenderSelectionBox(float left, float top, float right, float bottom)
        {
            // Indices are added before the vertices so the base index is this quad's first vertex.
            AddTriangles(renderData.triangles, renderData.vertices.Count);

            var tl = new Vector3(left, top);
            var tr = new Vector3(right, top);
            var bl = new Vector3(left, bottom);
            var br = new Vector3(right, bottom);

            renderData.vertices.Add(tl);
            renderData.vertices.Add(tr);
            renderData.vertices.Add(br);
            renderData.vertices.Add(bl);

            var color = ApplyOpacity(selectionBackgroundColor);
            renderData.colors.Add(color);
            renderData.colors.Add(color);
            renderData.colors.Add(color);
            renderData.colors.Add(color);

            // Clamp selection to produce a solid colored box
            var selectionInfo = atlas[selectionSprite];
            var r = selectionInfo.region;
            // tuh and tuv are the UV size of one sprite pixel. The UVs are inset by that much on
            // each side.
            var tuh = r.width / selectionInfo.pixelSize.x;
            var tuv = r.height / selectionInfo.pixelSize.y;

            renderData.uvs.Add(new Vector2(r.x + tuh, r.yMax - tuv));
            renderData.uvs.Add(new Vector2(r.xMax - tuh, r.yMax - tuv));
            renderData.uvs.Add(new Vector2(r.xMax - tuh, r.y + tuv));
            renderData.uvs.Add(new Vector2(r.x + tuh, r.y + tuv));
        }

        /// <summary>
        /// Draws the cursor with the selection sprite as its texture. Without that sprite or an
        /// atlas no cursor is drawn.
        /// </summary>
        private void RenderCursor()
        {
            if (string.IsNullOrEmpty(selectionSprite) || atlas == null) { return; }

            var pixelRatio = PixelsToUnits();
            var start = m_Pivot.TransformToUpperLeft(size, arbitraryPivotOffset) * pixelRatio;

            var curLine = GetLineByIndex(m_CursorIndex, true);
            var curTop = -padding.top * pixelRatio - (curLine - m_LineScrollIndex) * m_LineHeight * pixelRatio;
            // The same x as the text: the line alignment offset plus the width from the scrolled
            // line start to the cursor plus left padding.
            var curLeft = (CalculateLineLeftOffset(curLine) + TextWidth(m_Lines[curLine] + m_ScrollIndex, m_CursorIndex) + padding.left * pixelRatio).Quantize(pixelRatio);

            // The width in pixels scales with the view ratio.
            var curWidth = pixelRatio * GetUIView().ratio * cursorWidth;

            // The cursor is one line tall in multiline mode and spans the inner height in
            // single-line mode. It is never taller than the inner area.
            var maxHeight = m_Multiline ? Mathf.Min(m_LineHeight * pixelRatio, (size.y - padding.vertical) * pixelRatio) : (size.y - padding.vertical) * pixelRatio;
            var tl = new Vector3(curLeft, curTop) + start;
            var tr = new Vector3(curLeft + curWidth, curTop) + start;
            var bl = new Vector3(curLeft, curTop - maxHeight) + start;
            var br = new Vector3(curLeft + curWidth, curTop - maxHeight) + start;

            RenderCursorAt(tl, tr, bl, br);
        }

        /// <summary>
        /// Adds the cursor quad with the full sprite region as UVs, tinted with textColor.
        /// </summary>
        private void RenderCursorAt(Vector3 tl, Vector3 tr, Vector3 bl, Vector3 br)
        {
            var vertices = renderData.vertices;
            var triangles = renderData.triangles;
            var uvs = renderData.uvs;
            var colors = renderData.colors;

            AddTriangles(triangles, vertices.Count);

            vertices.Add(tl);
            vertices.Add(tr);
            vertices.Add(br);
            vertices.Add(bl);

            var color = ApplyOpacity(textColor);

            colors.Add(color);
            colors.Add(color);
            colors.Add(color);
            colors.Add(color);

            var selectionInfo = atlas[selectionSprite];
            var r = selectionInfo.region;

            uvs.Add(new Vector2(r.x, r.yMax));
            uvs.Add(new Vector2(r.xMax, r.yMax));
            uvs.Add(new Vector2(r.xMax, r.y));
            uvs.Add(new Vector2(r.x, r.y));
        }

        /// <summary>
        /// Adds the shared quad index pattern offset by baseIndex. It must run before the quad's
        /// vertices are added.
        /// </summary>
        private void AddTriangles(PoolList<int> triangles, int baseIndex)
        {
            for (var i = 0; i < kTriangleIndices.Length; i++)
            {
                triangles.Add(kTriangleIndices[i] + baseIndex);
            }
        }

        #endregion

        #region Text wrapping and Cursor navigation

        /// <summary>
        /// Wraps text, updates char width array and assigns lines by filling line array with first char indexes
        /// </summary>
        private void WrapText()
        {
            // Measures each displayed character and rebuilds m_Lines. It must run before
            // RenderText, which reads both.
            m_LineHeight = font.lineHeight;
            var pixelRatio = PixelsToUnits();
            var scaledSize = new Vector2(size.x - padding.horizontal, size.y - padding.vertical);
            var tl = pivot.TransformToUpperLeft(size, arbitraryPivotOffset);
            var offset = new Vector3(tl.x + padding.left, tl.y - padding.top, 0f) * pixelRatio;
            var wholeText = m_Text + compositionString;
            // Widths are measured on the masked text including the IME composition, so layout
            // matches what is drawn.
            var textToRender = isPasswordField && !string.IsNullOrEmpty(passwordCharacter) ? PasswordDisplayText(wholeText) : wholeText;
            var color = isEnabled ? textColor : disabledTextColor;
            var textScaleMultiplier = GetTextScaleMultiplier();

            using (var textRenderer = font.ObtainRenderer())
            {
                textRenderer.wordWrap = false;
                textRenderer.maxSize = scaledSize;
                textRenderer.pixelRatio = PixelsToUnits();
                textRenderer.textScale = textScale * textScaleMultiplier;
                textRenderer.characterSpacing = characterSpacing;
                textRenderer.vectorOffset = offset;
                textRenderer.multiLine = false;
                textRenderer.textAlign = UIHorizontalAlignment.Left;
                textRenderer.processMarkup = processMarkup;
                textRenderer.colorizeSprites = colorizeSprites;
                textRenderer.defaultColor = color;
                textRenderer.bottomColor = (useGradient ? bottomColor : (Color32?)null);
                textRenderer.overrideMarkupColors = false;
                textRenderer.opacity = CalculateOpacity();
                textRenderer.outline = useOutline;
                textRenderer.outlineSize = outlineSize;
                textRenderer.outlineColor = outlineColor;
                textRenderer.shadow = useDropShadow;
                textRenderer.shadowColor = dropShadowColor;
                textRenderer.shadowOffset = dropShadowOffset;

                // One width per character of the displayed text, in render units.
                m_CharWidths = textRenderer.GetCharacterWidths(textToRender);
                m_LineHeight = font.lineHeight;
            }

            if (m_Multiline)
            {
                var words = GetWords();
                var breaks = CalculateLineBreaks(words);
                m_Lines = breaks;
            }
            else
            {
                // A single-line field always has exactly one line starting at 0.
                m_Lines = new List<int>();
                m_Lines.Add(0);
            }
        }

        /// <summary>
        /// Calculates line breaks and fills line array with first char indexes
        /// </summary>
        /// <param name="words">Array of word starting indexes</param>
        private List<int> CalculateLineBreaks(List<int> words)
        {
            // Builds the line start list. A word is wrapped when the width from the line start to
            // the next word start reaches the field width. A word wider than a whole line is then
            // split by characters.
            var lines = new List<int>();
            lines.Add(0);
            var line = 0;
            var fieldSize = (size.x - padding.horizontal) * PixelsToUnits();

            //Go through all words in text, wrapping with each word separately
            for (int i = 0, length = words.Count; i < length; i++)
            {
                //No words left - assuming char indexes are always incremented
                if (words[i] == m_Text.Length)
                {
                    break;
                }

                //Defining the char index of the next word: either from the next array field or from the string end, if all words has been processed
                int endIndex = (i == length - 1) ? m_Text.Length : words[i + 1];

                // A line break entry starts the next line right after the '\n'. The '\n' itself
                // stays at the end of the previous line.
                if (m_Text[words[i]] == '\n')
                {
                    lines.Add(words[i] + 1);
                    line++;
                    continue;
                }

                // The measured range runs up to the next word start, so it includes the separators
                // that follow this word.
                if (TextWidth(lines[line], endIndex) >= fieldSize)
                {
                    //If it goes over the text field limits, go to the next line
                    if (words[i] != lines[line])
                    {
                        // A word that already starts its line is not moved. Adding it again would
                        // create an empty line.
                        lines.Add(words[i]);
                        line++;
                    }

                    //Checking each char to avoid big words overflow
                    var lineStart = lines[line];
                    // Splits where the width reaches the field width, measuring from the newest
                    // line start. For example, with a width of 25, characters 10 wide and a
                    // 6-character word at 0, the lines become [0, 2, 4].
                    for (int charIndex = lineStart; charIndex < endIndex; charIndex++)
                    {
                        if (TextWidth(lines[line], charIndex + 1) >= fieldSize)
                        {
                            lines.Add(charIndex);
                            line++;
                        }
                    }
                }
            }
            return lines;
        }

        /// <summary>
        /// Returns first char indexes of words in string
        /// </summary>
        /// <returns></returns>
        private List<int> GetWords()
        {
            // Returns word starts and line break positions in ascending order, always beginning
            // with 0.
            var words = new List<int>();
            words.Add(0);

            var searchStart = 0;
            var lastWord = false;
            while (!lastWord)
            {
                //Search for next word and move to it even without pushing it to array because we need the line break chars position
                var wordStart = FindNextWord(searchStart);

                //Going through all line breaks between current and next word, pushing the line break char indexes to words array
                for (var lineBreak = FindNextLineBreak(searchStart); lineBreak < wordStart; lineBreak = FindNextLineBreak(lineBreak + 1))
                {
                    //Skip the line break at start because there is already the same index in words array
                    if (lineBreak != 0)
                    {
                        words.Add(lineBreak);
                    }
                }

                //Check if we are on the last word
                if (wordStart == m_Text.Length)
                {
                    lastWord = true;
                }
                else
                {
                    words.Add(wordStart);
                    searchStart = wordStart;
                }
            }
            return words;
        }

        /// <summary>
        /// Find the next line break character
        /// </summary>
        private int FindNextLineBreak(int start)
        {
            // Returns the index of the next '\n' at or after start, or the text length when there
            // is none.
            var lineBreak = start;
            for (; lineBreak < m_Text.Length; lineBreak++)
            {
                if (m_Text[lineBreak] == '\n')
                {
                    break;
                }
            }
            return lineBreak;
        }

        /// <summary>
        /// Returns the length of line in chars (including line breaks)
        /// </summary>
        /// <param name="line">Index of the line</param>
        private int LineLength(int line)
        {
            // A line's length includes its trailing '\n'. The last line runs to the end of the
            // text. Out-of-range lines have length 0.
            var countLines = m_Lines.Count;
            if (line < 0 || line >= countLines)
            {
                return 0;
            }

            if (line == countLines - 1)
            {
                return m_Text.Length - m_Lines[line];
            }

            return (m_Lines[line + 1]) - m_Lines[line];
        }

        /// <summary>
        /// Calculates the width of text in pixels using m_CharWidths array
        /// </summary>
        /// <param name="begin">Start character index</param>
        /// <param name="end">End character index</param>
        private float TextWidth(int begin, int end)
        {
            // Sums widths over the half-open range [begin, end). An empty, reversed or
            // out-of-range range gives 0.
            if (begin < 0 || end > m_Text.Length || end <= begin)
            {
                return 0;
            }

            var width = 0f;
            for (int i = begin; i < end; i++)
            {
                //In the last case there is no such index in m_CharWidths
                if (i == m_Text.Length)
                {
                    break;
                }
                width += m_CharWidths[i];
            }
            return width;
        }

        /// <summary>
        /// Returns the line index by char index
        /// </summary>
        /// <param name="index">Char index</param>
        /// <param name="cursor">
        /// If set to <c>true</c> it defines cursor and affects the calculated line index value
        /// if cursor is at the end of the line that is full (so, doesn't contain any line breaking characters)
        /// </param>
        private int GetLineByIndex(int index, bool cursor = false)
        {
            // The end of the text always maps to the last line.
            var countLines = m_Lines.Count;

            //Last index
            if (index == m_Text.Length)
            {
                return countLines - 1;
            }

            var result = 0;
            //Check all lines to find the correct char index
            for (; result < countLines; result++)
            {
                //Checking that the index hasn't gone to the next line
                if (index < m_Lines[result] + LineLength(result))
                {
                    break;
                }
            }


            // When vertical movement left the cursor at the end of a wrapped line, its index
            // equals the next line's start. The flag keeps it on the earlier line.
            if (cursor && m_CursorAtEndOfLine && index == m_Lines[result] && LineLength(result) > 0)
            {
                return Mathf.Max(0, result - 1);
            }
            else
            {
                // Every lookup that doesn't take the branch above clears the flag, including
                // lookups with cursor false.
                m_CursorAtEndOfLine = false;
            }

            return result;
        }

        /// <summary>
        /// Returns the alignment offset of a line in render units. Single-line fields use
        /// m_LeftOffset from RenderText instead.
        /// </summary>
        private float CalculateLineLeftOffset(int line)
        {
            if (!m_Multiline)
            {
                return m_LeftOffset;
            }

            var textWidth = TextWidth(m_Lines[line], m_Lines[line] + LineLength(line));
            var fieldSize = (size.x - padding.horizontal) * PixelsToUnits();
            var leftOffset = 0f;

            switch (horizontalAlignment)
            {
                case UIHorizontalAlignment.Left:
                    leftOffset = 0f;
                    break;

                case UIHorizontalAlignment.Center:
                    leftOffset = Mathf.Max(0, (fieldSize - textWidth) * 0.5f);
                    break;

                case UIHorizontalAlignment.Right:
                    leftOffset = Mathf.Max(0, fieldSize - textWidth);
                    break;
            }

            return leftOffset;
        }

        /// <summary>
        /// Move the cursor to the line above in the text field
        /// </summary>
        public void MoveToUpChar()
        {
            ClearSelection();
            var newIndex = FindUpperIndex(m_CursorIndex);
            SetCursorPos(newIndex);
        }

        /// <summary>
        /// Move the cursor to the line below in the text field
        /// </summary>
        public void MoveToDownChar()
        {
            ClearSelection();
            var newIndex = FindLowerIndex(m_CursorIndex);
            SetCursorPos(newIndex);
        }

        /// <summary>
        /// Select the line below in the text field, moving the point
        /// </summary>
        public void MoveSelectionPointDown()
        {
            // Moving down past the fixed start makes the old end the new start, so start stays at
            // or before end.
            var newIndex = FindLowerIndex(m_CursorIndex);

            if (m_SelectionEnd == m_SelectionStart)
            {
                m_SelectionEnd = newIndex;
                m_SelectionStart = m_CursorIndex;
            }
            else if (m_SelectionEnd == m_CursorIndex)
            {
                m_SelectionEnd = newIndex;
            }
            else if (m_SelectionStart == m_CursorIndex)
            {
                // Crossing the fixed end swaps the roles of the two ends.
                if (newIndex <= m_SelectionEnd)
                {
                    m_SelectionStart = newIndex;
                }
                else
                {
                    m_SelectionStart = m_SelectionEnd;
                    m_SelectionEnd = newIndex;
                }
            }

            SetCursorPos(newIndex);
        }

        /// <summary>
        /// Select the line above in the text field, moving the point
        /// </summary>
        public void MoveSelectionPointUp()
        {
            // Mirrors MoveSelectionPointDown, moving up one line.
            var newIndex = FindUpperIndex(m_CursorIndex);

            if (m_SelectionEnd == m_SelectionStart)
            {
                m_SelectionStart = newIndex;
                m_SelectionEnd = m_CursorIndex;
            }
            else if (m_SelectionStart == m_CursorIndex)
            {
                m_SelectionStart = newIndex;
            }
            else if (m_SelectionEnd == m_CursorIndex)
            {
                // Crossing the fixed start swaps the roles of the two ends.
                if (newIndex >= m_SelectionStart)
                {
                    m_SelectionEnd = newIndex;
                }
                else
                {
                    m_SelectionEnd = m_SelectionStart;
                    m_SelectionStart = newIndex;
                }
            }

            SetCursorPos(newIndex);
        }

        /// <summary>
        /// Finds the next char index moving one line down
        /// </summary>
        /// <param name="index">Char index</param>
        private int FindLowerIndex(int index)
        {
            // Moving down from the last line jumps to the end of the text.
            var line = GetLineByIndex(index, true);

            //Last line
            if (line >= m_Lines.Count - 1)
            {
                return m_Text.Length;
            }

            // Keeps the horizontal position, so the cursor lands near the same column on the next
            // line.
            var traveled = GetHorizontalPositionByIndex(index);
            var newIndex = GetIndexByHorizontalPosition(traveled, line + 1);

            return newIndex;
        }

        /// <summary>
        /// Finds the next char index moving one line up
        /// </summary>
        /// <param name="index">Char index</param>
        private int FindUpperIndex(int index)
        {
            // Moving up from the first line jumps to the start of the text.
            var line = GetLineByIndex(index, true);

            //First line
            if (line <= 0)
            {
                return 0;
            }

            var traveled = GetHorizontalPositionByIndex(index);
            var newIndex = GetIndexByHorizontalPosition(traveled, line - 1);

            return newIndex;
        }

        /// <summary>
        /// Finds char index by horizontal position and line
        /// </summary>
        /// <param name="position">Destination horizontal position</param>
        /// <param name="line">Destination line</param>
        private int GetIndexByHorizontalPosition(float position, int line)
        {
            //Pulling to the borders
            if (line < 0)
            {
                // Lines above the first map to 0, and lines past the last map to the text length.
                return 0;
            }

            if (line >= m_Lines.Count)
            {
                return m_Text.Length;
            }

            var ratio = PixelsToUnits();

            //Starting at the padding left border and line start and moving forward until we get to the destination position
            var traveledTo = padding.left + CalculateLineLeftOffset(line) / ratio;
            var index = m_Lines[line];
            var indexBound = m_Lines[line] + LineLength(line);
            // Works in component units, the same units GetHorizontalPositionByIndex uses.
            for (; index < indexBound; index++)
            {
                // Stops at the first character whose right edge passes the position, or at a '\n'
                // so the cursor stays before the break.
                traveledTo += m_CharWidths[index] / ratio;

                //Is this the char at the destination position?
                if (traveledTo > position || m_Text[index] == '\n')
                {
                    break;
                }
            }

            // Running off the end of a wrapped line sets m_CursorAtEndOfLine, so the cursor is
            // drawn on this line.
            if (index == indexBound)
            {
                m_CursorAtEndOfLine = true;
            }

            return index;
        }

        /// <summary>
        /// Get the horizontal position of the cursor by the char index
        /// </summary>
        /// <param name="index">The char index</param>
        private float GetHorizontalPositionByIndex(int index)
        {
            // Returns the x of the index in component units, including left padding and the line's
            // alignment offset.
            var line = GetLineByIndex(index);

            var ratio = PixelsToUnits();
            var position = CalculateLineLeftOffset(line) / ratio + padding.left;

            //Sum widths from the start of the line to index position
            for (int i = m_Lines[line]; i < index; i++)
            {
                position += m_CharWidths[i] / ratio;
            }

            return position;
        }

        /// <summary>
        /// Insert line break character at current position
        /// </summary>
        private void AddLineBreak()
        {
            // The length check runs before the selection is deleted. A full field ignores Enter
            // even when a selection is present.
            if (m_Text.Length < maxLength)
            {
                DeleteSelection();
                if (m_CursorIndex == m_Text.Length)
                {
                    m_Text += '\n';
                }
                else
                {
                    m_Text = m_Text.Insert(m_CursorIndex, '\n'.ToString());
                }

                m_CursorIndex++;

                OnTextChanged();
                Invalidate();
            }
        }

        private int GetLineByVerticalPosition(float position)
        {
            var line = m_LineScrollIndex + Mathf.FloorToInt((position - padding.top) / m_LineHeight) + m_ScrollIndex;
            // The result is clamped to existing lines.
            line = Mathf.Min(line, m_Lines.Count - 1);
            line = Mathf.Max(line, 0);
            return line;
        }

        #endregion

        #region Internal fields

        /// <summary>
        /// Selection is the half-open range [start, end) with start &lt;= end. Equal values mean no
        /// selection.
        /// </summary>
        private int m_SelectionStart;
        private int m_SelectionEnd;
        private int m_MouseSelectionAnchor;
        private int m_ScrollIndex;
        private int m_LineScrollIndex;
        /// <summary>
        /// Insertion point, between 0 and the text length.
        /// </summary>
        private int m_CursorIndex;

        [SerializeField]
        protected bool m_AcceptsTab;
        [SerializeField]
        protected bool m_IsPasswordField;
        [SerializeField]
        protected bool m_ReadOnly;
        [SerializeField]
        protected bool m_SelectOnFocus;
        [SerializeField]
        protected bool m_NumericalOnly;
        [SerializeField]
        protected bool m_AllowFloats;
        [SerializeField]
        protected bool m_AllowNegative;
        [SerializeField]
        protected bool m_Multiline;

        /// <summary>
        /// Alignment offset of single-line text in render units, set in RenderText.
        /// </summary>
        private float m_LeftOffset;
        private bool m_CursorShown;
        /// <summary>
        /// Measured by WrapText; empty until the first rebuild.
        /// </summary>
        private float[] m_CharWidths = new float[0];
        private float m_LineHeight;
        private float m_TimeSinceFocus;
        /// <summary>
        /// Set by OnSubmit and OnCancel so that the focus loss they cause skips submitting or
        /// cancelling again.
        /// </summary>
        private bool m_FocusForced = false;

        [SerializeField]
        protected bool m_SubmitOnFocusLost = true;

        /// <summary>
        /// Set when vertical movement stops at the end of a wrapped line. It is cleared on the next
        /// lookup that doesn't need it.
        /// </summary>
        private bool m_CursorAtEndOfLine;
        /// <summary>
        /// Number of steps currently undone. The shown state is m_UndoData[Count - m_UndoCount -
        /// 1].
        /// </summary>
        private int m_UndoCount;
        /// <summary>
        /// Set during undo and redo so the text change they cause is not recorded as a new
        /// snapshot.
        /// </summary>
        private bool m_Undoing;

        /// <summary>
        /// True only while focused, and gates compositionString.
        /// </summary>
        private bool m_HasImeInput;
        #endregion
    }
}
