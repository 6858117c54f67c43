/*
 * Declares the contract for calling a cognitive service of a chosen ServiceType with a
 * subscription key and either a string request or raw bytes, plus optional query parameters,
 * returning a string.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.Http;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public interface ICognitiveService
    {
        Task<string> CallService(ServiceType serviceType, string subscriptionKey, string request, Dictionary<string, string> query = null);
        Task<string> CallService(ServiceType serviceType, string subscriptionKey, byte[] byteData, Dictionary<string, string> query = null);
    }

    public enum ServiceType
    {
        Face,
        ComputerVision,
        Emotion,
        None
    }
}
