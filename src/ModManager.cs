/*
 * Keeps one persistent mod loader that, when first created or found, scans the Mods folder, orders
 * and filters its subfolders using disabled_mods.cfg and load_order.cfg, and runs each subfolder's
 * .wmd scripts through the ScriptParser component. While one folder's scripts run, _modPath points
 * at that folder, so LoadAssetAtPath and LoadAssetFromBundle resolve relative paths against it.
 * Bundles opened during that time are cached and then unloaded once the folder is done. Folders
 * whose scripts throw are recorded, and PromptModErrors later shows them in a popup and clears the
 * list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using MoonSharp.Interpreter;

using Wenzil.Console;

public class ModManager : MonoBehaviour
{
	/// <summary>
	/// Shared instance, set by GetInstance; Start destroys any other ModManager object.
	/// </summary>
	protected static ModManager _instance;
	protected ScriptParser _scriptParser;
	/// <summary>
	/// Full path of the mod folder whose scripts are running right now; it is empty between folders
	/// and after loading ends.
	/// </summary>
	protected string _modPath = "";
	/// <summary>
	/// Set as soon as any .wmd file is attempted, even if that script then throws.
	/// </summary>
	protected bool _usingMods;
	/// <summary>
	/// Cache keyed by the full file URL, so a bundle requested several times while one folder loads
	/// is opened only once.
	/// </summary>
	protected Dictionary<string, AssetBundle> _loadedBundles;
	/// <summary>
	/// Names of mod folders with at least one failing script, each stored once.
	/// </summary>
	protected List<string> _errorModDirectories = new List<string>();

	public ModManager () {}
	/// <summary>
	/// Returns null while the game is quitting. Otherwise it uses the stored instance, or finds one
	/// in the scene, or instantiates the "Mod Manager" prefab from Resources. Initialize runs only
	/// at the moment the instance is first found or created, so mods load once for that instance.
	/// </summary>
	public static ModManager GetInstance()
	{
		if (Globals.isQuitting) {
			return null;
		}

		// Check if the mod manager object exists already
		if (_instance == null)
		{
			// Look for one in the scene first
			_instance = GameObject.FindObjectOfType<ModManager>();

			// Otherwise, just initialize it
			if (_instance == null)
			{
				_instance = ((GameObject)Instantiate(Resources.Load("Mod Manager"))).GetComponent<ModManager>();
			}

			if (_instance != null)
			{
				_instance.Initialize();
			}
		}

		return _instance;
	}

	public void Start()
	{
		// An object that is not the shared instance deactivates and destroys itself at once,
		// leaving a single manager.
		if (this != GetInstance())
		{
			gameObject.SetActive(false);
			DestroyImmediate(gameObject);	
			return;
		}
	}

	public void PromptModErrors()
    {
        // Nothing is shown when no errors were recorded; clearing the list at the end means each
        // batch of errors is reported only once.
        if (_errorModDirectories.Count > 0)
        {
            Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
            Globals.GetInstance().popup.BeginPopup("Error Loading Mods");
            PopupLabel errorLabel = Globals.GetInstance().popup.AddWidget<PopupLabel>("");
            errorLabel.SetLabel("The following mods had issues loading:\n\n" + Util.StringifyList(_errorModDirectories) + "\n\nPlease check the Developer Console for more information.");
            Globals.GetInstance().popup.AddWidget<PopupSpacer>("");
            PopupButton okayButton = Globals.GetInstance().popup.AddWidget<PopupButton>("") as PopupButton;
            okayButton.SetAlignment(TextAnchor.UpperRight);
            okayButton.SetLabel("Okay");
            okayButton.AddCallback(delegate (PopupButton button)
            {
                Globals.GetInstance().popup.ClosePopup();
            });
            Globals.GetInstance().popup.EndPopup();
            _errorModDirectories.Clear();
        }
    }

	public WWW LoadAssetAtPath(string asset)
	{
		string path = "file://" + _modPath + "\\" + asset;
		path = path.Replace('\\', '/');
		
		WWW asset_wwww = new WWW(path);
		
		if (!string.IsNullOrEmpty(asset_wwww.error))
		{
			Console.Log("Error loading asset.");
			return null;
		}
		
		return asset_wwww;
	}

	/// <summary>
	/// Resolves the bundle path the same way as LoadAssetAtPath, reuses a cached bundle for that
	/// path, and returns null when opening fails or the bundle is null.
	/// </summary>
	public object LoadAssetFromBundle(string asset, string bundle)
	{
		string path = "file://" + _modPath + "\\" + bundle;
		path = path.Replace('\\', '/');
		
		AssetBundle asset_bundle = null;
		
		if (_loadedBundles.ContainsKey(path))
		{
			asset_bundle = _loadedBundles[path];
		}
		else
		{
			WWW bundle_wwww = new WWW(path);
			
			if (!string.IsNullOrEmpty(bundle_wwww.error))
			{
				Console.Log("Error loading asset bundle.");
				return null;
			}
			
			if (bundle_wwww.assetBundle == null)
			{
				Console.Log("Couldn't load asset bundle.");
				return null;
			}
			asset_bundle = bundle_wwww.assetBundle;
			// Only the WWW request is disposed; the bundle itself stays in the cache until
			// UnloadLoadedBundles.
			bundle_wwww.Dispose();

			_loadedBundles[path] = asset_bundle;
		}

		if (asset_bundle == null)
		{
			Console.Log("Null bundle.");
			return null;
		}
		object loaded_asset = asset_bundle.LoadAsset(asset);
		// For prefabs, every material on active and inactive child renderers that has _Mode gets a
		// shader chosen by that value: 0 gives Toon/Lighted, 1 gives Toon/Cutout and 2 gives
		// Toon/Transparent. Any other value keeps the shader but still receives the ramp texture.
		// The shared materials are edited, so all instances made from the prefab see the change.
		if (loaded_asset is GameObject)
		{
			GameObject prefab = loaded_asset as GameObject;
			Renderer[] renderers = prefab.GetComponentsInChildren<Renderer>(true);
			foreach (Renderer renderer in renderers)
			{
				foreach (Material material in renderer.sharedMaterials)
				{
					if (material.HasProperty("_Mode")) {
						float mode = material.GetFloat ("_Mode");
						if (Mathf.Approximately(mode, 0f))
							material.shader = Shader.Find ("Toon/Lighted");
						else if (Mathf.Approximately(mode, 1f))
							material.shader = Shader.Find ("Toon/Cutout");
						else if (Mathf.Approximately(mode, 2f))
							material.shader = Shader.Find ("Toon/Transparent");

						material.SetTexture ("_Ramp", Globals.GetInstance().rampTexture);
					}
				}
			}
		}
		
		return loaded_asset;
	}

	/// <summary>
	/// Must run before any asset loading, because it creates _loadedBundles, and it needs a
	/// ScriptParser on the same GameObject. It returns early when there is no Mods folder relative
	/// to the working directory.
	/// </summary>
	public void Initialize ()
	{
		_loadedBundles = new Dictionary<string, AssetBundle>();

		DontDestroyOnLoad(gameObject);	
		_scriptParser = GetComponent<ScriptParser>();

		Console.Log("Initializing Mod Manager.");
		_scriptParser.Initialize();

		DirectoryInfo directory = null;
		try
		{
			directory = new DirectoryInfo("Mods/");
		}
		catch (DirectoryNotFoundException)
		{
		}
		
		if (directory == null || !directory.Exists) {
			Console.Log("No mod folder found");
			return;
		}
		List<string> disabledModsFilter = new List<string>();
		// Missing config files are first created from the Resources templates through
		// Globals.SaveData, and then read below directly by file name.
		if (!Globals.GetInstance().DataExists("disabled_mods", "cfg")) {
			Debug.Log("disabled_mods not found. Creating from template.");
			Globals.GetInstance().SaveData("disabled_mods", (Resources.Load("disabled_mods") as TextAsset).text, "cfg");
		}
		if (!Globals.GetInstance().DataExists("load_order", "cfg")) {
			Debug.Log("load_order not found. Creating from template.");
			Globals.GetInstance().SaveData("load_order", (Resources.Load("load_order") as TextAsset).text, "cfg");
		}
		try {
			FileInfo disabledModsFile = new FileInfo("disabled_mods.cfg");
			StreamReader fileStream = disabledModsFile.OpenText();
			string filesText = fileStream.ReadToEnd();
			fileStream.Close();
            // Each line is one folder name; the disabled filter below compares names exactly, with
            // no trimming and no case folding.
            disabledModsFilter = new List<string>(filesText.Split('\n'));
            string consoleText = "";
            consoleText = "Ignoring mod paths:\n";
            foreach (string filter in disabledModsFilter)
            {
                consoleText += "-" + filter + "\n";
            }
            Console.Log(consoleText);
        } catch (System.Exception) {
			Console.Log("No disabled_mods.cfg file found.");
		}

        List<string> loadOrder = new List<string>();
        List<DirectoryInfo> directoryList = new List<DirectoryInfo>(directory.GetDirectories());
        try
        {
            FileInfo loadOrderFile = new FileInfo("load_order.cfg");
            StreamReader fileStream = loadOrderFile.OpenText();
            string filesText = fileStream.ReadToEnd();
            fileStream.Close();
            loadOrder = new List<string>(filesText.Split('\n'));
            string consoleText = "";
            consoleText = "Mod Load Order:\n";
            foreach (string order in loadOrder)
            {
                consoleText += "-" + order + "\n";
            }
            Console.Log(consoleText);
        }
        catch (System.Exception)
        {
            Console.Log("No load_order.cfg file found.");
        }

        // Names before the first blank line move to the front in the listed order, names after it
        // move to the end in the listed order, and unlisted folders stay in between. Matching
        // ignores case and surrounding spaces. For example, folders [A,B,C,D] with lines C, A,
        // blank, B become [C,A,B,D], then [C,A,B,D], and finally [C,A,D,B].
        int currentPosition = 0;
        // Becomes true at the first blank line and stays true for the rest of the list.
        bool hafToMove = false;

        for (int i = 0; i < loadOrder.Count; i++)
        {
            if (loadOrder[i].ToLower().Trim() == "")
            {
                hafToMove = true;
                continue;
            }
            for (int j = 0; j < directoryList.Count; j++)
            {
                if (directoryList[j].Name.ToLower().Trim() == loadOrder[i].ToLower().Trim())
                {
                    DirectoryInfo container = directoryList[j];
                    directoryList.RemoveAt(j);
                    if (!hafToMove)
                    {
                        directoryList.Insert(currentPosition, container);
                        currentPosition++;
                    }
                    else
                    {
                        directoryList.Add(container);
                    }
                    break;
                }
            }
        }

        for (int i = 0; i < directoryList.Count; i++)
        {
            if (disabledModsFilter.Contains(directoryList[i].Name))
            {
                directoryList.RemoveAt(i);
                // Stepping back re-checks the element that shifted into this slot after the
                // removal.
                i--;
                continue;
            }
        }
          

		foreach (DirectoryInfo mod_directory in directoryList)
		{
			_modPath = mod_directory.FullName;
			Console.Log("Loading mod files in directory: " + mod_directory.Name);
            // A folder's own load_order.cfg replaces loadOrder for ordering its files; without
            // one, the list from the previous step (global or an earlier mod's) is reused.
            FileInfo[] orderFile = mod_directory.GetFiles("load_order.cfg");

            if (orderFile.Length > 0)
            {
                try
                {
                    FileInfo loadOrderFile = orderFile[0];
                    StreamReader fileStream = loadOrderFile.OpenText();
                    string filesText = fileStream.ReadToEnd();
                    fileStream.Close();
                    loadOrder = new List<string>(filesText.Split('\n'));
                }
                catch (System.Exception)
                {
                    Console.Log("No load_order.cfg file found for mod " + mod_directory.Name);
                }
            }

            List<FileInfo> filesToLoad = new List<FileInfo>(mod_directory.GetFiles("*.wmd"));

            currentPosition = 0;
            hafToMove = false;

            for (int i = 0; i < loadOrder.Count; i++)
            {
                if (loadOrder[i].ToLower().Trim() == "")
                {
                    hafToMove = true;
                    continue;
                }
                for (int j = 0; j < filesToLoad.Count; j++)
                {
                    // Files are matched by name without extension, ignoring case and surrounding
                    // spaces, with the same front, blank line and end rule as for folders.
                    if (Path.GetFileNameWithoutExtension(filesToLoad[j].Name.ToLower()).Trim() == loadOrder[i].ToLower().Trim())
                    {
                        FileInfo container = filesToLoad[j];
                        filesToLoad.RemoveAt(j);
                        if (!hafToMove)
                        {
                            filesToLoad.Insert(currentPosition, container);
                            currentPosition++;
                        } else
                        {
                            filesToLoad.Add(container);

                        }
                        break;
                    }
                }
            }

            foreach (FileInfo file in filesToLoad)
			{
				string name = file.Name;
				//Strip file extension
				name = name.Substring(0, name.LastIndexOf('.'));
				Console.Log("Loading mod file: " + name);
				_usingMods = true;
				try
				{
					// Exceptions are caught per file, so one failing script does not stop the
					// rest; interpreter errors log MoonSharp's DecoratedMessage, and the folder
					// name is recorded once.
					_scriptParser.ExecuteScript(file);
				}
				catch (InterpreterException ie)
				{
                    if (!_errorModDirectories.Contains(mod_directory.Name))
                    {
                        _errorModDirectories.Add(mod_directory.Name);
                    }
					Console.Log("<color=#FF0000>Error with mod file " + file.Directory.Name + "/" + file.Name + ":</color>\n" + ie.GetType().Name + ": " + ie.DecoratedMessage);
				}
				catch (System.Exception e)
				{
                    if (!_errorModDirectories.Contains(mod_directory.Name))
                    {
                        _errorModDirectories.Add(mod_directory.Name);
                    }
					Console.Log("<color=#FF0000>Error with mod file " + file.Directory.Name + "/" + file.Name + ":</color>\n" + e.GetType().Name + ": " + e.Message);
				}
			}
			
			// After each folder its bundles are unloaded with Unload(false), so assets already
			// loaded stay alive while the cache starts empty for the next folder.
			UnloadLoadedBundles();
			_modPath = "";
		}
	}
	
	public void UnloadLoadedBundles()
	{
		foreach (AssetBundle bundle in _loadedBundles.Values)
		{
			bundle.Unload(false);
		}
		
		_loadedBundles.Clear();
	}

	public bool IsModded()
	{
		return _usingMods;
	}
}
