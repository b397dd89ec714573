/*
 * While the player stays inside its trigger, shakes the camera at random intervals. Each shake
 * uses an intensity and decay drawn at random from the min and max fields. Leaving the trigger
 * deactivates it.
 */
using UnityEngine;

public class ShakeController : Activatable
{
    public SoundCue soundCue;

    public float intensityMin = 1.5f /100;
    public float intensityMax = 2.5f / 100;
    public float decayMin = 1.0f / 100;
    public float decayMax = 2.0f / 100;
    public float intervalMin = 2.0f;
    public float intervalMax = 5.0f;

    private float timer = 0.0f;
    private float intervalTime = 0.0f;

    // Update is called once per frame
    void Update ()
    {
	    if (isActivated == false)
        {
            return;
        }

        // The timer counts frame time until it passes the drawn interval, for example 3.2 s from
        // the 2 to 5 range. A shake then fires, a new interval is drawn and the count restarts
        // from zero.
        if (timer > intervalTime)
        {
            // Trigger New Shake
            CameraController.Instance.Shake(Random.Range(intensityMin, intensityMax), Random.Range(decayMin, decayMax));
            intervalTime = Random.Range(intervalMin, intervalMax);
            timer = 0.0f;
        }
        else
        {
            timer += Time.deltaTime;
        }
	}

    public override void Activate()
    {
        base.Activate();

        timer = 0.0f;
        intervalTime = Random.Range(intervalMin, intervalMax);
    }

    public override void Deactivate()
    {
        base.Deactivate();
    }

    protected override void OnTriggerStay(Collider obj)
    {
        base.OnTriggerStay(obj);

        // Without this early return, every physics step of a continuing stay would call Activate
        // again, resetting the timer and pushing back the next shake.
        if (isActivated == true)
        {
            return;
        }

        if (obj.tag == "Player")
        {
            Activate();
        }
    }

    protected override void OnTriggerExit(Collider obj)
    {
        base.OnTriggerExit(obj);

        if (obj.tag == "Player")
        {
            Deactivate();
        }
    }
}
