using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A server reply waiting to be handled. PerformQuery queues it, PrepareReply (on a worker thread)
/// parses responseData into aData and sets complete, and SocialManager.Update hands it to
/// HandleReply on the main thread.
/// </summary>
public class ReplyToProcess
{
	public string id;
	public string sMethod;
	public string responseData;
	public GameObject pReceiver;
	public string clientData;
	public bool wwwIsNull;
	public bool wwwHasError;

	public Dictionary<string, object> aData;
	public Exception exception;
	public volatile bool threadStarted;
	public volatile bool complete;
	public bool processing;

	public ReplyToProcess(string id, string sMethod, string responseData, GameObject pReceiver, string clientData, bool wwwIsNull, bool wwwHasError)
	{
		this.id = id;
		this.sMethod = sMethod;
		this.responseData = responseData;
		this.pReceiver = pReceiver;
		this.clientData = clientData;
		this.wwwIsNull = wwwIsNull;
		this.wwwHasError = wwwHasError;
	}
}
