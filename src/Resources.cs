/*
 * Bundles worker, gold and upgradium counts into one value-like type with arithmetic and
 * comparison operators. Addition and subtraction work per field and return a new instance. The
 * ordering operators require the relation to hold for all three fields, so two bundles can be
 * neither greater nor smaller than each other.
 */
using UnityEngine;

[System.Serializable]
public class Resources
{
	public int workers;
	public int gold;
	public int upgradium;

	public Resources()
	{
	}

	public Resources(int workers, int gold)
	{
		this.workers = workers;
		this.gold = gold;
		this.upgradium = 0;
	}
	
	public Resources(int workers, int gold, int upgradium)
	{
		this.workers = workers;
		this.gold = gold;
		this.upgradium = upgradium;
	}
	
	public static Resources operator +(Resources r1, Resources r2)
	{
		Resources r = new Resources();
		r.workers = r1.workers + r2.workers;
		r.gold = r1.gold + r2.gold;
		r.upgradium = r1.upgradium + r2.upgradium;
		return r;
	}
	
	public static Resources operator -(Resources r1, Resources r2)
	{
		Resources r = new Resources();
		r.workers = r1.workers - r2.workers;
		r.gold = r1.gold - r2.gold;
		r.upgradium = r1.upgradium - r2.upgradium;
		return r;
	}
	
	/// <summary>
	/// Two nulls compare equal and one null compares unequal; otherwise the three fields are
	/// compared. The != operator mirrors this.
	/// </summary>
	public static bool operator ==(Resources r1, Resources r2)
	{
		if(ReferenceEquals(r1, r2))
		{
			return true;
		}
		if(ReferenceEquals(r1, null))
		{
			return false;
		}
		if(ReferenceEquals(r2, null))
		{
			return false;
		}
		return r1.workers == r2.workers && r1.gold == r2.gold && r1.upgradium == r2.upgradium;
	}
	
	public static bool operator !=(Resources r1, Resources r2)
	{
		if(ReferenceEquals(r1, r2))
		{
			return false;
		}
		if(ReferenceEquals(r1, null))
		{
			return true;
		}
		if(ReferenceEquals(r2, null))
		{
			return true;
		}
		return r1.workers != r2.workers || r1.gold != r2.gold || r1.upgradium != r2.upgradium;
	}

	/// <summary>
	/// True only when every field is strictly greater, so (5, 4, 1) &gt; (4, 3, 1) is false because
	/// upgradium ties; a null operand gives false.
	/// </summary>
	public static bool operator >(Resources r1, Resources r2)
	{
		if(ReferenceEquals(r1, null))
		{
			return false;
		}
		if(ReferenceEquals(r2, null))
		{
			return false;
		}
		return (r1.workers > r2.workers && r1.gold > r2.gold && r1.upgradium > r2.upgradium);
	}

	public static bool operator <(Resources r1, Resources r2)
	{
		if(ReferenceEquals(r1, null))
		{
			return false;
		}
		if(ReferenceEquals(r2, null))
		{
			return false;
		}
		return (r1.workers < r2.workers && r1.gold < r2.gold && r1.upgradium < r2.upgradium);
	}

	/// <summary>
	/// Checks all fields, so for (5, 2, 0) and (4, 3, 0) both &gt;= and &lt;= are false; a null
	/// operand gives false.
	/// </summary>
	public static bool operator >=(Resources r1, Resources r2)
	{
		if(ReferenceEquals(r1, null))
		{
			return false;
		}
		if(ReferenceEquals(r2, null))
		{
			return false;
		}
		return (r1.workers >= r2.workers && r1.gold >= r2.gold && r1.upgradium >= r2.upgradium);
	}

	public static bool operator <=(Resources r1, Resources r2)
	{
		if(ReferenceEquals(r1, null))
		{
			return false;
		}
		if(ReferenceEquals(r2, null))
		{
			return false;
		}
		return (r1.workers <= r2.workers && r1.gold <= r2.gold && r1.upgradium <= r2.upgradium);
	}
    
    public override string ToString()
    {
        string s = "";
        s += "(w: " + workers;
        s += ", g: " + gold;
        s += ", u: " + upgradium + ")";
        
        return s;
    }

	/// <summary>
	/// Returns a new instance with the same counts, so changes to the copy leave this one
	/// untouched.
	/// </summary>
	public Resources Copy()
	{
		Resources c = new Resources(workers, gold, upgradium);
		return c;
	}
}
