/*
 * Callback receiving a UnityEngine WWW request and a float timer value.
 */
using UnityEngine;

public delegate void PurchaseFinishedCallback(WWW request, float timer);
