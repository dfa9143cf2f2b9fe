using System;
using System.Collections;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Sends a request (POST with the form, GET without) and hands the parsed JSON reply to the handler:
/// objects as Dictionary&lt;string,object&gt;, arrays typed by their elements, whole numbers as int.
/// On a failure the handler gets the error text and a non-zero code.
/// </summary>
public class WWWCallHelper : MonoBehaviour
{
	public delegate void CallResponse(object response, int error);

	public enum ErrorType
	{
		NONE,
		CONNECTION,
		PARSE
	}

	public enum NetworkCallError
	{
		NO_ERROR,
		CONNECTION_ERROR,
		PARSE_ERROR
	}

	public void Call(string url, CallResponse handler, WWWForm form)
	{
		StartCoroutine(DoCall(url, handler, form));
	}

	private IEnumerator DoCall(string url, CallResponse handler, WWWForm form)
	{
		WWW www = form == null ? new WWW(url) : new WWW(url, form);
		yield return www;

		object response = www.error;
		int error = (int)ErrorType.CONNECTION;
		if (string.IsNullOrEmpty(www.error))
		{
			try
			{
				response = new JsonReader(www.text).Deserialize();
				error = (int)ErrorType.NONE;
			}
			catch (Exception e)
			{
				response = e.Message;
				error = (int)ErrorType.PARSE;
			}
		}
		if (handler != null)
		{
			handler(response, error);
		}
	}
}
