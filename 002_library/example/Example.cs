// A short example of the library, used the way a caller uses it:
//   dotnet run --project 002_library/example
using System;
using System.Collections.Generic;
using System.IO;
using library.data;
using library.render;

public class Example
{
	public static void Main()
	{
		// the engine's persistent-data folder; DataStorer reads it the first time it is used
		UnityEngine.Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "library-example");
		Directory.CreateDirectory(UnityEngine.Application.persistentDataPath);
		saveAndLoad();
		formatNumbers();
		parseReply();
	}

	private static void saveAndLoad()
	{
		// an empty dictionary the first time; afterwards the last run's player and its save count
		Dictionary<string, object> player = DataStorer.LoadEncodedXML();
		Console.WriteLine("found " + player.Count + " keys, saved " + DataStorer.SaveCounter + " times before");
		player["name"] = "Ann";
		player["coins"] = 125000L;
		player["level"] = 7L;
		DataStorer.SaveEncodedXML(player);
		Dictionary<string, object> loaded = DataStorer.LoadEncodedXML();
		Console.WriteLine("player file: " + Path.Combine(UnityEngine.Application.persistentDataPath, "playerInfo.dat"));
		Console.WriteLine("loaded back: " + new JsonSerialiser().serialise(loaded) + ", saves so far: " + DataStorer.SaveCounter);
	}

	private static void formatNumbers()
	{
		TextUtils.updateLocale("en-US");
		Console.WriteLine("coins: " + TextUtils.formatInt(1234567) + ", price: $" + TextUtils.formatNumber(4.5, 2));
		TextUtils.updateLocale("fr-FR");
		Console.WriteLine("coins (fr): " + TextUtils.formatInt(1234567));
		TextUtils.updateLocale("en-US");
		Console.WriteLine("bonus in: " + TextUtils.secondsToCountdownTime(3725) + " (" + TextUtils.secondsToNiceText(3725) + ")");
	}

	private static void parseReply()
	{
		string reply = "{\"err\":0,\"message\":{\"tracking\":{\"coins\":5000,\"spins\":12},\"time\":{\"now\":1700000000}}}";
		Dictionary<string, object> json = new JsonSerialiser().deserialise(reply);
		Dictionary<string, object> message = (Dictionary<string, object>)json["message"];
		TrackingStore.load((Dictionary<string, object>)message["tracking"]);
		TrackingStore.incrementCounter("spins");
		Console.WriteLine("spins after one more: " + TrackingStore.getCounter("spins") + ", changed for the server: " + new JsonSerialiser().serialise(TrackingStore.save(true)));
	}
}
