// Placeholders for types that other helpers write in parallel (the data rows, Options, the
// settings interface). Only what DataAccess and DataManager use; this file is deleted at merge.
using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
    public class Options
    {
    }

    public class MultiUser
    {
        public int MultiUserId { get; set; }
        public string UserName { get; set; }
    }

    public class MultiUserExtended : MultiUser
    {
    }

    public class Single
    {
        public int SingleId { get; set; }
        public string UserName { get; set; }
    }

    public class ValidProduct
    {
    }

    public class Generic_Dependency
    {
    }

    public interface ISettingsManager
    {
        string LoadPassword(string username);
    }
}
