/*
 * Base for player commands. Execute does nothing, every command is visible, and commands are
 * enabled only after cake retrieval is complete. Subclasses call these base methods and add their
 * own conditions and tooltip errors.
 */
using UnityEngine;

public class Command : MonoBehaviour
{
    public Sprite m_icon;
    public string m_tooltip = "";
        
    public virtual void Execute()
    {

    }

    public virtual bool IsVisible() { return true; }
    public virtual bool IsEnabled() { return Level.Get().m_cakeRetrievalComplete; }

    public virtual string GenerateTooltip()
    {
        string format = GameStrings.String(m_tooltip);

        // The tooltip explains why the command is disabled while cake retrieval is still in
        // progress.
        if (!Level.Get().m_cakeRetrievalComplete)
            format += "\n\n" + GameStrings.String("Error/CakeRetrievalInProgress");

        return format;
    }
}
