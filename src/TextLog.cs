using System;
using System.Collections.Generic;
using UnityEngine;

// Object that you can look at and read stuff.
public class TextLog : MonoBehaviour
{
	public string title = string.Empty;
	/// <summary>
	/// Each page holds one block of readable text.
	/// </summary>
	public List<TextPage> pages;
	
	[Serializable]
	public class TextPage
	{
		[TextArea(5, 10)]
		public string text;
	}
}
