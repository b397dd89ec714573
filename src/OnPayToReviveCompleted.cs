/// <summary>
/// Reply to a pay-to-revive request; error is true when the payment did not go through.
/// </summary>
public delegate void OnPayToReviveCompleted(bool error);
