/*
 * Singleton that holds settings as section to key to string text. The defaults come from the
 * "config" text resource. The live values come from the saved "config" data, which is first
 * written from that same template when it does not exist. The typed getters and setters convert to
 * and from strings in memory only. SaveConfiguration writes the sections back as text.
 * SaveConfiguration and ReloadConfiguration both notify the registered callbacks, and the reload
 * also passes "key_bindings" to GameInput.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ConfigManager : MonoBehaviour
{
    public delegate void Callback();
    protected Callback _onConfigUpdated;

    protected static ConfigManager _instance;

    protected Dictionary<string, Dictionary<string, string>> _configuration;
    protected Dictionary<string, Dictionary<string, string>> _defaultConfiguration;
	
	public ConfigManager()
	{
		
	}

    /// <summary>
    /// Uses a ConfigManager already in the scene, or else instantiates the "Config Manager"
    /// resource. Initialize runs only on this first lookup.
    /// </summary>
    public static ConfigManager GetInstance()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType<ConfigManager>();

            if (_instance == null)
            {
                var requested_prefab = Instantiate(Resources.Load("Config Manager")) as GameObject;
                _instance = requested_prefab.GetComponent<ConfigManager>();
            }

            _instance.Initialize();
        }

        return _instance;
    }

    /// <summary>
    /// Replaces _configuration entirely, so values set before this call are lost.
    /// </summary>
    public void Initialize()
    {
        DontDestroyOnLoad(gameObject);
        _configuration = new Dictionary<string, Dictionary<string, string>>();
        LoadConfiguration();
    }

    #region Get Values

    /// <summary>
    /// Creates the section on demand. The value is stored as text and persists only once
    /// SaveConfiguration runs.
    /// </summary>
    public void SetInt(string key, string section, int val)
    {
        if (!_configuration.ContainsKey(section))
        {
            _configuration[section] = new Dictionary<string, string>();
        }

        _configuration[section][key] = val + string.Empty;
    }

    /// <summary>
    /// Returns false with val untouched when the section or key is absent. When the text does not
    /// parse, TryParse sets val to 0 and the method returns false.
    /// </summary>
    public bool GetInt(string key, string section, ref int val)
    {
        if (!_configuration.ContainsKey(section))
        {
            return false;
        }

        if (!_configuration[section].ContainsKey(key))
        {
            return false;
        }

        if (int.TryParse(_configuration[section][key], out val))
            return true;
        else
            return false;
    }

    public void SetFloat(string key, string section, float val)
    {
        if (!_configuration.ContainsKey(section))
        {
            _configuration[section] = new Dictionary<string, string>();
        }

        _configuration[section][key] = val + string.Empty;
    }

    /// <summary>
    /// Same rules as GetInt: val is kept when the entry is missing and set to 0 when parsing fails.
    /// </summary>
    public bool GetFloat(string key, string section, ref float val)
    {
        if (!_configuration.ContainsKey(section))
        {
            return false;
        }

        if (!_configuration[section].ContainsKey(key))
        {
            return false;
        }

        if (float.TryParse(_configuration[section][key], out val))
            return true;
        else
            return false;
    }

	public void SetString(string key, string section, string val)
	{
		if(!_configuration.ContainsKey(section))
		{
			_configuration[section] = new Dictionary<string, string>();
		}

		_configuration[section][key] = val;
	}
	
	/// <summary>
	/// Returns the stored text as is, with no conversion.
	/// </summary>
	public bool GetString(string key, string section, ref string val)
	{
		if (!_configuration.ContainsKey(section))
		{
			return false;
		}
		
		if (!_configuration[section].ContainsKey(key))
		{
			return false;
		}
		
		val = _configuration[section][key];
		return true;
	}

    #endregion

    /// <summary>
    /// Lines before any header go to the unnamed "" section. Splitting on the first '=' turns "bind
    /// = a=b" into key "bind" and value "a=b". Lines without '=' are dropped. A later duplicate key
    /// overwrites an earlier one, and a repeated header merges into the existing section. Trim also
    /// strips a trailing '\r' from CRLF text.
    /// </summary>
    public Dictionary<string, Dictionary<string, string>> ParseConfiguration(string config_data)
    {
        Dictionary<string, Dictionary<string, string>> temp_config = new Dictionary<string, Dictionary<string, string>>();

        string section = string.Empty;
        temp_config[section] = new Dictionary<string, string>();

        foreach (string data_component in config_data.Split('\n'))
        {
            string data = data_component.Trim();

            if (data.Length == 0) //Blank line
                continue;

            if (data[0] == '/') //Comment line
                continue;

            if (data[0] == '[' && data[data.Length - 1] == ']') //Beginning of a section
            {
                section = data.Substring(1, data.Length - 2).Trim(); //Remove brackets and trim
                if (!temp_config.ContainsKey(section))
                    temp_config[section] = new Dictionary<string, string>(); //Add section to config
            }
            else
            {
                int equal_index = data.IndexOf('=');
                if (equal_index >= 0)
                {
                    string key = data.Substring(0, equal_index);
                    string val = data.Substring(equal_index + 1);
                    key = key.Trim();
                    val = val.Trim();

                    temp_config[section][key] = val;
                }
            }
        }

        return temp_config;
    }

	/// <summary>
	/// The defaults are always parsed from the template, whether or not saved data exists, so
	/// LoadDefaults can restore any section.
	/// </summary>
	public void LoadConfiguration()
	{
        //Set up defaults
        _defaultConfiguration = ParseConfiguration((Resources.Load("config") as TextAsset).text);

		if (!Globals.GetInstance().DataExists("config", "sav"))
		{
			// Write config
			Debug.Log("Config data not found. Creating from template.");
            Globals.GetInstance().SaveData("config", (Resources.Load("config") as TextAsset).text, "sav");
            _configuration = ParseConfiguration((Resources.Load("config") as TextAsset).text);
		}
		else
		{
			//Read config
			_configuration = ParseConfiguration(Globals.GetInstance().LoadData("config", "sav"));
		}

        ReloadConfiguration();
	}

    /// <summary>
    /// Copies the default section so that later edits do not change _defaultConfiguration. It saves
    /// even when the section has no defaults.
    /// </summary>
    public void LoadDefaults(string section)
    {
        if (_defaultConfiguration.ContainsKey(section))
        {
            _configuration[section] = new Dictionary<string, string>(_defaultConfiguration[section]);
            ReloadConfiguration();
        }

        GetInstance().SaveConfiguration();
    }

    /// <summary>
    /// Calls the callbacks but writes nothing to disk.
    /// </summary>
    public void ReloadConfiguration()
    {
        if (_configuration.ContainsKey("key_bindings"))
            GameInput.GetInstance().LoadBindingDictionary(_configuration["key_bindings"]);
        
        if (_onConfigUpdated != null)
        {
            _onConfigUpdated();
        }
    }

    /// <summary>
    /// The unnamed "" section is always skipped, so any keys it holds are not written.
    /// </summary>
    public void SaveConfiguration()
    {
        string config_data = string.Empty;
        foreach (string section in _configuration.Keys)
        {
            if (section == string.Empty) //Skip default section if no key's are in there
                continue;

            config_data += "[" + section + "]\n";
            foreach (string key in _configuration[section].Keys)
            {
                config_data += (key + "=" + _configuration[section][key] + "\n");
            }
            config_data += "\n";
        }

        Globals.GetInstance().SaveData("config", config_data, "sav");
        if (_onConfigUpdated != null)
        {
            _onConfigUpdated();
        }
    }

    /// <summary>
    /// Calls the callback once right away, so the subscriber reads the current values; a null
    /// callback is ignored.
    /// </summary>
    public void AddConfigUpdatedCallback(Callback callback)
    {
        if (callback != null)
        {
            callback();
            _onConfigUpdated += callback;
        }
    }

    public void RemoveConfigUpdatedCallback(Callback callback)
    {
        _onConfigUpdated -= callback;
    }

	public string GetValue()
	{
		return string.Empty;
	}
}
