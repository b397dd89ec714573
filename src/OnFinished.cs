/// <summary>
/// Called by ActivationManager when its activation sequence has run to the end.
/// </summary>
public delegate void OnFinished();
