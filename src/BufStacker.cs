/*
 * Keeps one list of applied buf group instances for one category and decides which of them are
 * active, according to the category's application type. AttachBuf adds an AppliedBufGroupInstance
 * component to the target and appends it. DetachBuf drops an entry from the list. Both re-evaluate
 * the whole list. The list is shared across all targets, and its order is attach order, which
 * OLDEST, NEWEST and the stacking rules rely on.
 */
using UnityEngine;
using System.Collections.Generic;

public class BufStacker
{
    private List<AppliedBufGroupInstance> bufsApplied = new List<AppliedBufGroupInstance>();
    private BufGroup.BufCategory bufCat;

    public BufStacker(BufGroup.BufCategory _bufCat)
    {
        bufCat = _bufCat;
    }

    public AppliedBufGroupInstance AttachBuf(BufGroupInstance bufGroupInstance, StatBase target)
    {
        AppliedBufGroupInstance abgi = target.gameObject.AddComponent<AppliedBufGroupInstance>();
        abgi.Init_AppliedBufGroupInstance(this, bufGroupInstance, target);
        bufsApplied.Add(abgi);
        EvaluateBufStack();

        return abgi;
    }

    public void DetachBuf(AppliedBufGroupInstance abgi)
    {
        // The entry is only dropped from the list; its component is not destroyed here.
        bufsApplied.Remove(abgi);
        EvaluateBufStack();
    }

    protected void EvaluateBufStack()
    {
        // An empty list changes nothing, and a single entry is always active whatever the
        // application type.
        if (bufsApplied.Count < 1)
        {
            return;
        }
        if (bufsApplied.Count == 1)
        {
            bufsApplied[0].SetActive(true);
            return;
        }
        switch (bufCat.appType)
        {
            case BufGroup.ApplicationType.REFRESH:
                // Starting at -1 lets an entry with zero remaining time still win. Ties go to the
                // earliest attached entry, because the comparison is strict.
                float longestRemainingDuration = -1;
                int indexOfLongestRemainingDuration = -1;
                for (int i = 0; i < bufsApplied.Count; i++)
                {
                    float fRemainingDuration = bufsApplied[i].GetRemainingBufDuration();
                    if (fRemainingDuration > longestRemainingDuration)
                    {
                        longestRemainingDuration = fRemainingDuration;
                        indexOfLongestRemainingDuration = i;
                    }
                }

                for (int i = 0; i < bufsApplied.Count; i++)
                {
                    bufsApplied[i].SetActive(i == indexOfLongestRemainingDuration);
                }
                break;
            case BufGroup.ApplicationType.ONE_STACK:
            case BufGroup.ApplicationType.ONE_STACK_PER:
                for (int i = 0; i < bufsApplied.Count; i++)
                {
                    // Keeps the newest maxStack entries active, and 0 means no limit. Example: 5
                    // entries with maxStack 3 turn off indexes 0 and 1 and keep 2 to 4 active.
                    bufsApplied[i].SetActive(bufCat.maxStack == 0 || (bufsApplied.Count - i) <= bufCat.maxStack);
                }
                break;
            case BufGroup.ApplicationType.NEWEST:
                for (int i = 0; i < bufsApplied.Count - 1; i++)
                {
                    bufsApplied[i].SetActive(false);
                }
                bufsApplied[bufsApplied.Count - 1].SetActive(true);
                break;
            case BufGroup.ApplicationType.STRONGEST:
                // Ties go to the earliest attached entry. If every strength is -1 or lower, no
                // index is chosen and all entries become inactive.
                float highestStrength = -1;
                int indexOfHighestStrength = -1;
                for (int i = 0; i < bufsApplied.Count; i++)
                {
                    if (bufsApplied[i].bufGroupInstance.BufGroup.strength > highestStrength)
                    {
                        highestStrength = bufsApplied[i].bufGroupInstance.BufGroup.strength;
                        indexOfHighestStrength = i;
                    }
                }

                for (int i = 0; i < bufsApplied.Count; i++)
                {
                    bufsApplied[i].SetActive(i == indexOfHighestStrength);
                }
                break;
            case BufGroup.ApplicationType.OLDEST:
                bufsApplied[0].SetActive(true);
                for (int i = 1; i < bufsApplied.Count; i++)
                {
                    bufsApplied[i].SetActive(false);
                }
                break;
        }
    }
}
