/*
 * Defines worker job kinds and a unit with its job, structure assignment and index.
 */
using UnityEngine;

public enum WorkerJob { none, build, harvest, chop, upgrade, ability }

public class WorkerUnit : Unit {
    public int m_workerIndex;
    public StructureUnit m_structureAssignment;
    public WorkerJob m_job;

    public AudioData m_abilitySound;
}
