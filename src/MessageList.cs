using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Short log of text lines, such as the HUD's combat messages. Each line is a copy of the template;
/// the oldest goes when there are more than maxMessages, and each goes after messageLife seconds.
/// </summary>
public class MessageList : MonoBehaviour
{
	public Text messageTemplate;
	public int maxMessages = 5;
	public float messageLife = 6f;

	protected List<Text> _messages = new List<Text>();
	protected List<float> _messageAges = new List<float>();

	public void Awake()
	{
		messageTemplate.gameObject.SetActive(false);
	}

	public void AddMessage(string message)
	{
		GameObject obj = Instantiate(messageTemplate.gameObject);
		obj.transform.SetParent(messageTemplate.transform.parent, false);
		// Newest last, so a layout on the parent shows the lines in order.
		obj.transform.SetAsLastSibling();
		obj.SetActive(true);
		Text message_text = obj.GetComponent<Text>();
		message_text.text = message;
		_messages.Add(message_text);
		_messageAges.Add(0f);

		while (_messages.Count > maxMessages)
		{
			RemoveMessage(0);
		}
	}

	protected void RemoveMessage(int index)
	{
		Destroy(_messages[index].gameObject);
		_messages.RemoveAt(index);
		_messageAges.RemoveAt(index);
	}

	public void Update()
	{
		// Real time, so messages still run out while the game is paused.
		for (int i = _messages.Count - 1; i >= 0; --i)
		{
			_messageAges[i] += RealTime.deltaTime;
			if (_messageAges[i] >= messageLife)
			{
				RemoveMessage(i);
			}
		}
	}
}
