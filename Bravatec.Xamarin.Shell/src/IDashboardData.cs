/*
 * Contract for fetching dashboard JSON for an optional multiId and multiUserId, returned as an
 * untyped object.
 */
using System.Net.Http;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public interface IDashboardData
    {
        object GetDashboardJson(int? multiId, int? multiUserId);
    }
}
