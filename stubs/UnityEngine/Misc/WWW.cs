// Stand-in for the Unity engine (not Unity): WWW, which reads file:// URLs at once (textures and sounds from them are blank placeholders) and fails on any other URL.
using System;
using System.IO;

namespace UnityEngine
{
	public enum ThreadPriority
	{
		Low = 0,
		BelowNormal = 1,
		Normal = 2,
		High = 4
	}

	public class WWW : IDisposable
	{
		public string error;
		protected byte[] _bytes = new byte[0];
		public ThreadPriority threadPriority = ThreadPriority.Normal;
		protected string _name = "";

		public WWW(string url)
		{
			if (!url.StartsWith("file://"))
			{
				error = "Only file:// URLs can be read here: " + url;
				return;
			}
			string path = Uri.UnescapeDataString(url.Substring("file://".Length));
			try
			{
				_bytes = File.ReadAllBytes(path);
				_name = Path.GetFileNameWithoutExtension(path);
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		public bool isDone
		{
			get { return true; }
		}

		public int size
		{
			get { return _bytes.Length; }
		}

		public Texture2D texture
		{
			get
			{
				Texture2D texture = new Texture2D();
				texture.name = _name;
				return texture;
			}
		}

		public AssetBundle assetBundle
		{
			get { return error == null ? new AssetBundle() : null; }
		}

		public AudioClip GetAudioClip()
		{
			AudioClip clip = new AudioClip();
			clip.name = _name;
			return clip;
		}

		public AudioClip GetAudioClip(bool threeD)
		{
			return GetAudioClip();
		}

		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
		{
			return GetAudioClip();
		}

		public AudioClip GetAudioClipCompressed()
		{
			return GetAudioClip();
		}

		public void Dispose()
		{
		}
	}

	// Bundles are not read: every asset in one is missing.
	public class AssetBundle : Object
	{
		public Object LoadAsset(string name)
		{
			return null;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}
}
