/*
 * Wraps a Unity GameObject so Lua scripts can rename it, add components by type name, create child
 * objects and look up components. ScriptParser registers it as the proxy for GameObject, so
 * GameObject values handed to scripts are shown through this wrapper's members.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

//This is a MoonSharp.Interpreter data object that wraps the gameobject so that all components and child objects can be acquired in script.
public class GameObjectProxy
{
	protected GameObject _gameObject;
	
	public GameObjectProxy(GameObject gameobject)
	{
		_gameObject = gameobject;
	}

	public string name
	{
		get { return _gameObject.name; }
		set { _gameObject.name = value; }
	}

	public Component AddComponent(String component_type)
	{
		// Type.GetType must be able to resolve the name; an unknown name or a type not derived
		// from Component returns null instead of throwing.
		Type t = Type.GetType(component_type);
		if( t == null || !t.IsSubclassOf(typeof(Component)) )
			return null;
		return _gameObject.AddComponent(t);
	}
	
	public GameObject CreateChild(String child_name)
	{
		GameObject new_obj = new GameObject(child_name);
		new_obj.transform.parent = _gameObject.transform;
		Util.InitializeTransform(new_obj);
		return new_obj;
	}
	
	public Component GetComponent(String component_name)
	{
		return _gameObject.GetComponent(component_name);
	}
	
	public List<Component> GetComponents(String component_name)
	{
		List<Component> new_components = new List<Component>();
		// Every component is fetched and filtered through Util.IsObjectOfType, so a name with no
		// matches gives an empty list, not null.
		Component[] components = _gameObject.GetComponents<Component>();
		foreach( Component c in components )
		{
			if( Util.IsObjectOfType(c, component_name) )
			{
				new_components.Add(c);
			}
		}
		return new_components;
	}
}
