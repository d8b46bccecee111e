/*
 * Keeps the whole player profile in PlayerPrefs as one JSON blob. The blob maps each node's type
 * name to that node's own JSON. Nodes read once are cached in NodeDict, and ProfileNode subclasses
 * reach them through a static Data property. Changes reach the blob only after SaveNode, and reach
 * disk only after Save.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using GalaxyMerge.Model;
using Newtonsoft.Json;
using UnityEngine;

namespace GalaxyMerge.Profile
{
	public static class ProfileManager
	{
	    private static ProfileData _data;

	    private const string PREFS_SAVE_KEY = "key";
	 

	    /// <summary>
	    /// Loads from PlayerPrefs on first access; later accesses reuse the same object.
	    /// </summary>
	    public static ProfileData Data
	    {
	        get
	        {
	            if (_data == null)
	            {
	                _data = Load();
	            }
	            return _data;
	        }
	    }

	    /// <summary>
	    /// Maps type name to a live node object. Callers get the same reference each time, so edits
	    /// to it are visible without a save.
	    /// </summary>
	    private static Dictionary<string, object> NodeDict = new Dictionary<string, object>();

	    public static string GetJson()
	    {
	        return JsonConvert.SerializeObject(Data);
	    }

	    public static void DeleteAll()
	    {
	        PlayerPrefs.DeleteKey(PREFS_SAVE_KEY);
	        PlayerPrefs.Save();

	        NodeDict = new Dictionary<string, object>();
	        // Clears both caches, so the next node access finds nothing and rebuilds defaults.
	        _data = new ProfileData();
	    }

	    public static void Save()
	    {
	        // Serializes the per-node JSON strings as they are. A node edited in memory but never
	        // passed to SaveNode is written in its old form.
	        PlayerPrefs.SetString(PREFS_SAVE_KEY, GetJson());
	        PlayerPrefs.Save();
	    }

	    public static T GetNode<T>() where T : class, new()
	    {
	        // Keys use the short type name, so two container types with the same Name share one
	        // entry.
	        var typeName = typeof(T).Name;
	        if (NodeDict.ContainsKey(typeName))
	        {
	            return NodeDict[typeName] as T;
	        }

	        if (Data.Dict.ContainsKey(typeName))
	        {
	            // Deserialization goes through Unity's JsonUtility, so node types need
	            // [Serializable] and public fields to round-trip.
	            var node = DeserializeNode<T>(Data.Dict[typeName]);
	            NodeDict.Add(typeName, node);
	            return node;
	        }

	        // A missing node gives null rather than a new instance.
	        return default;
	    }

	    private static string SerializeNode(object node)
	    {
	        return JsonConvert.SerializeObject(node);
	    }

	    private static T DeserializeNode<T>(string json)
	    {
	        return JsonUtility.FromJson<T>(json);
	    }

	    /// <summary>
	    /// Replaces the cached object and its JSON entry together, so the next GetNode returns this
	    /// exact reference.
	    /// </summary>
	    public static void SaveNode<T>(T node) where T : class, new()
	    {
	        var typeName = typeof(T).Name;
	        var nodeJson = SerializeNode(node);

	        if (NodeDict.ContainsKey(typeName))
	        {
	            NodeDict[typeName] = node;
	        }
	        else
	        {
	            NodeDict.Add(typeName, node);
	        }

	        if (Data.Dict.ContainsKey(typeName))
	        {
	            Data.Dict[typeName] = nodeJson;
	            return;
	        }
	        Data.Dict.Add(typeName, nodeJson);
	    }

	    public static ProfileData Load()
	    {
	        if (PlayerPrefs.HasKey(PREFS_SAVE_KEY))
	        {
	            // Newtonsoft is used for the outer blob, so the string dictionary round-trips,
	            // which JsonUtility cannot do.
	            return JsonConvert.DeserializeObject<ProfileData>(PlayerPrefs.GetString(PREFS_SAVE_KEY));
	        }
	        else
	        {
	            return new ProfileData();
	        }
	    }

	}

	[Serializable]
	public class ProfileData
	{
	    public string Version;
	    public Dictionary<string,string> Dict = new Dictionary<string, string>();
	}


	/// <summary>
	/// A per-type static cache: TNode is created once only to call GetDefaultData, and TData is the
	/// saved payload.
	/// </summary>
	public abstract class ProfileNode<TData,TNode> where TData:class, new() where TNode:ProfileNode<TData,TNode>,new()
	{
	    private static TNode _instance;
	    private static TData _data;

		public abstract TData GetDefaultData();
		
	    public static TData Data
	    {
	        get
	        {
	            if (_instance == null)
	            {
	                _instance = new TNode();
	            }

	            // After ProfileManager.DeleteAll the profile no longer holds the cached node: read it anew.
	            if (_data == null || ProfileManager.GetNode<TData>() != _data)
	            {
	                // A missing node is filled with defaults and registered right away, so a
	                // second read returns the same object.
	                _data = ProfileManager.GetNode<TData>();
	                if (_data == null)
	                {
	                    _data = _instance.GetDefaultData();
	                    Debug.Log("Creating default node: " + typeof(TData).Name);
	                    ProfileManager.SaveNode(_data);
	                }
	                return _data;
	            }
	            
	            return _data;
	        }
	    }

        public static float GetSecondsSince(string dateTime)
        {
            DateTime time;
            // Returns -1 when the text does not parse, for example a null field; otherwise seconds
            // elapsed from that local time.
            if (!DateTime.TryParse(dateTime, out time)) return -1;
            return (float)(DateTime.Now - time).TotalSeconds;
        }

        public static void Save()
        {
            // Nothing reaches the profile until tutorial step exceeds 7; before that, edits live
            // only in the cached object.
            if( TutorialData.Data.Step > 7 )
            {
			    ProfileManager.SaveNode(Data);
            }
        }
    }
}
