/*
 * Lets runtime code reach an editor-side inspector type that is found by name through reflection,
 * so this code needs no compile-time reference to it. The OnInspect overloads look for a public
 * OnInspect method with a matching parameter list on the object's own runtime type, and call it
 * only if one exists. InspectProperty, InspectObject and GetField call static methods on the
 * inspector type and cache each MethodInfo on first use. Every call unwraps
 * TargetInvocationException so callers see the exception thrown inside the invoked method.
 * IsInArray and OutdentIfInArray add fixed layout space when the parent object is a list.
 */
using System;
using System.Reflection;
using UnityEngine;

public static class IInspectableExtension
{
	/// <summary>
	/// Type.GetType returns null when the named assembly is not loaded, so the inspector-backed
	/// methods below depend on that assembly being present.
	/// </summary>
	private static Type UxInspectorType = Type.GetType( "UxInspector, Assembly-CSharp-Editor" );

    /// <summary>
    /// Exact parameter lists for GetMethod, which matches only methods whose parameter types equal
    /// these in order.
    /// </summary>
    private static Type[] OnInspect2ArgDef = new Type[] { typeof( GUIContent ), typeof( object ) };
    private static Type[] OnInspect3ArgDef = new Type[] { typeof( object ), typeof( GUIContent ), typeof( object ) };
    private static Type[] OnInspect6ArgDef = new Type[] { typeof( object ), typeof( GUIContent ), typeof( object ), typeof( string ), typeof( string ), typeof( GUILayoutOption[] ) };

    /// <summary>
    /// The sixth parameter is the layout options, which InspectProperty always passes as null.
    /// </summary>
    private static Type[] InspectPropertyArgDef = new Type[] { typeof( object ), typeof( object ), typeof( IInspectable ), typeof( string ), typeof( string ), typeof( GUILayoutOption[] ) };
	/// <summary>
	/// These MethodInfo fields are filled lazily on first use and shared by all callers for the
	/// rest of the domain's life.
	/// </summary>
	private static MethodInfo inspectPropertyMethod = null;

	private static MethodInfo inspectObjectMethod = null;

	private static MethodInfo getFieldMethod = null;
	
	public static void OnInspect( this IInspectable inspectableObj, GUIContent guiContent, object parentObject )
	{
		// GetMethod returns null when the type declares no public OnInspect(GUIContent, object),
		// and in that case the call is skipped without error.
		var methodInfo = inspectableObj.GetType().GetMethod( "OnInspect", OnInspect2ArgDef ) ;

		if ( methodInfo != null )
		{
			try
			{
				methodInfo.Invoke( inspectableObj, new object[] { guiContent, parentObject } );
			}
			catch ( TargetInvocationException targetInvocationException )
			{
				// Invoke wraps exceptions thrown by the target, so the inner exception is rethrown
				// to surface the real failure.
				throw targetInvocationException.InnerException;
			}		
		}
	}

	public static void OnInspect( this IInspectable inspectableObj, object property, GUIContent guiContent, object parentObject )
	{
		var methodInfo = inspectableObj.GetType().GetMethod( "OnInspect", OnInspect3ArgDef );

		if ( methodInfo != null )
		{
			try
			{
				methodInfo.Invoke( inspectableObj, new object[] { property, guiContent, parentObject } );
			}
			catch ( TargetInvocationException targetInvocationException )
			{
				throw targetInvocationException.InnerException;
			}		
		}	
	}

	public static void OnInspect(this IInspectable inspectableObj, object property, GUIContent guiContent, object parentObject, string Name, string Description, GUILayoutOption[] options )
	{
		var methodInfo = inspectableObj.GetType().GetMethod( "OnInspect", OnInspect6ArgDef );

		if ( methodInfo != null )
		{
			try
			{
				methodInfo.Invoke( inspectableObj, new object[] { property, guiContent, parentObject, Name, Description, options } );
			}
			catch ( TargetInvocationException targetInvocationException )
			{
				throw targetInvocationException.InnerException;
			}		
		}	
	}

	/// <summary>
	/// Inspect the specified property.
	/// </summary>
	/// <param name="propertyInfo">Inspectable object.</param>
	/// <param name="property">Property.</param>
	/// <param name="parentObject">Parent object.</param>
	public static void InspectProperty( this IInspectable propertyInfo, object property, object parentObject )
	{
		// Delegates to the five-argument overload with no inspector, no title and an empty
		// tooltip.
		propertyInfo.InspectProperty( property, parentObject, null, null, "" );
	}
 
	public static void InspectProperty( this IInspectable propertyInfo, object property , object parentObject, IInspectable inspector )
	{
		propertyInfo.InspectProperty( property, parentObject, inspector, null, "" );
	}

	public static void InspectProperty( this IInspectable propertyInfo, object property , object parentObject, IInspectable inspector, string Title )
	{
		propertyInfo.InspectProperty( property, parentObject, inspector, Title, "" );
	}

	public static void InspectProperty( this IInspectable inspectableObj, object property, object parentObject, IInspectable inspector, string title, string toolTip )
	{
		if ( inspectPropertyMethod == null )
		{
			// The lookup includes non-public members and needs an exact signature match.
			inspectPropertyMethod = UxInspectorType.GetMethod( "InspectProperty", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, InspectPropertyArgDef, null );
		}
		
		try
		{
			// A null target is used because the method is static.
			inspectPropertyMethod.Invoke( null, new object[] { property, parentObject, inspector, title, toolTip, null } );
		}
		catch ( TargetInvocationException targetInvocationException )
		{
			throw targetInvocationException.InnerException;
		}
	}

	/// <summary>
	/// Inspects the object.
	/// </summary>
	/// <param name="inspectable">Inspectable.</param>
	/// <param name="obj">Object.</param>
	public static void InspectObject( this IInspectable inspectable, object obj )
	{
		if ( inspectObjectMethod == null )
		{
			// The lookup uses the name only, so it depends on the inspector type having exactly
			// one public static InspectObject.
			inspectObjectMethod = UxInspectorType.GetMethod( "InspectObject", BindingFlags.Public | BindingFlags.Static );
		}
		
		try
		{
			inspectObjectMethod.Invoke( null, new object[] { obj } );
		}
		catch ( TargetInvocationException targetInvocationException )
		{
			throw targetInvocationException.InnerException;
		}
	}

	/// <summary>
	/// Gets the field for the specified property.
	/// </summary>
	/// <param name="inspectableObject">Inspectable.</param>
	/// <param name="property">Property.</param>
	/// <param name="parentObject">Parent object.</param>
	public static object GetField( this IInspectable inspectableObject, object property, object parentObject )
	{
		if ( getFieldMethod == null )
		{
			getFieldMethod = UxInspectorType.GetMethod( "GetField", BindingFlags.Public | BindingFlags.Static );
		}
	
		try
		{
			// Returns whatever the inspector's GetField returns, boxed as object.
			return getFieldMethod.Invoke( null, new object[] { property, parentObject } );
		}
		catch ( TargetInvocationException targetInvocationException )
		{
			throw targetInvocationException.InnerException;
		}		
	}



	public static bool IsInArray( object parentObject )
	{	
		// Any IList counts, including arrays and List<T>; a null parent gives false.
		if ( parentObject != null && typeof( System.Collections.IList ).IsAssignableFrom( parentObject.GetType() ) )
		{
			return true;
		}		

		return false;
	}

	public static bool OutdentIfInArray( object parentObject )
	{
		if ( IsInArray( parentObject ) )
		{
			// GUILayout.Space inserts ArrayIndentSpace pixels into the current layout group, so
			// this must run during GUI drawing; the return value tells the caller whether it
			// happened.
			GUILayout.Space( ArrayIndentSpace );		
			return true;
		}

		return false;
	}

	public static float ArrayIndentSpace
	{
		get{ return 45f; }
	}

}
