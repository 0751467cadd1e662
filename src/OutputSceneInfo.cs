/*
 * Logs a text dump of scene objects when this component wakes: each listed object, or every root
 * object if the list is empty, is written with its position, rotation and scale, then its
 * components' public fields, then its children recursively. Indentation lives in the shared tab
 * and tabcount fields, so each IncrementTab must be matched by a DecrementTab or all later lines
 * come out mis-indented. The static helpers read and write fields by name through reflection and
 * play no part in the dump.
 */
using UnityEngine;
using System.Reflection;
using Random = UnityEngine.Random;
using JsonFx.Json;

public class OutputSceneInfo : MonoBehaviour
{
	public GameObject[] objectsToOutput;
	
	private string tab = string.Empty;
	private int tabcount = 0;
	
	/// <summary>
	/// A missing field or a value that is not a T gives null, since GetField returns null and the
	/// as cast then yields null.
	/// </summary>
	public static T GetReference<T>(System.Object inObj, string fieldName) where T : class
	{
		return (GetField(inObj, fieldName) as T);
	}
	
	/// <summary>
	/// Unboxes the value, so a missing field throws a NullReferenceException and a value of another
	/// type throws an InvalidCastException.
	/// </summary>
	public static T GetValue<T>(System.Object inObj, string fieldName) where T : struct
	{
		return (T)(GetField(inObj, fieldName));
	}
	
	/// <summary>
	/// Type.GetField(string) finds public fields only, and an unknown name is ignored without
	/// error.
	/// </summary>
	public static void SetField(System.Object inObj, string fieldName, System.Object newValue)
	{
		FieldInfo foundField = inObj.GetType().GetField(fieldName);
		if(foundField != null)
		{
			foundField.SetValue(inObj, newValue);
		}
	}
	
	private static System.Object GetField(System.Object inObj, string fieldName)
	{
		System.Object fieldReference = null;
		FieldInfo foundField = inObj.GetType().GetField(fieldName);
		if(foundField != null)
		{
			fieldReference = foundField.GetValue(inObj);
		}
		return fieldReference;
	}
	
	void Awake()
	{
		string outputString = string.Empty;
		if(objectsToOutput.Length > 0)
		{
			foreach(GameObject obj in objectsToOutput)
			{
				BuildDebugString(obj, ref outputString);
			}
		}
		else
		{
			// With no objects listed, every root object found is dumped; FindObjectsOfType gives
			// no fixed order.
			Object[] gameObjects = FindObjectsOfType(typeof(GameObject));
			foreach(GameObject obj in gameObjects)
			{
				if(obj.transform.parent == null){
					BuildDebugString(obj, ref outputString);
				}
			}
		}
		
		// The string is built and then written to the log.
		outputString += "end";
		Debug.Log(outputString);
	}
	
	/// <summary>
	/// Rebuilds tab from scratch at four spaces per level, so a tabcount of 2 gives eight spaces.
	/// </summary>
	private void IncrementTab()
	{
		++tabcount;
		tab = string.Empty;
		for(int i = 0; i < tabcount; ++i)
		{
			tab += "    ";
		}
	}
	
	private void DecrementTab()
	{
		--tabcount;
		tab = string.Empty;
		for(int i = 0; i < tabcount; ++i)
		{
			tab += "    ";
		}
	}
	
	private void BuildDebugString(GameObject pObject, ref string debugString)
	{
		// Each object gives four lines, then a brace block that holds its components and a
		// bracketed list of its children.
		debugString += tab + pObject.name + "\n";
		debugString += tab + pObject.transform.position.x + ", " + pObject.transform.position.y + ", " + pObject.transform.position.z + "\n";
		// These are the quaternion's x, y and z parts, not Euler angles, and w is left out.
		debugString += tab + pObject.transform.rotation.x + ", " + pObject.transform.rotation.y + ", " + pObject.transform.rotation.z + "\n";
		debugString += tab + pObject.transform.localScale.x + ", " + pObject.transform.localScale.y + ", " + pObject.transform.localScale.z + "\n";
		debugString += tab + "{\n";
		IncrementTab();
		
		BuildDebugStringComponents(pObject, ref debugString);
		
		debugString += "\n";
		debugString += tab + "[\n";
		IncrementTab();
		
		System.Collections.Generic.List<Transform>tempList = new System.Collections.Generic.List<Transform>();
		foreach( Transform child in pObject.transform )
			tempList.Add(child);
		
		// Comparing t2 to t1 sorts children by name in descending order, so "B" is written before
		// "A".
		tempList.Sort( delegate(Transform t1, Transform t2) { return t2.name.CompareTo(t1.name); } );
		
		foreach(Transform t in tempList )
		{
			BuildDebugString(t.gameObject, ref debugString);
			debugString += "\n" + tab + ",\n";
		}
		
		DecrementTab();
		debugString += "\n" + tab + "]\n";
		
		DecrementTab();
		debugString += "\n" + tab + "}\n";
	}
	
	private void BuildDebugStringComponents(GameObject pObject, ref string debugString)
	{
		Component[] components = pObject.GetComponents<Component>();
		System.Array.Sort(components, delegate(Component c1, Component c2) { return c1.name.CompareTo(c2.name); } );
		
		for(int i = 0; i < components.Length; ++i)
		{
			Component c = components[i];
			// A missing script shows up as a null entry; it gets a note and has no fields to list.
			if(c == null)
			{
				debugString += tab + pObject.name + " has an empty script attached in position: " + i;
				continue;
			}
			System.Type t = c.GetType();
			
			debugString += tab + c + "\n";
			debugString += tab + "{\n";
			IncrementTab();
			
			// Only public fields are returned, so private serialized fields are not listed.
			FieldInfo[] fields = t.GetFields();
			
			foreach(FieldInfo i_f in fields)
			{
				System.Object pValue = i_f.GetValue(c);
				// Only string, int, bool and float print their value; other types print the type
				// name, so a Vector3 field shows "UnityEngine.Vector3".
				if (i_f.FieldType == typeof(string))
					debugString += tab + i_f.Name + " : " + (pValue as string) + "\n";
				else if (i_f.FieldType == typeof(int))
					debugString += tab + i_f.Name + " : " + (int) pValue + "\n";
				else if (i_f.FieldType == typeof(bool))
					debugString += tab + i_f.Name + " : " + (bool) pValue + "\n";
				else if (i_f.FieldType == typeof(float))
					debugString += tab + i_f.Name + " : " + (float) pValue + "\n";
				else
					debugString += tab + i_f.Name + " : " + (i_f.FieldType).ToString() + "\n";
			}
			
			DecrementTab();
			debugString += tab + "\n" + tab + "}\n";
			
		}
	}
}
