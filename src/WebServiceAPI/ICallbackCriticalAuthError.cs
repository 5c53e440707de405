/*
 * Declares a synchronous critical-auth-error callback and an internal, awaitable unauthorized
 * callback.
 */
using System.Threading.Tasks;

namespace ElroNex.WebServiceAPI
{
    public interface ICallbackCriticalAuthError
    {
        void OnCriticalAuthError();
    }

    internal interface IUnauthorizedCallback
    {
        Task OnUnauthorized();
    }
}
