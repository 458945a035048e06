/*
 * Reads and writes protobuf-serialized objects through one shared ProtoSerializer. In jump run
 * mode with PlayFab enabled, data is stored as a Base64 string in PlayFab player data under the
 * key dirPath + fileName. Otherwise it goes to a local file, optionally under
 * Application.persistentDataPath. Loading returns default(T) when nothing is found. On Windows, a
 * file that fails protobuf parsing is reread through EasySerializer and converted for a few known
 * types.
 */
using UnityEngine;
using System.IO;
using ProtoClasses;
using System;
using Ionic.Zip;

public static class ProtoIO 
{
    private static ProtoSerializer m_serializer = new ProtoSerializer();

    /// <summary>
    /// Deserializes a TextAsset loaded from a Resources folder, treating the asset's bytes as the
    /// protobuf data.
    /// </summary>
    public static T LoadObjectFromResources<T>(string resourcesPath)
    {
        TextAsset ta = UnityEngine.Resources.Load(resourcesPath, typeof(TextAsset)) as TextAsset;
        if (ta == null)
        { return default(T); }                                  // basically 'null' since default(T) compiler replaces with nulls automatically

        T returnObject = default(T);
        using (MemoryStream ms = new MemoryStream(ta.bytes))
        {
            returnObject = (T)m_serializer.Deserialize(ms, null, typeof(T));
        }

        return returnObject;
    }
    
    public static T LoadObjectFromFile<T>(string dirPath, string fileName, bool usePersistentDataFolder = true, bool usePlayFab = true) 
    {
        T returnObject = default(T);
        
        // Both conditions are needed; another run mode, or usePlayFab set to false, sends the call
        // to the local file path below.
        if(GameSystem.Get().m_runMode == RunMode.jump && usePlayFab == true)
        {
            PlayFabManager pfm = GameSystem.Get().m_jumpPlayFabManager;
            
            //make a call to the pfm to get the requested data
            string fileNameAndPath = dirPath + fileName;
            string base64String = pfm.GetDataValueForKey(fileNameAndPath);
            
            // The PlayFab manager's value "empty" is treated as no saved data.
            if(base64String == "empty")
            {
                //base64 shouldn't be null!
                return default(T);
            }

            byte[] bytes = System.Convert.FromBase64String(base64String);
            MemoryStream memStream = new MemoryStream(bytes);
            
            // A protobuf parse error is logged and turned into default(T), so the caller sees the
            // same result as for missing data.
            try
            {
                returnObject = (T)m_serializer.Deserialize(memStream, null, typeof(T));
            }
            catch(ProtoBuf.ProtoException)
            {
                Debug.Log("ERROR Could not deserialize " + fileNameAndPath);
                return default(T);
            }
        }
        else
        {
            string filePath = string.Empty;
            if (usePersistentDataFolder)
            {
                // With usePersistentDataFolder false, dirPath + fileName is used as given.
                filePath = filePath + Application.persistentDataPath + "/";
            }
            
            filePath = filePath + dirPath + fileName;
            if (!File.Exists(filePath))
            {
                return default(T);
            }
            
            //tracking down an error with Steam builds. try/catch were not working because the logic was failing, instead of the language-builtin
            //exception throws. The throw is true, but not on the proto file, on the old binaryformatted file. This catch allows us to do some adhoc conversions
            //for existing files.
            bool doAdhocConversion = false;
            // The stream is closed at the end of this block, before the conversion step below
            // runs.
            using (FileStream fs = new FileStream(filePath, FileMode.Open))
            {
                try
                {
                    returnObject = (T)m_serializer.Deserialize(fs, null, typeof(T));
                }
                catch (ProtoBuf.ProtoException)
                {
                    // Only Windows sets the conversion flag; on other platforms the exception is
                    // swallowed and default(T) is returned.
                    if((int)GameSystem.GetPlatformType() == (int)PlatformType.WINDOWS)
                    {
                        doAdhocConversion = true;
                    }
                }
            }
            
            if(doAdhocConversion == true)
            {
                // Each supported type is rebuilt from its serializable class through
                // ConvertToProto; leaderboard caches and any other type give default(T).
                if(typeof(T) == typeof(GameSettingsProto))
                {
                    returnObject = (T)(object)(EasySerializer.DeserializeObjectFromFile(dirPath,fileName) as GameSettings).ConvertToProto();
                }
                else if(typeof(T) == typeof(LeaderboardCacheProto)) //we don't care if leaderboard cache becomes invalid
                {
                    return default(T);
                }
                else if(typeof(T) == typeof(SaveGameProto))
                {
                    returnObject = (T)(object)(EasySerializer.DeserializeObjectFromFile(dirPath,fileName) as SaveGame).ConvertToProto();
                }
                else if(typeof(T) == typeof(PlayerProgressProto))
                {
                    returnObject = (T)(object)(EasySerializer.DeserializeObjectFromFile(dirPath,fileName) as PlayerProgress).ConvertToProto();
                }
                else
                {
                    return default(T);
                }
            }
        }
        
        return returnObject;
    }
    
    /// <summary>
    /// Writes to the same key or path that LoadObjectFromFile reads when given the same dirPath,
    /// fileName and flags.
    /// </summary>
    public static void SaveObjectToFile(object dataToSave, string dirPath, string fileName, bool usePersistentDataFolder, bool usePlayFab = true)
    {
        if(GameSystem.Get().m_runMode == RunMode.jump && usePlayFab == true)
        {
            PlayFabManager pfm = GameSystem.Get().m_jumpPlayFabManager;
            
            string fileNameAndPath = dirPath + fileName;
            MemoryStream memStream = new MemoryStream();

            m_serializer.Serialize(memStream, dataToSave);
            string base64Data = Convert.ToBase64String(memStream.ToArray());
            
            pfm.UpdatePlayerData(fileNameAndPath, base64Data);
        }
        else
        {
            string filePath = "";
            if (usePersistentDataFolder)
            {
                filePath = filePath + Application.persistentDataPath + "/";
            }
            filePath = filePath + dirPath;
            
            // Creates the directory chain first so the FileStream open does not fail on a missing
            // folder; FileMode.Create replaces any existing file.
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            using (FileStream fs = new FileStream(filePath + fileName, FileMode.Create))
            {
                m_serializer.Serialize(fs, dataToSave);
            }
        }
    }
    
    /// <summary>
    /// Serializes to memory and returns the bytes, with no file or PlayFab involved.
    /// </summary>
    public static byte[] SerializeObjectToByteArray(object serializableObject)
    {
        byte[] byteArray;
        using (MemoryStream ms = new MemoryStream())
        {
            m_serializer.Serialize(ms, serializableObject);
            byteArray = ms.ToArray();
        }

        return byteArray;
    }
}
