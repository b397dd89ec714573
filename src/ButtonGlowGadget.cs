/*
 * Each frame, copies a button's interactable state onto a set of glow objects, skipping null
 * entries.
 */
using UnityEngine;

public class ButtonGlowGadget : MonoBehaviour
{

    public UnityEngine.UI.Button btn;
    public GameObject[] glowbits;

    // Update is called once per frame
    void Update()
    {
        if (btn != null && glowbits != null && glowbits.Length > 0)
        {
            foreach (GameObject glow in glowbits)
            {
                if (glow != null)
                    glow.SetActive(btn.interactable);
            }
        }
    }
}
