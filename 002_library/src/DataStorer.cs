/*
 * Persists a player dictionary to one file under Unity's persistent data path and reads it back.
 * SaveEncodedXML serialises the dictionary to JSON, Base64-encodes its UTF-8 bytes and writes the
 * result as XML of EncodedPlayerData, together with a format version and a running save counter.
 * LoadEncodedXML reverses those steps and restores the counter. Both methods share the static
 * counter and lastException, and report failure through their return values rather than by
 * throwing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using library.data;
using library.util;
using UnityEngine;
using System.Xml.Serialization;
	
public class DataStorer
{
	/// <summary>
	/// Holds the most recent exception caught by either save or load. It is only ever overwritten,
	/// so an older value can remain after later calls succeed.
	/// </summary>
	private static Exception lastException;
	private static int saveCounter = 0;
	private static string FILEPATH = Application.persistentDataPath + "/playerInfo.dat";
	
	public DataStorer(){}
	
	public static Exception getLastException(){
		return lastException;
	}
    
    public static int SaveCounter {
        set {
            saveCounter = value;
        }
        get {
            return saveCounter;
        }
    }
    
	public static bool SaveEncodedXML( Dictionary<string,object> playerDict)
	{
		Debug.Log ("~~~~~~~~~~ SAVING TO FILE ~~~~~~~~~~~");
		try{
			
			JsonSerialiser serialiser = new JsonSerialiser();
			string serviceResult = serialiser.serialise(playerDict);
			
			byte[] contentAsBytes = System.Text.Encoding.UTF8.GetBytes(serviceResult);
			
			string encodedData = Convert.ToBase64String(contentAsBytes);
			
			EncodedPlayerData eData = new EncodedPlayerData();
			
			eData.encodedData = encodedData;
			eData.version = 1;
			
            // The counter is bumped before the file is written, so a save that fails afterwards
            // still advances it. For example, if a load restored 4, the next save writes 5.
            saveCounter++;
            Debug.Log("SAVECOUNTER: " + saveCounter);
			eData.saveCounter = saveCounter;
			
			XmlSerializer ser = new XmlSerializer(typeof(EncodedPlayerData)); 
			
			// File.Create truncates any existing file, so each save replaces the previous one
			// entirely.
			using(FileStream fs = File.Create(FILEPATH))
			{
				ser.Serialize(fs, eData);
				fs.Close();
			}
			
			return true;
			
		}catch(Exception e){
			Debug.LogError(e);
			
			lastException = e;
		}		
	
		return false;
	}
    
	public static Dictionary<string, object> LoadEncodedXML(){
	
		try{
			
			Debug.Log("Loading From: " + FILEPATH);
			// A missing file is not treated as an error: an empty dictionary is returned and
			// lastException is left untouched.
			if(File.Exists(FILEPATH))
			{
				
				using(FileStream fs = File.Open(FILEPATH, FileMode.Open))
				{
					XmlSerializer ser = new XmlSerializer(typeof(EncodedPlayerData)); 
					
					object obj = ser.Deserialize( fs );	
					
					// If the XML holds no EncodedPlayerData, eData is null and the next
					// dereference throws; the catch below then returns an empty dictionary.
					EncodedPlayerData eData = obj as EncodedPlayerData;
					
					JsonSerialiser serialiser = new JsonSerialiser();
				
					byte[] decodeBytes = Convert.FromBase64String(eData.encodedData);
					
					string serviceResult = Encoding.UTF8.GetString(decodeBytes);
					
					Dictionary<string, object> pMap = serialiser.deserialise(serviceResult);
					
	                // Taking the counter from the file means the next save continues from the
	                // stored value instead of starting again from zero.
	                saveCounter = eData.saveCounter;
					
					string message = "****Loaded****  Version: " + eData.version + " ***** Save Counter: " + saveCounter;
	                message += "\n{ " + pMap.Keys + ", " + pMap.Values + " } ";
	                
					Debug.Log(message);
		
					return pMap;
				}
			}else{
			
				Debug.LogWarning("MISSING FILE!");
				return new Dictionary<string, object>();
			}
			
			
		}catch(Exception e){
			UnityEngine.Debug.Log(e);
			lastException = e;
		}
		
		return new Dictionary<string, object>();
		
	}
	

}

/// <summary>
/// XML payload written to disk. encodedData is Base64 of the JSON text, version is always written
/// as 1 by SaveEncodedXML, and saveCounter is the count at save time.
/// </summary>
[Serializable]
public class EncodedPlayerData
{
	public string encodedData;
	public int version;
    public int saveCounter;
}
