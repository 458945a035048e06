/// <summary>
/// A rock on the map. BroAnt gathers every one present when it spawns, picks up one in reach and
/// throws it at a tower; the rock dies when picked up.
/// </summary>
public class BroAntThrowable : StructureUnit
{
}
