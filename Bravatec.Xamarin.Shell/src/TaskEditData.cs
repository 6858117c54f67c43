/*
 * Carries a task edit's nullable id, verify id, completion flag, verify and completion dates, and
 * parent id; any value may be absent.
 */
using System;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class TaskEditData
    {
        #region Public Properties

        public int? Id { get; set; }
        public int? Verify_Id { get; set; }
        public bool? Completed { get; set; }
        public DateTime? Verify_Date { get; set; }
        public DateTime? Completed_Date { get; set; }

        public int? ParentId { get; set; }

        #endregion
    }
}
