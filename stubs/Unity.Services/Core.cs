// Stand-in for Unity Gaming Services Core and Authentication: initializing always succeeds, and an
// anonymous sign-in gives a new player id (a fresh player each time a process signs in).
using System;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState { Uninitialized, Initializing, Initialized }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        public static Task InitializeAsync()
        {
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();

        public string PlayerId { get; private set; }

        public Task SignInAnonymouslyAsync()
        {
            if (Core.UnityServices.State != Core.ServicesInitializationState.Initialized)
                return Task.FromException(new InvalidOperationException("Unity Services are not initialized."));
            PlayerId = Guid.NewGuid().ToString("N");
            return Task.CompletedTask;
        }
    }
}
