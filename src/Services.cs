/*
 * Starts Unity Gaming Services when the runtime loads and exposes Ready. Ready completes on
 * success or faults with the initialization exception, so other code can await it before using
 * services.
 */
using System;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using UnityEngine;

public static class Services
{
    private static readonly TaskCompletionSource<bool> _readyTcs = new();
    public static Task Ready => _readyTcs.Task;

    [RuntimeInitializeOnLoadMethod]
    public static async Task<bool> Init()
    {
        try
        {
            await UnityServices.InitializeAsync();
            Debug.Log($"[UGS] Initialized. State={UnityServices.State}");
            _readyTcs.SetResult(true);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError($"[UGS] Error initializing: {e}");
            // Code awaiting Ready gets this exception rethrown.
            _readyTcs.SetException(e);
            return false;
        }
    }
}
