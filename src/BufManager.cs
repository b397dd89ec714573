using UnityEngine;

/// <summary>
/// Creates instances for the BufGroups under this object, pairing each group with the first
/// compatible stat.
/// </summary>
public class BufManager : MonoBehaviour
{
	protected BufGroup[] bufGroups;
	protected BufGroupInstance[] bufGroupInstances = null;
    protected bool instancesCreated = false;

	public BufManager() { }

	private void Start()
	{
        // CreateBufGroupInstances may already have been called with explicit stats before Start.
        if (!instancesCreated)
        {
            CreateBufGroupInstances(GetComponentsInParent<StatBase>(true));
        }
	}

    public BufGroupInstance[] CreateBufGroupInstances(StatBase[] statPossibles)
    {
        if (!instancesCreated)
        {
            // Set before any work, so a call that finds no stats is never retried.
            instancesCreated = true;
            BufCategories.CreateBufCategories();
            // This includes groups under nested managers. Those groups are skipped below.
            bufGroups = GetComponentsInChildren<BufGroup>();
            if (statPossibles != null && statPossibles.Length > 0 && bufGroups != null)
            {
                // Indices match bufGroups. Entries for skipped groups stay null.
                bufGroupInstances = new BufGroupInstance[bufGroups.Length];
                for (int i = 0; i < bufGroups.Length; i++)
                {
                    BufManager pManager = SceneUtils.GetComponentInParent<BufManager>(bufGroups[i]);
                    // If this Buf doesn't actually belong to our weapon or item then don't instantiate it
                    if (pManager == this)
                    {
                        // Find a stat that is compatible with our buf.
                        StatBase pStat = null;
                        // The first compatible stat wins. From Start, this is the one nearest in
                        // the parent chain.
                        foreach (var stat in statPossibles)
                        {
                            if (bufGroups[i].IsCorrectStatType(stat))
                            {
                                pStat = stat;
                                break;
                            }
                        }

                        // If we found a stat that is compatible, then create the instance.
                        if (pStat != null)
                        {
                            // CREATE BUFF INSTANCE
                            WeaponBase wb = bufGroups[i].GetComponentInParent<WeaponBase>();
                            bufGroupInstances[i] = bufGroups[i].CreateInstance(pStat, wb);
                        }
                    }
                }
            }
        }
        return bufGroupInstances;
	}

    /// <summary>
    /// For a caller that has destroyed the instances it was given: the next
    /// CreateBufGroupInstances makes new ones.
    /// </summary>
    public void ForgetBufGroupInstances()
    {
        bufGroupInstances = null;
        instancesCreated = false;
    }
    
}
