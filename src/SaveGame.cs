/*
 * Holds one saved game: build and timestamp strings, level name, a list of game states, and
 * checksum and IV strings. ConvertToProto copies the metadata and converts each GameState, in
 * order, into a SaveGameProto.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ProtoClasses;

[System.Serializable]
public class SaveGame
{
    public string m_buildID;
    public string m_saveTimestamp;
    public string m_levelName;
    public int m_playSessionDataID = -1;
    public List<GameState> m_gameStates = new List<GameState>();
    public string m_signedChecksum = "";
    public string m_signingIV = "";
    public int m_layoutVersionNumber;

    public bool m_hardMode;
    public string m_userName;

    public SaveGame()
    {
    }
    
    public SaveGameProto ConvertToProto()
    {
        SaveGameProto proto = new SaveGameProto();
        proto.m_buildID = m_buildID;
        proto.m_saveTimestamp = m_saveTimestamp;
        proto.m_levelName = m_levelName;
        proto.m_playSessionDataID = m_playSessionDataID;
        // m_gameStates must be non-null; the field initializer supplies an empty list, which
        // yields a proto with no game states.
        for(int i=0; i<m_gameStates.Count; i++)
        {
            proto.m_gameStates.Add(m_gameStates[i].ConvertToProto());
        }
        proto.m_signedChecksum = m_signedChecksum;
        proto.m_signingIV = m_signingIV;
        proto.m_layoutVersionNumber = m_layoutVersionNumber;
        return proto;
    }
}
