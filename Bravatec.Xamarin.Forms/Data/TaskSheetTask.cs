using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A task of a task sheet (a category, a task or a sub-task, by its parent), with the columns
    /// procedure "Create_Generic_Task" stores.
    /// </summary>
    public class TaskSheetTask
    {
        /// <summary>Id.</summary>
        public int? Id { get; set; }

        /// <summary>The company the task belongs to.</summary>
        public int? MultiId { get; set; }

        /// <summary>The task it sits under; null for a category.</summary>
        public int? Parent_Id { get; set; }

        /// <summary>Title.</summary>
        public string Title { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }

        /// <summary>Start date.</summary>
        public DateTime? Start_Date { get; set; }

        /// <summary>End date.</summary>
        public DateTime? End_Date { get; set; }

        /// <summary>The points completing it earns.</summary>
        public int? Points { get; set; }

        /// <summary>True once completed.</summary>
        public bool? Completed { get; set; }

        /// <summary>When it was completed.</summary>
        public DateTime? Completed_Date { get; set; }

        /// <summary>The user who verified it.</summary>
        public int? Verify_Id { get; set; }

        /// <summary>When it was verified.</summary>
        public DateTime? Verify_Date { get; set; }
    }
}
