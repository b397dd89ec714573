using UnityEngine;

public delegate void OnCameraVolumeChangedHandler(CameraVolume oldCamVol, CameraVolume newCamVol);

// The ray half of CameraVolumeController: picks the camera volume a screen ray points into.
public partial class CameraVolumeController
{
	/// <summary>
	/// A volume whose point from the ray lies inside it wins over one whose point was only clamped
	/// to its bounds; among equals the higher cameraPriority wins, and ties keep the earlier
	/// volume in the list. With onlyDirectHit, clamped points do not count.
	/// </summary>
	public static CameraVolume GetCameraVolumeForRay(Ray ray, bool onlyDirectHit, out CameraVolume.RayResult bestResult)
	{
		CameraVolume bestCamVol = null;
		bestResult = new CameraVolume.RayResult(ray.origin);

		foreach (CameraVolume camVol in allCameraVolumes)
		{
			CameraVolume.RayResult result = camVol.GetPointFromRay(ray);
			if (!result.valid || (onlyDirectHit && !result.pointInVolume))
			{
				continue;
			}

			if (bestCamVol == null ||
				(result.pointInVolume && !bestResult.pointInVolume) ||
				(result.pointInVolume == bestResult.pointInVolume && camVol.cameraPriority > bestCamVol.cameraPriority))
			{
				bestCamVol = camVol;
				bestResult = result;
			}
		}

		return bestCamVol;
	}
}
