/*
 * A checkbox component that flips its checked state when clicked or when Space is pressed. When a
 * group is set, it acts like a radio button instead: it unchecks the other checkboxes under the
 * same parent that share that group, then checks itself. Every real change of isChecked runs
 * OnCheckChanged, which notifies listeners and shows or hides the checked-box object. Read-only
 * checkboxes pass input on to the base class without changing state. Start applies the stored
 * state to the visuals once at startup.
 */
namespace ColossalFramework.UI
{
    using System;
    using System.Threading;
    using UnityEngine;

    [ExecuteInEditMode, UIComponentMenu("Checkbox")]
    public class UICheckBox : UIComponent
    {
        /// <summary>
        /// Shown only while the box is checked; it is brought to the front each time the box
        /// becomes checked.
        /// </summary>
        [SerializeField]
        protected UIComponent m_CheckBoxComponent;
        /// <summary>
        /// Checkboxes under the same transform parent that hold this same reference form one
        /// exclusive set. Null makes the box a plain toggle.
        /// </summary>
        [SerializeField]
        protected UIComponent m_Group;
        [SerializeField]
        protected bool m_IsChecked;
        [SerializeField]
        protected UILabel m_Label;
        [SerializeField]
        protected bool m_ReadOnly;
        /// <summary>
        /// Backing delegates for the two events below; OnCheckChanged and OnReadOnlyChanged invoke
        /// them directly.
        /// </summary>
        private PropertyChangedEventHandler<bool> checkChangedHandler;
        private PropertyChangedEventHandler<bool> readOnlyChangedHandler;

        // Events
        public event PropertyChangedEventHandler<bool> eventCheckChanged
        {
            add
            {
                PropertyChangedEventHandler<bool> previous;
                PropertyChangedEventHandler<bool> current = this.checkChangedHandler;
                // Lock-free add: if another thread replaced the delegate between the read and the
                // CompareExchange, current differs from previous and the combine is retried on the
                // newer list, so no handler is lost.
                do
                {
                    previous = current;
                    PropertyChangedEventHandler<bool> updated = (PropertyChangedEventHandler<bool>) Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange<PropertyChangedEventHandler<bool>>(ref this.checkChangedHandler, updated, previous);
                }
                while (current != previous);
            }
            remove
            {
                PropertyChangedEventHandler<bool> previous;
                PropertyChangedEventHandler<bool> current = this.checkChangedHandler;
                // Same retry loop as add, using Delegate.Remove.
                do
                {
                    previous = current;
                    PropertyChangedEventHandler<bool> updated = (PropertyChangedEventHandler<bool>) Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange<PropertyChangedEventHandler<bool>>(ref this.checkChangedHandler, updated, previous);
                }
                while (current != previous);
            }
        }

        public event PropertyChangedEventHandler<bool> eventReadOnlyChanged
        {
            add
            {
                PropertyChangedEventHandler<bool> previous;
                PropertyChangedEventHandler<bool> current = this.readOnlyChangedHandler;
                // Same lock-free add pattern as eventCheckChanged.
                do
                {
                    previous = current;
                    PropertyChangedEventHandler<bool> updated = (PropertyChangedEventHandler<bool>) Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange<PropertyChangedEventHandler<bool>>(ref this.readOnlyChangedHandler, updated, previous);
                }
                while (current != previous);
            }
            remove
            {
                PropertyChangedEventHandler<bool> previous;
                PropertyChangedEventHandler<bool> current = this.readOnlyChangedHandler;
                // Same lock-free remove pattern as eventCheckChanged.
                do
                {
                    previous = current;
                    PropertyChangedEventHandler<bool> updated = (PropertyChangedEventHandler<bool>) Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange<PropertyChangedEventHandler<bool>>(ref this.readOnlyChangedHandler, updated, previous);
                }
                while (current != previous);
            }
        }

        // Properties
        public UIComponent checkedBoxObject
        {
            get
            {
                return this.m_CheckBoxComponent;
            }
            set
            {
                // Only a real change calls Invalidate; assigning the same component does nothing.
                if (value != this.m_CheckBoxComponent)
                {
                    this.m_CheckBoxComponent = value;
                    this.Invalidate();
                }
            }
        }

        public override bool canFocus
        {
            get
            {
                return (base.isEnabled && base.isVisible);
            }
        }

        public UIComponent group
        {
            get
            {
                return this.m_Group;
            }
            set
            {
                if (value != this.m_Group)
                {
                    this.m_Group = value;
                    this.Invalidate();
                }
            }
        }

        public bool isChecked
        {
            get
            {
                return this.m_IsChecked;
            }
            set
            {
                // Assigning the current value raises nothing, so setting true on a checked box
                // fires no event.
                if (value != this.m_IsChecked)
                {
                    this.m_IsChecked = value;
                    this.OnCheckChanged();
                }
            }
        }

        public UILabel label
        {
            get
            {
                return this.m_Label;
            }
            set
            {
                if (value != this.m_Label)
                {
                    this.m_Label = value;
                    this.Invalidate();
                }
            }
        }

        public bool readOnly
        {
            get
            {
                return this.m_ReadOnly;
            }
            set
            {
                // Listeners are notified before the component is invalidated.
                if (value != this.m_ReadOnly)
                {
                    this.m_ReadOnly = value;
                    this.OnReadOnlyChanged();
                    this.Invalidate();
                }
            }
        }

        public string text
        {
            get
            {
                if (this.label != null)
                {
                    return this.label.text;
                }
                // With no label, the getter returns placeholder text and the setter silently
                // discards the value.
                return "<Label component is unset>";
            }
            set
            {
                if (this.label != null)
                {
                    this.label.text = value;
                }
            }
        }

        // Methods
        protected internal override void OnClick(UIMouseEventParameter p)
        {
            // A read-only box still lets the base class handle the click, but its state stays the
            // same and p is not marked used.
            if (this.readOnly)
            {
                base.OnClick(p);
                return;
            }
            // A click that is already used leaves the state unchanged but still reaches the base
            // handler.
            if (!p.used)
            {
                if (this.group == null)
                {
                    this.isChecked = !this.isChecked;
                }
                else
                {
                    // GetComponentsInChildren searches the parent's whole subtree, including this
                    // box and nested descendants, and by default returns only active objects.
                    // Other boxes are unchecked first, so their change events fire before this
                    // one's. Clicking a grouped box that is already checked leaves it checked.
                    foreach (UICheckBox checkBox in base.transform.parent.GetComponentsInChildren<UICheckBox>())
                    {
                        if (((checkBox != this) && (checkBox.group == this.group)) && checkBox.isChecked)
                        {
                            checkBox.isChecked = false;
                        }
                    }
                    this.isChecked = true;
                }
                // Marks the click as handled so later handlers can see it was consumed.
                p.Use();
            }
            base.OnClick(p);
        }

        protected internal override void OnKeyPress(UIKeyEventParameter p)
        {
            if (this.readOnly)
            {
                base.OnKeyPress(p);
                return;
            }
            if (base.builtinKeyNavigation && (p.keycode == KeyCode.Space))
            {
                // Space becomes a single left click with zero positions, so it follows the same
                // toggle or group path as a mouse click.
                UIMouseEventParameter parameter = new UIMouseEventParameter(this, UIMouseButton.Left, 1, new Ray(), Vector2.zero, Vector2.zero, 0f);
                this.OnClick(parameter);
                // Returns without calling base.OnKeyPress, so the Space press goes no further.
                return;
            }
            base.OnKeyPress(p);
        }

        protected internal void OnCheckChanged()
        {
            // The order is: InvokeUpward with the new value, then event handlers, then the visual
            // update.
            base.InvokeUpward("OnCheckChanged", new object[] { this.isChecked });
            if (this.checkChangedHandler != null)
            {
                this.checkChangedHandler(this, this.isChecked);
            }
            if (this.checkedBoxObject != null)
            {
                if (this.isChecked)
                {
                    this.checkedBoxObject.BringToFront();
                }
                // The checked-box object's visibility always matches the state; unchecking hides
                // it without changing its order.
                this.checkedBoxObject.isVisible = this.isChecked;
            }
        }

        public override void Start()
        {
            base.Start();
            // A serialized m_IsChecked never passes through the setter, so Start applies the
            // initial visibility and order itself.
            if (this.m_CheckBoxComponent != null)
            {
                this.m_CheckBoxComponent.BringToFront();
                this.m_CheckBoxComponent.isVisible = this.isChecked;
            }
        }

        protected internal virtual void OnReadOnlyChanged()
        {
            if (this.readOnlyChangedHandler != null)
            {
                this.readOnlyChangedHandler(this, this.readOnly);
            }
            // Handlers run before Invoke here, the reverse of the order in OnCheckChanged.
            base.Invoke("OnReadOnlyChanged", new object[] { this.readOnly });
        }
    }
}
