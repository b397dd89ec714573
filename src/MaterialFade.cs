/*
 * After delay seconds, lowers fadeMaterial's alpha by fadeSpeed per second while showing it on the
 * renderer, then raises OnFinished and, if destroyWhenFinished is set, destroys the object. Start
 * keeps the renderer's shared material and copies its texture into fadeMaterial; Reset restores
 * that material, restarts the delay and makes fadeMaterial opaque white.
 */
using System;
using UnityEngine;

public class MaterialFade : MonoBehaviour
{
	public delegate void OnMaterialFadeFinished(MaterialFade materialFade);

	public float delay;

	public float fadeSpeed = 1f;

	public Material fadeMaterial;

	public bool destroyWhenFinished = true;

	private float timer;

	private Material originalMaterial;

	public event MaterialFade.OnMaterialFadeFinished OnFinished;

	private void Start()
	{
		if (base.transform.GetComponent<Renderer>())
		{
			this.originalMaterial = base.transform.GetComponent<Renderer>().sharedMaterial;
			if (base.GetComponent<Renderer>().material.mainTexture)
			{
				this.fadeMaterial.mainTexture = base.GetComponent<Renderer>().material.mainTexture;
			}
			this.Reset();
		}
	}

	private void Update()
	{
		if (this.timer >= this.delay)
		{
			Color color = this.fadeMaterial.color;
			float previousAlpha = color.a;
			color.a -= this.fadeSpeed * Time.deltaTime;
			if (color.a <= 0f)
			{
				color.a = 0f;
				this.fadeMaterial.color = color;
				// Checking previousAlpha limits the event to the frame alpha reaches 0, so a kept
				// object does not raise it every frame.
				if (previousAlpha > 0f && this.OnFinished != null)
				{
					this.OnFinished(this);
				}
				if (this.destroyWhenFinished)
				{
					UnityEngine.Object.Destroy(base.gameObject);
				}
			}
			this.fadeMaterial.color = color;
			base.GetComponent<Renderer>().material = this.fadeMaterial;
		}
		else
		{
			this.timer += Time.deltaTime;
		}
	}

	public void Reset()
	{
		this.timer = 0f;
		Color color = Color.white;
		color.a = 1f;
		this.fadeMaterial.color = color;
		base.GetComponent<Renderer>().sharedMaterial = this.originalMaterial;
	}
}
