/*
 * Signs the player in anonymously to Unity Gaming Services as soon as the runtime loads, after
 * Services.Ready completes. Other code awaits Ready to know the outcome: Ready completes on
 * success and faults with the sign-in exception on failure.
 */
using System;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using UnityEngine;

public static class Account
{
    private static readonly TaskCompletionSource<bool> _readyTcs = new TaskCompletionSource<bool>();
    public static Task Ready => _readyTcs.Task;

    [RuntimeInitializeOnLoadMethod]
    static async void Init() => await SignIn();

    public static async Task<bool> SignIn()
    {
        try
        {
            await Services.Ready;
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
            
            Debug.Log("[UGS] Successfully signed in!");
            _readyTcs.SetResult(true);
            return true;
        }
        catch (Exception ex)
        {
            Debug.LogError($"[UGS] Error authenticating: {ex}");
            _readyTcs.SetException(ex);
            return false;
        }
    }
}
