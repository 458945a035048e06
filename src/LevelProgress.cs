/*
 * Holds a level's result values and copies them field by field into a new LevelProgressProto
 * through ConvertToProto.
 */
using System;
using ProtoClasses;
using UnityEngine;



[Serializable]
public class LevelProgress {

    public int m_victoryLevel;
    public int m_cakeMaxHP;
    public int m_cakeEndHP;
    public int m_spiceCollected;

    public LevelProgressProto ConvertToProto() {
        return new LevelProgressProto() {
            m_victoryLevel = m_victoryLevel,
            m_cakeMaxHP = m_cakeMaxHP,
            m_cakeEndHP = m_cakeEndHP,
            m_spiceCollected = m_spiceCollected
        };
    }
}
