/*
 * Hosts a MoonSharp Lua environment that scripts use to look up, load and create game assets at
 * run time. Initialize must run first: it sets up interop registration, creates the Script in
 * _lua, binds most public methods below as Lua globals, and exposes static tables for several
 * enums and nested types. Methods that return values wrap them as DynValues tied to _lua and
 * return Nil when a lookup fails, so scripts check for nil instead of catching errors.
 * ExecuteScript then loads and runs a file in that same environment.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter;
using System.IO;

//Implementation of a Lua script parser. This isn't something that would be useful for most players, it's using MoonSharp.interpreter (https://www.moonsharp.org/) and is meant as a backend tool for adding many assets to the game programmatically at run-time.
//This is only a scripting language that communicates with the game engine, not a way to automate / script input or any events during gameplay. 

/*
 * ExecuteScript -> Executes a script by file path
 * LoadAssetFromBundle -> Attempts to load an asset at run-time
 */
[MoonSharpUserData]
public class ScriptParser : MonoBehaviour
{

	/// <summary>
	/// The single Lua environment. It stays null until Initialize runs, and the methods that wrap
	/// values or run scripts all read it.
	/// </summary>
	protected Script _lua;

	/// <summary>
	/// Does no setup; Initialize has to be called separately before any script use.
	/// </summary>
	public ScriptParser()
	{
		
	}
	
	public void Initialize()
	{
		//This marks the override for proxying gameobjects to the scripts, the default is to only proxy the gameobject, not children or components. Since we want to access all components and children gameobjects, we'll be overriding the proxy for just gameobjects for now.
		UserData.RegistrationPolicy = InteropRegistrationPolicy.Default;
		// From here on, GameObject values reaching scripts are represented by a GameObjectProxy
		// built around them.
		UserData.RegisterProxyType<GameObjectProxy, GameObject>(r => new GameObjectProxy(r));
		
		//Initializes LUA & registers the assembly of all the game classes that will be available in the script
		Debug.Log("Initializing LUA...");
		// With no argument, RegisterAssembly scans the calling assembly for types marked
		// [MoonSharpUserData], such as this class.
		UserData.RegisterAssembly();
		
		//Creates the lua script and sets up the baseline configuration
		_lua = new Script();
		// LoadFile in ExecuteScript reads script files through this loader.
		_lua.Options.ScriptLoader = new MoonSharp.Interpreter.REPL.ReplInterpreterScriptLoader();
		
		//Register all static classes that we want to expose to the script
		_lua.Globals["DuplicateGameObject"] = (Func<GameObject, String, DynValue>)DuplicateGameObject;
		_lua.Globals["CreateGameObject"] = (Func<String, DynValue>)CreateGameObject;
		_lua.Globals["Color"] = (Func<float, float, float, float, DynValue>)Color;
		_lua.Globals["GetItem"] = (Func<String, DynValue>)GetItem;
		_lua.Globals["GetItems"] = (Func<DynValue>)GetItems;
		_lua.Globals["GetItemsByType"] = (Func<String, DynValue>)GetItemsByType;
		_lua.Globals["GetBuff"] = (Func<String, DynValue>)GetBuff;
		_lua.Globals["GetCondition"] = (Func<String, DynValue>)GetCondition;
		_lua.Globals["GetShellEject"] = (Func<String, DynValue>)GetShellEject;
		_lua.Globals["GetWeaponClass"] = (Func<String, DynValue>)GetWeaponClass;
		_lua.Globals["GetWeaponRig"] = (Func<String, DynValue>)GetWeaponRig;
		_lua.Globals["GetParticle"] = (Func<String, DynValue>)GetParticle;
		_lua.Globals["GetSound"] = (Func<String, DynValue>)GetSound;
		_lua.Globals["GetVibrationTemplate"] = (Func<String, DynValue>)GetVibrationTemplate;
		_lua.Globals["Log"] = (Action<String>)Log;
		_lua.Globals["LoadAssetFromBundle"] = (Func<String, String, DynValue>)LoadAssetFromBundle;
		_lua.Globals["LoadTexture"] = (Func<String, DynValue>)LoadTexture;
		_lua.Globals["LoadSound"] = (Func<String, bool, DynValue>)LoadSound;
		_lua.Globals["GetRadioPlaylist"] = (Func<DynValue>)GetRadioPlaylist;
		_lua.Globals["SetRadioPlaylist"] = (Action<List<AudioClip>>)SetRadioPlaylist;
		_lua.Globals["SetGlobalExpression"] = (Action<String, String>)SetGlobalExpression;
		_lua.Globals["GetItemUsageRestriction"] = (Func<String, DynValue>)GetItemUsageRestriction;
		_lua.Globals["GetResource"] = (Func<String, DynValue>)GetResource;
		_lua.Globals["GetAllResources"] = (Func<String, DynValue>)GetAllResources;
		_lua.Globals["GetGlobals"] = (Func<DynValue>)GetGlobals;
		_lua.Globals["RegisterItem"] = (Action<BaseItem>)RegisterItem;

		// These types can then cross into scripts as userdata. AudioClip uses HideMembers, so
		// scripts can hold and pass clips but cannot access their members.
		UserData.RegisterType<Texture2D>();
		UserData.RegisterType<Color>();
		UserData.RegisterType<AudioClip>(InteropAccessMode.HideMembers);
		
		UserData.RegisterType<EquipSlot>();
		// CreateStatic gives scripts a global table of the type's static members, which lets
		// scripts name enum values through it.
		_lua.Globals["EquipSlot"] = UserData.CreateStatic<EquipSlot>();
		
		UserData.RegisterType<ParamEvalMode>();
		_lua.Globals["ParamEvalMode"] = UserData.CreateStatic<ParamEvalMode>();
		
		UserData.RegisterType<VoiceClip>();
		_lua.Globals["VoiceClip"] = UserData.CreateStatic<VoiceClip>();
		
		UserData.RegisterType<DungeonSpawnWeight>();
		_lua.Globals["DungeonSpawnWeight"] = UserData.CreateStatic<DungeonSpawnWeight>();
		
		UserData.RegisterType<ItemType>();
		_lua.Globals["ItemType"] = UserData.CreateStatic<ItemType>();
		
		UserData.RegisterType<BaseItem.ItemCategory>();
		_lua.Globals["ItemCategory"] = UserData.CreateStatic<BaseItem.ItemCategory>();
		
		// Unlike the entries above, these types get no RegisterType call in this method. Each
		// global name joins the outer and nested type names, as in
		// CharacterCustomizationUnlockType.
		_lua.Globals["WeaponVolume"] = UserData.CreateStatic<FireBase.WeaponVolume>();
		_lua.Globals["ConditionStackType"] = UserData.CreateStatic<Condition.StackType>();
		_lua.Globals["BuffPriority"] = UserData.CreateStatic<BaseBuff.BuffPriority>();
		_lua.Globals["BuffType"] = UserData.CreateStatic<BaseBuff.BuffType>();
		_lua.Globals["BuffAttribute"] = UserData.CreateStatic<BuffAttribute>();
		_lua.Globals["ConditionEffect"] = UserData.CreateStatic<ConditionEffect>();
		_lua.Globals["ArmorCoverageMode"] = UserData.CreateStatic<BaseArmor.ArmorCoverageMode>();
		_lua.Globals["ArmorSortPriority"] = UserData.CreateStatic<BaseArmor.SortPriority>();
		_lua.Globals["CharacterCustomizationCustomizationSlot"] = UserData.CreateStatic<CharacterCustomization.CustomizationSlot>();
		_lua.Globals["CharacterCustomizationUnlockType"] = UserData.CreateStatic<CharacterCustomization.UnlockType>();
		_lua.Globals["CraftingRecipeIngredient"] = UserData.CreateStatic<CraftingRecipe.Ingredient>();
	}
	
	/// <summary>
	/// Returns a Color userdata that scripts can assign to Color fields; for example Color(1, 0, 0,
	/// 1) gives opaque red.
	/// </summary>
	public DynValue Color(float r = 1f, float g = 1f, float b = 1f, float a = 1f)
	{
		//DynValue is a lua wrapped value, something like this is required as a wrapper for sending values back to the script properly.
		return DynValue.FromObject(_lua, new Color(r,g,b,a));
	}
	
	/// <summary>
	/// Loads a prefab from the Resources "Weapon Classes" folder by name and returns its
	/// WeaponClass component. If either the prefab or the component is missing, the result is Nil.
	/// </summary>
	public DynValue GetWeaponClass(String name)
	{
		GameObject obj = Resources.Load("Weapon Classes/" + name) as GameObject;
		if (obj == null) return DynValue.Nil;
		
		WeaponClass item = obj.GetComponent<WeaponClass>();
		if (item == null) return DynValue.Nil;
		
		return DynValue.FromObject(_lua, item);
	}
	
	public void SetGlobalExpression(String name, String expression)
	{
		// GetField(string) finds only public fields, matched by exact, case-sensitive name, static
		// or instance.
		FieldInfo field = typeof(Globals).GetField(name);
		if( field == null ) 
		{
			Wenzil.Console.Console.Log("No global expression called " + name + " was foumd.");
			return;
		}
		// Fields of any other type are left unchanged without a message. Only ExpressionField
		// values, read from the Globals instance, get the new expression string.
		if (field.FieldType == typeof(ExpressionField))
		{
			ExpressionField ex = (field.GetValue(Globals.GetInstance())) as ExpressionField;
			ex.expressionString = expression;
		}
	}
	
	/// <summary>
	/// Unlike GetWeaponClass, this returns the whole prefab GameObject. FirstPersonRig is only used
	/// to check that the prefab is a rig.
	/// </summary>
	public DynValue GetWeaponRig(String name)
	{
		GameObject obj = Resources.Load("Weapon Rigs/" + name) as GameObject;
		if (obj == null) return DynValue.Nil;
		
		FirstPersonRig item = obj.GetComponent<FirstPersonRig>();
		if (item == null) return DynValue.Nil;
		
		return DynValue.FromObject(_lua, obj);
	}
	
	/// <summary>
	/// Same pattern as GetWeaponRig: HitImpact only validates the prefab, and the GameObject itself
	/// is returned.
	/// </summary>
	public DynValue GetParticle(String name)
	{
		GameObject obj = Resources.Load("Particles/" + name) as GameObject;
		if (obj == null) return DynValue.Nil;
		
		HitImpact item = obj.GetComponent<HitImpact>();
		if (item == null) return DynValue.Nil;
		
		return DynValue.FromObject(_lua, obj);
	}
	
	/// <summary>
	/// Same pattern again: ShellEjection validates the prefab, and the GameObject is returned.
	/// </summary>
	public DynValue GetShellEject(String name)
	{
		GameObject obj = Resources.Load("Shell Ejects/" + name) as GameObject;
		if (obj == null) return DynValue.Nil;
		
		ShellEjection item = obj.GetComponent<ShellEjection>();
		if (item == null) return DynValue.Nil;
		
		return DynValue.FromObject(_lua, obj);
	}
	
	/// <summary>
	/// Like GetWeaponClass, this returns the component (VibrationTemplate), not the prefab.
	/// </summary>
	public DynValue GetVibrationTemplate(String name)
	{
		GameObject obj = Resources.Load("Vibration Templates/" + name) as GameObject;
		if (obj == null) return DynValue.Nil;
		
		VibrationTemplate item = obj.GetComponent<VibrationTemplate>();
		if (item == null) return DynValue.Nil;
		
		return DynValue.FromObject(_lua, item);
	}

	public void SetRadioPlaylist(List<AudioClip> songs)
	{
		// Replaces the radio's song list outright rather than adding to it.
		Globals.GetInstance().radio.songList.songs = songs;
	}

	public DynValue GetRadioPlaylist()
	{
		return DynValue.FromObject(_lua, Globals.GetInstance().radio.songList.songs);
	}
	
	public DynValue GetSound(String name)
	{
		// The "Sounds/" prefix puts the lookup in that Resources folder. A missing clip, or an
		// asset that is not an AudioClip, gives Nil.
		AudioClip obj = Resources.Load("Sounds/" + name) as AudioClip;
		if (obj == null) return DynValue.Nil;
		return DynValue.FromObject(_lua, obj);
	}
	
	public DynValue LoadAssetFromBundle(String asset, String bundle)
	{
		// ModManager does the loading; a null result becomes Nil for the script.
		object obj = ModManager.GetInstance().LoadAssetFromBundle(asset, bundle);
		if( obj == null ) return DynValue.Nil;
		return DynValue.FromObject(_lua, obj);
	}
	
	public DynValue LoadTexture(String asset)
	{
		// LoadAssetAtPath returns a WWW, and the texture is read from it. A missing WWW or a null
		// texture gives Nil.
		WWW obj = ModManager.GetInstance().LoadAssetAtPath(asset);
		if( obj == null ) 
			return DynValue.Nil;
		if( obj.texture == null )
			return DynValue.Nil;
		return DynValue.FromObject(_lua, obj.texture);
	}
	
	public DynValue LoadSound(String asset, bool compressed = false)
	{
		// Before any audio is decoded, this returns Nil for a missing WWW, a zero-size download or
		// a null texture. After that, compressed chooses GetAudioClipCompressed over GetAudioClip.
		WWW obj = ModManager.GetInstance().LoadAssetAtPath(asset);
		if( obj == null ) 
			return DynValue.Nil;
		if( obj.size == 0 )
			return DynValue.Nil;
		if( obj.texture == null )
			return DynValue.Nil;
		if( compressed ) return DynValue.FromObject(_lua, obj.GetAudioClipCompressed());
		return DynValue.FromObject(_lua, obj.GetAudioClip());
	}

	public void RegisterItem(BaseItem item)
	{
		// Appends to the Globals item list with no duplicate check.
		Globals.GetInstance().items.Add(item);
	}
	
	public void Log(String text)
	{
		Wenzil.Console.Console.Log(text);
	}
	
	public DynValue GetItemsByType(String type_name)
	{
		// Scans every registered item and keeps those Util.IsObjectOfType accepts for type_name.
		// If nothing matches, the script gets an empty list, not Nil.
		List<BaseItem> items = Globals.GetInstance().GetItems();
		List<BaseItem> new_items = new List<BaseItem>();
		for( int e = 0; e < items.Count; e++ )
		{
			BaseItem inv_item = items[e];
			if( Util.IsObjectOfType(inv_item, type_name) )
			{
				new_items.Add(inv_item);
			}
		}
		return DynValue.FromObject(_lua, new_items);
	}
	
	public DynValue GetItems()
	{
		List<BaseItem> items = Globals.GetInstance().GetItems();
		return DynValue.FromObject(_lua, items);
	}
	
	public DynValue GetGlobals()
	{
		return DynValue.FromObject(_lua, Globals.GetInstance());
	}
	
	public DynValue GetItem(String item_name)
	{
		List<BaseItem> items = Globals.GetInstance().GetItems();
		// Returns the first item whose name matches exactly, which is case-sensitive. If none
		// matches, the result is Nil.
		for( int e = 0; e < items.Count; e++ )
		{
			BaseItem item = items[e];
			if( item.name == item_name )
			{
				return DynValue.FromObject(_lua, item);
			}
		}
		return DynValue.Nil;
	}

	public DynValue GetItemUsageRestriction(String restriction_name)
	{
		// Loads a prefab from the "Item Restrictions" Resources folder and returns its
		// ItemUseRestriction component. If either is missing, the result is Nil.
		GameObject obj = Resources.Load("Item Restrictions/" + restriction_name) as GameObject;
		if (obj == null) return DynValue.Nil;
		
		ItemUseRestriction result = obj.GetComponent<ItemUseRestriction>();
		if (result == null) return DynValue.Nil;
		return DynValue.FromObject(_lua, result);
	}
	
	public DynValue GetBuff(String buff_name)
	{
		// BaseBuff.GetBuff does the lookup; only its null result is turned into Nil here.
		// GetCondition below works the same way with Condition.GetCondition.
		BaseBuff buff = BaseBuff.GetBuff(buff_name);
		if( buff != null )
		{
			return DynValue.FromObject(_lua, buff);
		}
		return DynValue.Nil;
	}
	
	public DynValue GetCondition(String condition_name)
	{
		Condition con = Condition.GetCondition(condition_name);
		if( con != null )
		{
			return DynValue.FromObject(_lua, con);
		}
		return DynValue.Nil;
	}

	public DynValue GetResource(String path)
	{
		// path is relative to a Resources folder and has no file extension. Whatever asset type is
		// found is returned as loaded.
		UnityEngine.Object loaded_resource = Resources.Load(path);
		if( loaded_resource != null )
		{
			return DynValue.FromObject(_lua, loaded_resource);
		}
		return DynValue.Nil;
	}
	
	public DynValue GetAllResources(String path)
	{
		// Resources.LoadAll returns an empty array when nothing is found under path, so scripts
		// normally get an array back rather than Nil.
		UnityEngine.Object[] loaded_resource = Resources.LoadAll(path);
		if( loaded_resource != null )
		{
			return DynValue.FromObject(_lua, loaded_resource);
		}
		return DynValue.Nil;
	}
	
	public DynValue DuplicateGameObject(GameObject source, String new_name)
	{
		// Instantiate copies source together with its components and children. The copy is renamed
		// and moved under the Globals object before Util.InitializeTransform runs, so that call
		// already sees the new parent.
		GameObject new_obj = (GameObject)GameObject.Instantiate(source);
		new_obj.name = new_name;
		new_obj.transform.parent = Globals.GetInstance().transform;
		Util.InitializeTransform(new_obj);
		return DynValue.FromObject(_lua, new_obj);
	}
	
	public DynValue CreateGameObject(String new_name = "GameObject")
	{
		// Same parenting as DuplicateGameObject, but starting from an empty object that holds only
		// a Transform.
		GameObject new_obj = new GameObject(new_name);
		new_obj.transform.parent = Globals.GetInstance().transform;
		Util.InitializeTransform(new_obj);
		return DynValue.FromObject(_lua, new_obj);
	}
	
	public void ExecuteScript(FileInfo file_info)
	{
		// LoadFile compiles the file into a function without running it, and Call then runs its
		// top-level code. Nothing here catches errors, so compile or runtime errors reach the
		// caller as exceptions.
		DynValue res = _lua.LoadFile(file_info.FullName);
		res.Function.Call();
	}
}
