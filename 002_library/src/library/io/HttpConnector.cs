/*
 * Carries one HTTP POST through Unity's WWW class and exposes its progress by polling. send builds
 * the URL from the metadata as a query string and posts sendData with a JSON content type. Nothing
 * advances on its own: checkWWW runs only from status(), and it moves the outcome into
 * recievedData or errorObj. A failed request is resent until the retries run out.
 */
using System;
using library.io;
using library.util;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

namespace library.io
{
	public class HttpConnector : IConnector
	{
		/* local url to connect to */
		private string url;
		
		/* response from the server */
		private byte[] recievedData;
		
		/* request data to send to the server */
		private byte[] sendData;
		
		/* metadata */
		private Dictionary<string, string> meta;
		
		/* error object */
		private Exception errorObj;
		
		/* standard unity3d object to manage the http request */
		private WWW www;
		
		/* manual closure flag */
		private bool closed;
		
		/* have coms been made */
		private bool commsStarted;
		
        /// <summary>
        /// Allows up to three attempts in total: the first two failures are resent and the third is
        /// kept as the error. The counter is never reset, so it spans every send on this connector.
        /// </summary>
        int retries = 3;
		/* constructor */
		public HttpConnector(string url)
		{
			this.url = url;
			
			meta = new Dictionary<string, string>();
		}
		
		/* set the request data */
		public void setRequest(byte[] data)
		{
			// Clearing the old response keeps status() from reporting the previous reply as ready.
			recievedData = null;
			sendData = data;
		}
		
		
		/* build the unity www request */
		private WWWForm buildRequest()
		{
			WWWForm form = new WWWForm();
			
			return form;
		}
		
		
		/* build the unity www url */
		private string buildUrl()
		{
			// Metadata entries become query parameters in dictionary order, giving url followed by
			// "?hval=a&ehval=b", with the values appended as given.
			string result=url;
			
			int count = 0;
			
			foreach(KeyValuePair<string, string> pair in meta)
			{
				if(count == 0)
				{
					result += "?";
				}
				else
				{
					result += "&";
				}
				
				result += pair.Key;
				result += "=";
				result += pair.Value;
				
				count++;
			}
			
			return result;
			
		}
		
		/* send the request */
		public void send()
		{
			Logger.info("sending build call");
			string action = buildUrl();
			
			Logger.info("connecting to url " + action );
			
			// sendData must be set first, because a null body makes GetString throw here.
			Logger.warn(string.Empty + Encoding.UTF8.GetString(sendData));

			System.Collections.Generic.Dictionary<string,string> headerMap = new System.Collections.Generic.Dictionary<string, string>();
			headerMap.Add("Content-Type", "application/json");
			
			
			// Supplying a body makes WWW send a POST.
			www = new WWW(action, sendData, headerMap );
			
			Logger.info("www call started");
			
			commsStarted = true;				
		}
		
		/* read the response */
		public byte[] readResponse()
		{
			return recievedData;
		}
		
		/* close the connections */
		public void close()
		{
			closed = true;
		}
		
		/* check the unity www request */
		private void checkWWW()
		{
			if(www == null)
				return;
			if(commsStarted == false)
				return;
			
			// Nothing is read until the request finishes; until then status() reports working.
			if(www.isDone == false)
				return;
			
			/* detect error */
			if(errorObj == null && string.IsNullOrEmpty(www.error) == false)
			{
				Logger.warn("www response error " + www.error);
				
				errorObj = new Exception(www.error);
				
				www = null;
				commsStarted = false;
			
                // On a retry the error is cleared and the same request is sent again with a new
                // WWW, so callers see working rather than error until the last attempt fails.
                --retries;

                if(retries > 0)
                {
                    errorObj = null;
                    send();
                }
			}
			/* detect some data */
			if(www != null && recievedData == null && www.isDone == true )
			{
				recievedData = www.bytes;
				
				Logger.warn("loaded response data " + www.bytes.Length);
				
				Logger.warn(string.Empty + Encoding.UTF8.GetString(www.bytes ));
				
				www = null;
				
				
				commsStarted = false;
			}
		}
		
		/* get the status code */
		public CommState status()
		{
			// status closed = return closed;
			if(closed == true)
				return CommState.STATUS_CLOSED;
			
			// Polling is what advances the request: without calls to status() the reply is never
			// collected.
			checkWWW();
			
			// status errors when error
			if(errorObj != null)
			{	
				return CommState.STATUS_ERROR;
			}
			// status response ready = when the response is ready
			if(recievedData != null)
				return CommState.STATUS_RESPONSE_READY;
			// status working when the reques is still being made
			if(www != null)
				return CommState.STATUS_WORKING;
			
			// status ready when nothing is happening
			return CommState.STATUS_READY;
		}
		
		/* get the error object */
		public Exception errorObject()
		{
			return errorObj;
		}
		
		/* set meta data */
		public void setMetaData(string key, string val)
		{
		
			meta[key] = val;
		}
		
		/* get metadata back */
		public string getMetaData(string key)
		{
			if(meta.ContainsKey(key))
			{
				return meta[key];
			}
			
			return null;
		}
	}
	
}
