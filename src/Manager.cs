using UnityEngine.Networking;

/// <summary>
/// The race scene's manager. The server sets isTurboAllowed to fire every held turbo; CarPlayer
/// reads it and clears it when a turbo is spent.
/// </summary>
public class Manager : NetworkBehaviour
{
    [SyncVar]
    public bool isTurboAllowed;
}
