/*
 * Declares shared enumerations for event map placement, link categories, mojo kinds, reaction
 * choices, statistics pages and task hierarchy levels. None assigns explicit values, so each
 * member's number follows its declared order.
 */
namespace Bravatec.Xamarin.Shell
{
    public enum EventMapPosition
    {
        Top,
        Bottom,
        LeftOfDetails,
        Events
    }

    public enum LinkType
    {
        WhereToFind,
        SupportDocs,
        CentralSupport,
        Training
    }

    public enum MojoType
    {
        Staff,
        Personal,
        Create,
        None
    }

    public enum ReactionType
    {
        Like,
        Dislike,
        Both
    }

    public enum StatsPage
    {
        IndividualStats,
        Hierarchy,
        DescStats,
        TrainingRecord,
        Certificates
    }

    public enum TaskLevel
    {
        Category,
        SubCategory,
        Task,
        SubTask,
        SubTaskView
    }
}
