/*
 * Hooks a method on a target component to a delegate-typed field on a source component, each
 * chosen by name through a serialized BindingReference. Bind finds the handler method and the
 * field, builds a delegate for the field's type, and combines it into the field's current value;
 * Unbind removes that same delegate. If the parameter counts match, the delegate is created
 * directly; if only the handler has no parameters, an emitted wrapper drops the event's arguments.
 * Bind and Unbind also subscribe and unsubscribe to both references' component-changed events, so
 * any such change runs Unbind then Bind.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

using UnityEngine;

namespace ColossalFramework.DataBinding {
    public class BindEvent : MonoBehaviour, IComponent {
        // Fields
        [SerializeField]
        protected BindingReference m_DataSource;

        [SerializeField]
        protected BindingReference m_DataTarget;

        /// <summary>
        /// Stops a second Bind (OnEnable and Start both call it) from adding the delegate twice,
        /// and tells Unbind whether there is anything to remove.
        /// </summary>
        private bool m_IsBound = false;

        /// <summary>
        /// Guards AttachEvent and DetachEvent so the reference handlers are added at most once and
        /// only removed after being added.
        /// </summary>
        private bool m_EventsAttached = false;

        private Component m_SourceComponent;

        private Component m_TargetComponent;

        private FieldInfo m_EventField;

        /// <summary>
        /// Kept so Unbind can remove exactly the instance that Bind combined into the field.
        /// </summary>
        private Delegate m_EventDelegate;

        // Methods
        private void OnEnable() {
            this.Bind();
        }

        private void Start() {
            // After OnEnable has bound, this call only reaches AttachEvent, which its own flag
            // makes a no-op.
            this.Bind();
        }

        private void OnDisable() {
            this.Unbind();
        }

        public void Bind() {
            if (!this.m_IsBound && this.m_DataSource.isValid && this.m_DataTarget.isValid) {
                this.m_SourceComponent = this.m_DataSource.GetComponent();
                this.m_TargetComponent = this.m_DataTarget.GetComponent();
                MethodInfo method = this.m_DataTarget.GetMethod();
                if (method == null) {
                    Debug.LogError("No event handler: " + this.m_DataTarget.type.Name + "." + this.m_DataTarget.memberName);
                    // Subscribing even on failure lets a later change to either reference retry
                    // the binding.
                    this.AttachEvent();
                    return;
                }
                else {
                    this.m_EventField = this.GetField(this.m_DataSource);
                    if (this.m_EventField == null) {
                        Debug.LogError("No event definition: " + this.m_DataSource.type.Name + "." + this.m_DataSource.memberName);
                        this.AttachEvent();
                        return;
                    }
                    else {
                        try {
                            MethodInfo invokeMethod = this.m_EventField.FieldType.GetMethod("Invoke");

                            ParameterInfo[] eventParameters = invokeMethod.GetParameters();
                            ParameterInfo[] handlerParameters = method.GetParameters();

                            // With throwOnBindFailure true, mismatched parameter or return types
                            // make CreateDelegate throw, which the catch below logs.
                            if (eventParameters.Length == handlerParameters.Length) {
                                this.m_EventDelegate = Delegate.CreateDelegate(this.m_EventField.FieldType, this.m_TargetComponent, method, true);
                            }
                            else if (eventParameters.Length > 0 && handlerParameters.Length == 0) {
                                // For example, a two-parameter event and a parameterless handler
                                // give a wrapper taking the target plus both event arguments,
                                // which it ignores.
                                this.m_EventDelegate = this.CreateDynamicWrapper(this.m_TargetComponent, this.m_EventField.FieldType, eventParameters, method);
                            }
                            else {
                                throw new InvalidCastException("Event signature mismatch: " + method);
                            }
                        }
                        catch (Exception ex) {
                            Debug.LogError("Event binding failed - Failed to create event handler: " + ex.ToString());
                            this.AttachEvent();
                            return;
                        }
                        // An empty field holds null, and combining with null yields just the new
                        // delegate; otherwise it is placed ahead of the existing handlers.
                        Delegate value = Delegate.Combine(this.m_EventDelegate, (Delegate)this.m_EventField.GetValue(this.m_SourceComponent));
                        this.m_EventField.SetValue(this.m_SourceComponent, value);
                        this.m_IsBound = true;
                    }
                }
            }
            this.AttachEvent();
        }

        public void Unbind() {
            if (this.m_IsBound) {
                // Cleared first, so a repeated Unbind skips the removal.
                this.m_IsBound = false;
                Delegate handlers = (Delegate)this.m_EventField.GetValue(this.m_SourceComponent);
                Delegate remaining = Delegate.Remove(handlers, this.m_EventDelegate);
                this.m_EventField.SetValue(this.m_SourceComponent, remaining);
                this.m_EventField = null;
                this.m_EventDelegate = null;
                this.m_SourceComponent = null;
                this.m_TargetComponent = null;
            }
            // Runs whether or not a delegate was bound, so OnDisable always drops the reference
            // subscriptions.
            this.DetachEvent();
        }

        private void AttachEvent() {
            if (!this.m_EventsAttached) {
                this.m_EventsAttached = true;
                this.m_DataSource.eventComponentChanged += new BindingReference.ComponentObjectChangedHandler(this.HandleDataSourceChanged);
                this.m_DataTarget.eventComponentChanged += new BindingReference.ComponentObjectChangedHandler(this.HandleDataTargetChanged);
            }
        }

        private void DetachEvent() {
            if (this.m_EventsAttached) {
                this.m_EventsAttached = false;
                this.m_DataSource.eventComponentChanged -= new BindingReference.ComponentObjectChangedHandler(this.HandleDataSourceChanged);
                this.m_DataTarget.eventComponentChanged -= new BindingReference.ComponentObjectChangedHandler(this.HandleDataTargetChanged);
            }
        }

        private void HandleDataSourceChanged(Component component) {
            // Both handlers ignore the passed component and re-resolve everything from the
            // references.
            this.Unbind();
            this.Bind();
        }

        private void HandleDataTargetChanged(Component component) {
            this.Unbind();
            this.Bind();
        }

        private FieldInfo GetField(BindingReference reference) {
            // Returns the first field from GetAllFields whose name equals memberName exactly, or
            // null when none matches.
            return (from f in reference.type.GetAllFields()
                    where f.Name == reference.memberName
                    select f).FirstOrDefault<FieldInfo>();
        }

        private Delegate CreateDynamicWrapper(object target, Type delegateType, ParameterInfo[] eventParams, MethodInfo eventHandler) {
            // The target's runtime type comes first so that CreateDelegate below can close the
            // method over the target, leaving the remaining parameters to match the event's.
            Type[] sourceParams = new Type[] { target.GetType() };
            Type[] wrapParams = Enumerable.Concat(sourceParams, eventParams.Select(p => p.ParameterType)).ToArray();

            DynamicMethod method = new DynamicMethod("DynamicEventWrapper_" + eventHandler.Name, typeof(void), wrapParams);
            ILGenerator il = method.GetILGenerator();

            // The wrapper's first argument is the closed-over target, so loading argument 0 and
            // calling the handler drops every event argument; the handler must take no parameters,
            // and a value it returns is popped so the stack is left balanced.
            il.Emit(OpCodes.Ldarg_0);
            // A virtual call, so an override on the target's actual type is the one run.
            il.Emit(OpCodes.Callvirt, eventHandler);
            if (eventHandler.ReturnType != typeof(void))
                il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ret);

            // Throws if the wrapper's trailing parameters do not fit delegateType; Bind catches
            // and logs this.
            return method.CreateDelegate(delegateType, target);
        }

        // Properties
        public BindingReference dataSource {
            get {
                return this.m_DataSource;
            }
            set {
                // Setting a reference does not rebind by itself; call Unbind and Bind, or
                // re-enable the component.
                this.m_DataSource = value;
            }
        }

        public BindingReference dataTarget {
            get {
                return this.m_DataTarget;
            }
            set {
                this.m_DataTarget = value;
            }
        }
    }
}
