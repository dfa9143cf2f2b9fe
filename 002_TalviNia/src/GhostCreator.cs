/*
 * Stores a recorded ghost run, with its level events, gear and boosts, and moves it to and from
 * disk through the persistence manager. GhostCreator owns one GhostPersistentData and names its
 * file by adding "_ghostData.dat" to the path given at construction. Setters keep the caller's
 * lists as they are, and getters hand back those same references. Decoded data is restored through
 * OnLoadPersistentData, which accepts only the current ghost data version.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Saved form of a ghost; the constructor sets versionNumber to the current
/// DataObjectVersions.GhostDataVersion, so a new object carries the current version.
/// </summary>
public class GhostPersistentData : TalviNia.PersistenceManager.IPersistentDataObject
{
    public List<LevelEvent> GhostEvents;
    public List<String> GhostGear;
    public List<String> Boosts;
    public float versionNumber = 1.0f;

    public GhostPersistentData()
    {
        versionNumber = DataObjectVersions.GhostDataVersion;
    }


    /// <summary>
    /// Expects a string-keyed dictionary; anything else leaves the fields unchanged. A missing
    /// versionNumber throws OldVersionException with -1, a different one throws with the loaded
    /// value, and only an exact match is parsed.
    /// </summary>
    public void OnLoadPersistentData(System.Object data, int version)
    {
        Dictionary<string, object> dataDict = data as Dictionary<string, object>;

        if (dataDict != null)
        {
            if (dataDict.ContainsKey("versionNumber"))
            {
                float loadedVersionNumber = Convert.ToSingle(dataDict["versionNumber"]);
                if (loadedVersionNumber != DataObjectVersions.GhostDataVersion)
                {
                    throw new TalviNia.PersistenceManager.OldVersionException(loadedVersionNumber, DataObjectVersions.GhostDataVersion);
                }

                // Gear and boosts are read only when GhostEvents is an object array; each event
                // must be a dictionary with ID, Progress, MetaData and Index keys, and a missing
                // key throws.
                var events = dataDict["GhostEvents"] as object[];
                if (events != null)
                {
                    List<System.Object> eventList = new List<object>(events);
                    GhostEvents = new List<LevelEvent>();
                    foreach ( System.Object o in eventList)
                    {
                        Dictionary<string, System.Object> eventDictionary = o as Dictionary<string, object>;

                        string ID = Convert.ToString(eventDictionary["ID"]);
                        float progress = Convert.ToSingle(eventDictionary["Progress"]);
                        var metaData = eventDictionary["MetaData"] as Dictionary<string, object>;
                        int index = Convert.ToInt32(eventDictionary["Index"]);

                        LevelEvent newEvent = new LevelEvent(ID, progress, metaData, index);
                        GhostEvents.Add(newEvent);
                    }

                    // OfType drops null entries, and a missing or non-string[] value gives an
                    // empty list.
                    String[] gear = dataDict["GhostGear"] as string[];
                    
                    if (gear != null)
                        GhostGear = gear.OfType<string>().ToList();
                    else
                        GhostGear = new List<string>();
                  

                    String[] boosts = dataDict["Boosts"] as string[];
                    if ( boosts != null && boosts.Length > 0)
                        Boosts = boosts.OfType<string>().ToList();
                    else
                        Boosts = new List<string>();

                    
                }
            }
            else
            {
                throw new TalviNia.PersistenceManager.OldVersionException(-1, DataObjectVersions.GhostDataVersion);
            }
        }

    }
}

public class GhostCreator
{
    private string m_path;

    private GhostPersistentData m_ghostData = new GhostPersistentData();

    public GhostCreator(string path)
    {
        m_path = path;
    }

    public byte[] SaveGhost()
    {
        Debug.Log("Saving ghost" + m_path + "_ghostData.dat");
        return TalviNia.PersistenceManager.Instance.SaveObject(m_path + "_ghostData.dat", m_ghostData);
    }

    public void LoadGhost()
    {
        Debug.Log("Loading ghost" + m_path + "_ghostData.dat");
        // Any failure while loading deletes the file, so a broken or outdated ghost is dropped
        // rather than loaded again later.
        try
        {
            TalviNia.PersistenceManager.Instance.LoadObject(m_path + "_ghostData.dat",  m_ghostData); 
        }
        catch (Exception e)
        {
            Debug.Log("Deleting " + m_path + "_ghostData.dat due to exception " + e);
            File.Delete(m_path + "_ghostData.dat");
        }
    }

    /// <summary>
    /// Exceptions are only logged, so after a failure the fields may hold a mix of new and earlier
    /// values, e.g. a fresh events list with the old gear.
    /// </summary>
    public void RestoreGhost(System.Object data, int version)
    {
        try
        {
            m_ghostData.OnLoadPersistentData(data, version);
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    /// <summary>
    /// Keeps the caller's list itself, so later changes to that list show up in this ghost.
    /// </summary>
    public void SetInputEvents(List<LevelEvent> inputs)
    {
        m_ghostData.GhostEvents = inputs;
    }

    public void SetGear(List<string> gear)
    {
        m_ghostData.GhostGear = gear;
    }

    public void SetBoosts(List<string> boosts)
    {
        m_ghostData.Boosts = boosts;
    }
    public List<LevelEvent> GetInputEvents()
    {
        if (m_ghostData != null)
            return m_ghostData.GhostEvents;
        else
            return null;
    }

    public List<string> GetGear()
    {
        if (m_ghostData != null)
            return m_ghostData.GhostGear;
        else
            return null;
    }

    public List<string> GetBoosts()
    {
        if (m_ghostData != null)
            return m_ghostData.Boosts;
        else
            return null;
    }


}
