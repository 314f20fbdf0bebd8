using System;
using System.Linq.Expressions;
using System.Linq;
using System.Reflection;
using ColossalFramework.UI;
using UnityEngine;
using ColossalFramework.Globalization;

namespace ColossalFramework.DataBinding
{
	[Serializable] public class BindingReference
	{
		public event ComponentObjectChangedHandler eventComponentChanged;
		public event MemberNameChangedHandler     eventMemberNameChanged;

		public enum BindingType { Reference, Proxy };

		public delegate void ComponentObjectChangedHandler( Component component );
		public delegate void MemberNameChangedHandler( string name );

		public enum SearchMode
		{
			FindByTag,			// calls GameObject.FindWithTag and obtains a binding reference from that
			FindBySingleton,	// gets a static (singleton) property of the type and uses the value of that property
			FindByLibraryPanel	// replaces GameObject with the library entry for a given string
		}

		/* serialized properties: */
		[UnityEngine.SerializeField] protected string m_UserData = ""; //! search string: the tag for FindByTag, the property name for FindBySingleton, the entry name for FindByLibraryPanel
		[UnityEngine.SerializeField] protected BindingType m_BindingType = BindingType.Reference;
		[UnityEngine.SerializeField] protected SearchMode m_SearchMode = SearchMode.FindByTag;
		[UnityEngine.SerializeField] protected Component  m_Component = null;
		[UnityEngine.SerializeField] protected string m_TypeName = "";
		[UnityEngine.SerializeField] protected string m_MemberName;				/* need this to be serialized so we can edit it in ObjectSelector */

		public Component component { get {return m_Component;}
			set { m_Component = value; if( eventComponentChanged != null ) eventComponentChanged( value); }
		}		/* referenced by the editor */
		public SearchMode searchMode { get {return m_SearchMode;} set {m_SearchMode = value;} }	/* referenced by the editor */
		public string searchString { get {return m_UserData;} set {m_UserData = value; } }	/* referenced by the editor */
		/// <summary>
		/// Reference mode answers with the held component's runtime type; Proxy mode answers with
		/// the stored type name, which stays null until a type is assigned. Any other combination
		/// yields null.
		/// </summary>
		public System.Type type { get {
			if( m_BindingType == BindingType.Reference && m_Component != null )
				return m_Component.GetType();
			else if( m_BindingType == BindingType.Proxy ) {
				return System.Type.GetType( m_TypeName );
			}
			// The setter only has effect in Proxy mode; in Reference mode the type always follows
			// the component. A null type is stored as an empty name.
			return null; } set { if( m_BindingType == BindingType.Proxy) m_TypeName = (value==null? "" : value.AssemblyQualifiedName); } }	/* referenced by the editor */
		public BindingType bindingType { get {return m_BindingType;} set {m_BindingType = value;} }	/* referenced by the editor */
		public string memberName { get { return m_MemberName; } set { m_MemberName = value; if( eventMemberNameChanged != null ) eventMemberNameChanged( value);} }

		public bool isValid { get {
			// Valid means the type resolves, a member name is set and at least one member of that
			// name exists. The member's kind is not checked here, so GetProperty can still throw
			// on a valid binding.
			bool ret = type != null && !String.IsNullOrEmpty( m_MemberName);
			if( ret ) {
				MemberInfo[] members = type.GetMember( m_MemberName);
				if( members.Length> 0) return true;
			}
			return false;
		}}
		
		/* These methods aren't intended to be called during runtime, which is why we don't cache member and method info */

		// Reflect the type of the member
		public Type GetMemberType() {
			MemberInfo[] members = type.GetMember( m_MemberName);
			if( members.Length==0 ) throw new System.MissingMemberException("No matching member(s) found: "+type.Name+"."+m_MemberName);
			// With overloads or hidden members, only the first entry reflection returns is used.
			MemberInfo member = members[0];
			if( member is FieldInfo) return ((FieldInfo)member).FieldType;
			else if( member is PropertyInfo) return ((PropertyInfo)member).PropertyType;
			else if( member is MethodInfo) return ((MethodInfo)member).ReturnType;
			else if( member is EventInfo) return ((EventInfo)member).EventHandlerType;
			else throw new System.InvalidCastException("Invalid member type: "+member.MemberType);
		}
		// Retrieve a method info
		public MethodInfo GetMethod() {
			// Includes non-public instance methods, unlike the editor lists, which only show
			// public ones.
			return type.GetMethod( m_MemberName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
		}

		// find the component from the search mode and parameters
		private Component GetReference() {
			if( m_SearchMode == SearchMode.FindByTag) {
				GameObject go = GameObject.FindGameObjectWithTag( m_UserData);
				if( go != null ) {
					return go.GetComponent( type);
				}			
			}
			else if( m_SearchMode == BindingReference.SearchMode.FindBySingleton) {
				// An empty search string is replaced by "instance" and written back, so the
				// fallback sticks after the first lookup.
				if (string.IsNullOrEmpty(this.searchString)) this.searchString = "instance";
				// FlattenHierarchy lets a static property declared on a base type be found. The
				// value is cast to Component, so the cast fails if the property holds something
				// else.
				PropertyInfo p = this.type.GetProperty(this.searchString, BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
				if (p != null)
					return (Component)p.GetValue( null, null);
		    }
			else if( m_SearchMode == BindingReference.SearchMode.FindByLibraryPanel) {
				if (UIView.library != null)				{
					// Only the library's presence is checked here, not whether the entry exists.
					return UIView.library.Get( m_UserData).GetComponent(type);
				}

			}
			return null;
		}

		// Retrieve the reference to the component. If BindingType==Proxy, the component reference is retrieved and then discarded
		// returns the cached reference otherwise.
		public Component GetComponent() {
			if( bindingType == BindingType.Proxy) {	
				// Proxy mode re-resolves on every call and assigns through the component setter,
				// so eventComponentChanged fires each time, even when the same object comes back.
				component = GetReference();
			}
			return component;
		}

		// Create a selector object to manipulate/inspect the property/member specified by the binding
		public SynchronizedProperty GetProperty() {
			if( bindingType == BindingType.Proxy) { // retrieve component if we're in proxy mode
				component = GetReference();
			}

			// A missing component returns null rather than throwing; a missing or unsuitable
			// member does throw.
			if( component == null ) return null;
			MemberInfo[] members = type.GetMember( m_MemberName);
			if( members.Length==0 ) throw new System.MissingMemberException("No matching member(s) found: "+type.Name+"."+m_MemberName);
			MemberInfo member = members[0];
			// Only fields and properties can be synchronized; methods and events are rejected even
			// though GetMemberType accepts them.
			if( !(member is FieldInfo) && !(member is PropertyInfo) ) throw new System.InvalidCastException("Member "+m_MemberName+" is not an synchronizable field or property"); 
			return new SynchronizedProperty( component, member);
		}

		// Get a list of field entries that derive from Delegate
		public FieldInfo[] GetEventList( bool declaredOnly) {
			if( type == null ) return new FieldInfo[0];
			// Events are detected as delegate-typed fields, so any field holding a delegate is
			// listed. The list is sorted by name so editor lists keep a stable order.
			return type.GetAllFields( declaredOnly).Where( p => typeof(Delegate).IsAssignableFrom( p.FieldType)).OrderBy( p => p.Name).ToArray();
		}

		// Get a list of all (synchronizable) members of the type
		public MemberInfo[] GetMemberList( bool declaredOnly) {
			if( type == null ) return new MemberInfo[0];
			BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
			if( declaredOnly ) flags |= BindingFlags.DeclaredOnly;
			// Members inherited from the Unity base classes are excluded so only the component's
			// own data shows up.
			MemberInfo[] memberList = type.GetMembers( flags).Where( m => (
				(m.MemberType == MemberTypes.Field || m.MemberType == MemberTypes.Property )
				&& m.DeclaringType != typeof( UnityEngine.MonoBehaviour)
				&& m.DeclaringType != typeof( UnityEngine.Behaviour)
				&& m.DeclaringType != typeof( UnityEngine.Component)
				&& m.DeclaringType != typeof( UnityEngine.Object)
			)).OrderBy( m => m.Name).ToArray();
			return memberList;
		}

		// Get the method signatures that match the specified event handler type
		public MethodInfo[] GetEventHandlers( System.Type eventHandlerType, bool declaredOnly) {
			if( type == null ) return new MethodInfo[0];
			// A delegate's signature is read from its Invoke method.
			MethodInfo eventMethodInfo = eventHandlerType.GetMethod( "Invoke");
			if( eventMethodInfo == null) {
			    Debug.LogError("Could not retrieve event signature for " + eventHandlerType.Name);
			    return new MethodInfo[0];
			}
			ParameterInfo[] delegateParams = eventMethodInfo.GetParameters();

			BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
			if( declaredOnly ) flags |= BindingFlags.DeclaredOnly;
			// Only void, public, non-generic instance methods are kept, and methods marked
			// HideInInspector are left out.
			MethodInfo[] methodList = type.GetMethods( flags).Where( m => (
				!m.IsSpecialName
				&& !m.IsGenericMethod //! generic methods don't map to event handlers because we can't create generic delegates
				&& !m.IsAbstract
				&& !m.IsConstructor
				&& !m.IsDefined( typeof(HideInInspector), true)
				&& m.ReturnType == typeof( void)
				// exclude the monobehaviour base functions
				&& m.DeclaringType != typeof( UnityEngine.MonoBehaviour)
				&& m.DeclaringType != typeof( UnityEngine.Behaviour)
				&& m.DeclaringType != typeof( UnityEngine.Component)
				&& m.DeclaringType != typeof( UnityEngine.Object)
				&& m.DeclaringType != typeof( System.Object)
				&& SignatureIsCompatible( delegateParams, m.GetParameters())
			)).OrderBy( m => m.Name).ToArray();
			return methodList;
		}

		// Will an operation with the rhs signature be compatible with the lhs signature?
		private bool SignatureIsCompatible( ParameterInfo[] lhs, ParameterInfo[] rhs ) {
			if( lhs == null || rhs == null) return false;
			// A parameterless handler matches any event that has parameters. An event with no
			// parameters needs a parameterless handler.
			if( lhs.Length > 0 && rhs.Length == 0 ) return true;						// child always compatible with parent signature
			if( lhs.Length != rhs.Length ) return false;

			for( int i=0; i<lhs.Length; ++i) {
				if( !AreTypesCompatible( lhs[i], rhs[i])) return false;
			}
			return true;
		}

		// Are the two parameters assignment-compatible?
		private bool AreTypesCompatible( ParameterInfo lhs, ParameterInfo rhs) {
			if( lhs.ParameterType.Equals( rhs.ParameterType)) return true;
			// Parameters are compared by position, and each handler parameter type must accept the
			// event's type. For example, an event taking object matches a handler taking object,
			// but not one taking string.
			if( rhs.ParameterType.IsAssignableFrom( lhs.ParameterType)) return true;

			return false;
		}

		// string override
		public override string ToString() {
			// Example output: "Panel(Reference):m_Text". Reference mode reads the component's
			// name, and Proxy mode prints the type; either is empty while unassigned.
			return string.Format( "{1}({0}):{2}", m_BindingType, (m_BindingType==BindingReference.BindingType.Proxy)? (object)type : (m_Component != null)? m_Component.name : null, m_MemberName);
		}

	}

}
