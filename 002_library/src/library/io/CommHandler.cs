/*
 * Sends a JSON request to connectUrl through a connector from ConnectorFactory and checks the
 * signed reply. send serialises the parameters, attaches two SHA1 hashes as metadata (one of the
 * body, one of the body joined with sid and SALT) and starts the connector. The caller then polls
 * working() and getError() and calls getResponse(), which decodes the reply once and caches the
 * result. A reply must be JSON followed by a 40-character lowercase hex SHA1 of that JSON plus sid
 * and SALT. Every failure is caught and kept in errorObj instead of being thrown.
 */
using System;
using System.Security.Cryptography;
using library.data;
using library.render;
using library.util;
using System.Collections.Generic;
using System.Text;


/* wrapper class to canduct commit coms with the server */
namespace library.io
{
	public class CommHandler
	{
		/* data hasing constants*/
		private const int HASH_LENGTH = 40;
		/// <summary>
		/// Appended after sid in both the request hash and the response hash, so client and server
		/// must use the same value.
		/// </summary>
		private const string SALT = "<SALT>";
		
		/* server url */
		protected string connectUrl;
		
		/* connection factory instance*/
		protected ConnectorFactory factory;
		
		/* object to fascilitate request and responses*/
		protected IConnector connector;
		
		/* client session id */
		protected string sid;
		
		/* internal error status */
		protected Exception errorObj;
		
		/* response object */
		protected Dictionary<string, object>  responseObj;
		
		/* constructor */
		public CommHandler()
		{
			factory = ConnectorFactory.getInstance();
		}
		
		/* build the request data*/
		protected virtual byte[] encode(Dictionary<string, object> param)
		{
			try
			{
				JsonSerialiser serialiser = new JsonSerialiser();
				return serialiser.serialiseToBytes(param);
			}
			catch(Exception e)
			{
				
				// On failure this returns null; computeHash then throws inside send, and that
				// exception becomes errorObj.
				errorObj = e;
			}
			
			return null;
		}		
		
		
		/* parse the response */
		protected virtual Dictionary<string, object> decode(byte[] data)
		{
			try
			{
				// These exceptions land in the catch below, so a missing or empty reply ends as
				// null with errorObj set.
				if(data == null)
					throw new ArgumentNullException("data is null");
				
				if(data.Length == 0)
					throw new Exception("data length is zero");
				
				Dictionary<string, object> result = null;
				
				
				string dataString = Encoding.UTF8.GetString(data);
				
				// If the whole reply parses as JSON, checkResult turns any server error in it into
				// an exception. A parse failure is ignored, and the parsed value is discarded
				// either way.
				try
				{
					JsonSerialiser serialiser = new JsonSerialiser();
					result = serialiser.deserialise(dataString);
					
				}catch(Exception){}
				
				//	if result deserialised succesfully
				if(result != null)
				{
					checkResult(result);
					result = null;
				}
				
				// split hash
				string hashCode = dataString.Substring(dataString.Length - HASH_LENGTH);
				
				// remove hash
				dataString = dataString.Substring(0, dataString.Length - HASH_LENGTH);
				
				// validate session
				string secureHashCode = computeHash(dataString + sid + SALT);
				// deserialise the data
				JsonSerialiser serialiser1 = new JsonSerialiser();
				result = serialiser1.deserialise(dataString);
				
				// The JSON is parsed before the hash check, but the parsed value is returned only
				// when the hashes match.
				if(hashCode != secureHashCode)
					throw new Exception("Parser Error");
				
				// check for server error messages
				checkResult(result);
				
				return result;
			}
			catch(Exception e)
			{
				errorObj = e;
			}
			return null;
		}
		
		
		/// <summary>
		/// Throws when "err" is present and non-zero, using "message" as the exception text. A
		/// non-integer "err" makes int.Parse throw, and a non-string "message" makes the cast
		/// throw. A dictionary under "message" is checked the same way, recursively.
		/// </summary>
		private void checkResult(Dictionary<string, object> result)
		{
			if(result.ContainsKey("err"))
			{
				int errorCode = int.Parse( result["err"].ToString() );
				
				// check for server error
				if(errorCode != 0)
				{
					string message = "Unknown Error";
					
					if(result.ContainsKey("message"))
					{
						message = (string) result["message"];
					}
					
					Exception e = new Exception(message);
					throw e;
				}
			}
			
			if(result.ContainsKey("message"))
			{
				object value = result["message"];
				
				if(value is Dictionary<string, object>)
				{
					Dictionary<string, object> messageObj = (Dictionary<string, object>) value;
					
					checkResult(messageObj);
				}
			}
		}
		
		/* compute an SHA1 hash of a text string */
		private  string computeHash(string contents)
		{
			byte[] textBuffer = Encoding.UTF8.GetBytes(contents);
			
			return computeHash(textBuffer);
		}
		
		/* compute an SHA1 hash of data */
		private  string computeHash(byte[] contents)
		{
			HashAlgorithm incoming = new System.Security.Cryptography.SHA1CryptoServiceProvider();
			byte[]  bytes = incoming.ComputeHash(contents);
			
			string result = TextUtils.byteArrayToHexString(bytes);
			
			// Lowercased so it can match the lowercase hex hash at the end of a reply, since the
			// comparison in decode is case-sensitive.
			return result.ToLower();
		}
		
		/* send a request */
		protected void send(Dictionary<string, object> param)
		{
			try
			{
				// we should not still b in error state
				if(getError() != null)
					throw new InvalidOperationException("sending in error state");
				
				// we should not still b in working state
				if(working() == true)
					throw new InvalidOperationException("still working");
				
				// invalidate responses
				responseObj = null;
				
				// obtain the bytes data
				byte[] data = encode(param);
				
				// compute integrity hash
				string hashCode = computeHash(data);
				
				// build up the contents
				string contents = Encoding.UTF8.GetString(data);
				
				// compute session integrity hash
				string hval1 = contents + sid + SALT;
				string hval2 = computeHash(hval1) ;
				
				// A fresh connector is created for each send and the previous one is simply
				// dropped.
				connector = factory.createConnector(connectUrl);
				
				connector.setMetaData("hval", hashCode);
				connector.setMetaData("ehval", hval2);
				connector.setRequest(data);
				connector.send();
			}
			catch(Exception e)
			{
				errorObj = e;
			}
			
		}
		
		/* get the response */
		public Dictionary<string, object> getResponse()
		{
			try
			{
				if(responseObj == null && connector != null)
				{
					byte[] data = connector.readResponse();
					
					responseObj = decode(data);
				}
				
				return responseObj;
			}
			catch(Exception e)
			{
				errorObj = e;
			}
			return null;
		}
		
		/* are we still waiting for a resonse */
		public bool working()
		{
			
			// Also false when there is no connector yet, so before the first send the handler
			// reports idle.
			return connector != null && connector.status() == CommState.STATUS_WORKING && getError() == null;
		}
		
		/* get the internal error object */
		public Exception getError()
		{
			// A connector error takes priority over this handler's own errorObj.
			if(connector != null && connector.errorObject() != null)
				return connector.errorObject();
					
			return errorObj;
		}
	}
	
}
