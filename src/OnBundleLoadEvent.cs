/*
 * Callback receiving a list of asset bundle strings and their BundleType.
 */
using System.Collections.Generic;

public delegate void OnBundleLoadEvent(List<string> listOfAssetBundles, BundleType bundleType);
